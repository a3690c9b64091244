// Replacement of the SmartLocalization library for this project: the members that src calls. The
// texts come from the game's English language file, Resources/Localization/en.json beside the
// program (src/Resources/Localization/en.json, copied to the output of every project that uses
// src): one JSON object, key -> text.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

namespace SmartLocalization
{
    public class LanguageManager
    {
        private static readonly Lazy<LanguageManager> instance = new Lazy<LanguageManager>(() => new LanguageManager());

        public static LanguageManager Instance => instance.Value;

        private readonly Dictionary<string, string> texts = new Dictionary<string, string>();

        private LanguageManager()
        {
            string path = Path.Combine(AppContext.BaseDirectory, "Resources", "Localization", "en.json");
            if (File.Exists(path))
                texts = JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path)) ?? texts;
            else
                Debug.Log("LanguageManager: no language file at " + path);
        }

        /// <summary>
        /// The English text of a key, or null when the file has no such key.
        /// </summary>
        public string GetTextValue(string key)
        {
            string text;
            return key != null && texts.TryGetValue(key, out text) ? text : null;
        }
    }
}
