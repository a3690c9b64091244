using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Small helpers shared by the scene scripts.
/// </summary>
public static class ValmeniaUtilities
{
    /// <summary>
    /// Wraps index into 0..count-1 from either side, so -1 gives count - 1 and count gives 0.
    /// </summary>
    public static int wrap(int index, int count)
    {
        if (count <= 0)
        {
            return 0;
        }
        return ((index % count) + count) % count;
    }

    /// <summary>
    /// Countdown text: "1d 02:03:04" with days, "02:03:04" without. A negative span reads as zero.
    /// </summary>
    public static string timeSpan2string(this TimeSpan span)
    {
        if (span < TimeSpan.Zero)
        {
            span = TimeSpan.Zero;
        }
        string time = string.Format("{0:D2}:{1:D2}:{2:D2}", span.Hours, span.Minutes, span.Seconds);
        return span.Days > 0 ? span.Days + "d " + time : time;
    }

    /// <summary>
    /// Puts the avatar sprite Resources/Avatars/name on the image. nativeSize resizes the image to
    /// the sprite, preserveAspect keeps the sprite's proportions inside the image's own size.
    /// Returns false and leaves the image as it was when there is no such avatar.
    /// </summary>
    public static bool loadAvatar(Image image, string name, bool nativeSize = true, bool preserveAspect = false)
    {
        if (image == null || string.IsNullOrEmpty(name))
        {
            return false;
        }

        Sprite sprite = Resources.Load<Sprite>("Avatars/" + name);
        if (sprite == null)
        {
            return false;
        }

        image.sprite = sprite;
        image.preserveAspect = preserveAspect;
        if (nativeSize)
        {
            image.SetNativeSize();
        }
        return true;
    }
}
