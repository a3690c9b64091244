using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// How a tween runs from start to target: linear, cosine (eases in and out) or sine (goes to the
/// target and back to the start within the time, for pulses).
/// </summary>
public enum ValmeniaTweenCurve
{
    linear,
    cosine,
    sine
}

/// <summary>
/// Coroutines that move, scale, rotate or fade an object to a target over a time, along a curve.
/// Nothing happens until the coroutine is started or yielded; the start value is read then. A time
/// of 0 or less sets the end value at once. A destroyed target ends the tween.
/// </summary>
public static class ValmeniaTween
{
    /// <summary>
    /// Share of the way from start to target (0..1) at the time fraction t.
    /// </summary>
    private static float evaluate(ValmeniaTweenCurve curve, float t)
    {
        switch (curve)
        {
            case ValmeniaTweenCurve.cosine:
                return (1f - Mathf.Cos(t * Mathf.PI)) * 0.5f;
            case ValmeniaTweenCurve.sine:
                return Mathf.Sin(t * Mathf.PI);
            default:
                return t;
        }
    }

    /// <summary>
    /// One curve value per frame, the last one at the end of the time. The caller applies each
    /// value and yields a frame after it.
    /// </summary>
    private static IEnumerable<float> steps(float time, ValmeniaTweenCurve curve)
    {
        for (float t = 0f; time > 0f && t < 1f; t += Time.deltaTime / time)
        {
            yield return evaluate(curve, t);
        }
        yield return evaluate(curve, 1f);
    }

    /// <summary>
    /// The tween itself: begin reads the start value when the coroutine starts and gives the step
    /// that applies a curve value; a destroyed target ends it.
    /// </summary>
    private static IEnumerator run(UnityEngine.Object target, float time, ValmeniaTweenCurve curve, Func<Action<float>> begin)
    {
        Action<float> apply = begin();
        foreach (float v in steps(time, curve))
        {
            if (!target) yield break;
            apply(v);
            yield return null;
        }
    }

    public static IEnumerator moveTo(this Transform transform, Vector3 target, float time, ValmeniaTweenCurve curve = ValmeniaTweenCurve.linear)
    {
        return run(transform, time, curve, () =>
        {
            Vector3 start = transform.position;
            return v => transform.position = Vector3.Lerp(start, target, v);
        });
    }

    public static IEnumerator moveToLocal(this Transform transform, Vector3 target, float time, ValmeniaTweenCurve curve = ValmeniaTweenCurve.linear)
    {
        return run(transform, time, curve, () =>
        {
            Vector3 start = transform.localPosition;
            return v => transform.localPosition = Vector3.Lerp(start, target, v);
        });
    }

    public static IEnumerator scale(this Transform transform, Vector3 target, float time, ValmeniaTweenCurve curve = ValmeniaTweenCurve.linear)
    {
        return run(transform, time, curve, () =>
        {
            Vector3 start = transform.localScale;
            return v => transform.localScale = Vector3.Lerp(start, target, v);
        });
    }

    public static IEnumerator rotateLocalEuler(this Transform transform, Vector3 target, float time, ValmeniaTweenCurve curve = ValmeniaTweenCurve.linear)
    {
        return run(transform, time, curve, () =>
        {
            Quaternion start = transform.localRotation;
            Quaternion end = Quaternion.Euler(target);
            return v => transform.localRotation = Quaternion.SlerpUnclamped(start, end, v);
        });
    }

    /// <summary>
    /// Fades the alpha of the graphic's color to target.
    /// </summary>
    public static IEnumerator fade(this Graphic graphic, float target, float time, ValmeniaTweenCurve curve = ValmeniaTweenCurve.linear)
    {
        return run(graphic, time, curve, () =>
        {
            float start = graphic.color.a;
            return v => graphic.color = withAlpha(graphic.color, Mathf.Lerp(start, target, v));
        });
    }

    /// <summary>
    /// Fades the alpha of the sprite's color to target.
    /// </summary>
    public static IEnumerator fade(this SpriteRenderer renderer, float target, float time, ValmeniaTweenCurve curve = ValmeniaTweenCurve.linear)
    {
        return run(renderer, time, curve, () =>
        {
            float start = renderer.color.a;
            return v => renderer.color = withAlpha(renderer.color, Mathf.Lerp(start, target, v));
        });
    }

    private static Color withAlpha(Color color, float alpha)
    {
        color.a = alpha;
        return color;
    }
}
