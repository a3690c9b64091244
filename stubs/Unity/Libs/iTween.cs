// Plain stand-in of iTween for this project: the members that src calls. It logs each tween and
// sets the end value at once where it is a transform value (scale, rotation); a color tween only
// logs. Nothing is animated over time.
using System.Collections;
using UnityEngine;

public class iTween
{
    public enum EaseType
    {
        easeInOutSine
    }

    /// <summary>
    /// Pairs of name and value, as the tween calls take them.
    /// </summary>
    public static Hashtable Hash(params object[] args)
    {
        var table = new Hashtable();
        for (int i = 0; i + 1 < args.Length; i += 2)
            table[args[i]] = args[i + 1];
        return table;
    }

    public static void ScaleTo(GameObject target, Vector3 scale, float time)
    {
        Debug.Log("iTween stand-in: ScaleTo " + target.name + " " + scale);
        target.transform.localScale = scale;
    }

    public static void RotateTo(GameObject target, Hashtable args)
    {
        Debug.Log("iTween stand-in: RotateTo " + target.name);
        if (args["rotation"] is Vector3 rotation)
        {
            if (args["islocal"] is bool isLocal && isLocal)
                target.transform.localEulerAngles = rotation;
            else
                target.transform.eulerAngles = rotation;
        }
    }

    public static void ColorTo(GameObject target, Hashtable args)
    {
        Debug.Log("iTween stand-in: ColorTo " + target.name + " " + args["color"]);
    }
}
