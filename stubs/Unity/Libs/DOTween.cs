// Plain stand-in of DOTween (DG.Tweening) for this project. src only imports the namespace and
// starts no tween through it; this empty type is here so that the namespace exists. It does nothing.
namespace DG.Tweening
{
    public static class DOTween
    {
    }
}
