// Plain stand-in of the NorsaVia API wrapper for this project. src only imports the namespace and
// calls nothing in it; this empty type is here so that the namespace exists. It does nothing.
namespace NorsaVia.APIWrapper
{
    public static class Wrapper
    {
    }
}
