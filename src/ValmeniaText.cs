using System.Collections.Generic;

/// <summary>
/// Text helpers on top of Localization.
/// </summary>
public static class ValmeniaText
{
    /// <summary>
    /// The localized text of locKey with each #{key} replaced by its parameter value.
    /// </summary>
    public static string LocalizeText(string locKey, Dictionary<string, string> locParams)
    {
        return Localization.getLocalization(locKey, locParams);
    }
}
