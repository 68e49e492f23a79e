// Stand-in for the SmartLocalization plugin: reads the game's language files (Languages/<code>.txt next to
// the game, `key=value` lines) instead of its resources; English unless another language is chosen.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

namespace SmartLocalization
{
    public class SmartCultureInfo
    {
        public string languageCode;
        public string englishName;

        public SmartCultureInfo(string languageCode, string englishName)
        {
            this.languageCode = languageCode;
            this.englishName = englishName;
        }
    }

    public class LanguageManager : MonoBehaviour
    {
        const string DefaultLanguage = "en";

        static LanguageManager instance;

        // Made on first access on its own persistent object.
        public static LanguageManager Instance
        {
            get
            {
                if (instance == null)
                {
                    GameObject go = new GameObject("LanguageManager");
                    instance = go.AddComponent<LanguageManager>();
                    DontDestroyOnLoad(go);
                    instance.ChangeLanguage(DefaultLanguage);
                }
                return instance;
            }
        }

        Dictionary<string, string> texts = new Dictionary<string, string>();

        static string LanguagesFolder()
        {
            return Path.Combine(AppContext.BaseDirectory, "Languages");
        }

        // "English (United States)" gives "English".
        public string GetSystemLanguageEnglishName()
        {
            string name = CultureInfo.CurrentUICulture.EnglishName;
            int bracket = name.IndexOf(" (");
            return bracket >= 0 ? name.Substring(0, bracket) : name;
        }

        public List<SmartCultureInfo> GetSupportedLanguages()
        {
            List<SmartCultureInfo> languages = new List<SmartCultureInfo>();
            if (!Directory.Exists(LanguagesFolder()))
            {
                return languages;
            }
            string[] files = Directory.GetFiles(LanguagesFolder(), "*.txt");
            Array.Sort(files, StringComparer.Ordinal);
            foreach (string file in files)
            {
                string code = Path.GetFileNameWithoutExtension(file);
                languages.Add(new SmartCultureInfo(code, EnglishName(code)));
            }
            return languages;
        }

        static string EnglishName(string code)
        {
            try
            {
                return CultureInfo.GetCultureInfo(code).EnglishName;
            }
            catch (CultureNotFoundException)
            {
                return code;
            }
        }

        public void ChangeLanguage(string languageCode)
        {
            string file = Path.Combine(LanguagesFolder(), languageCode + ".txt");
            if (!File.Exists(file))
            {
                Debug.LogWarning("LanguageManager: no language " + languageCode);
                return;
            }

            texts.Clear();
            foreach (string line in File.ReadAllLines(file))
            {
                int equals = line.IndexOf('=');
                if (equals > 0)
                {
                    texts[line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
                }
            }
            Debug.Log("LanguageManager: language " + languageCode);
        }

        // An unknown key gives the key itself.
        public string GetTextValue(string key)
        {
            string value;
            if (key != null && texts.TryGetValue(key, out value))
            {
                return value;
            }
            return key;
        }
    }
}
