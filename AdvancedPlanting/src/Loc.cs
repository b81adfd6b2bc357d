using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using UnityEngine;

namespace AdvancedPlanting
{
    /// <summary>
    /// Mod strings live in simple "key = value" files inside the DLL. Missing keys fall back
    /// to English and finally to the key itself. The language is read from the game every
    /// couple of seconds, so changing it in the options menu shows at once.
    /// Additional language files can be dropped into a 'Translations' folder next to the DLL
    /// and override the built-in ones.
    /// </summary>
    public static class Loc
    {
        private const string Fallback = "English";

        /// <summary>
        /// Keyed by language name ignoring case, so "english.txt" and "English.txt" merge into one
        /// table.
        /// </summary>
        private static readonly Dictionary<string, Dictionary<string, string>> Languages =
            new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

        private static string _language = Fallback;
        private static Dictionary<string, string> _current;
        private static Dictionary<string, string> _fallback;
        private static float _nextLanguageCheck;
        private static bool _loaded;

        /// <summary>Current language name, for building translated resource names.</summary>
        public static string Language
        {
            get { Refresh(); return _language; }
        }

        /// <summary>Returns the translation of key, falling back to English and finally to the key itself.</summary>
        public static string T(string key, params object[] args)
        {
            // Refresh also triggers the first Load, so T works before anything calls Load
            // explicitly.
            Refresh();
            string value = null;
            if (_current != null) _current.TryGetValue(key, out value);
            if (value == null && _fallback != null) _fallback.TryGetValue(key, out value);
            // Missing in both tables returns the key itself, so a missing translation still shows
            // something readable.
            if (value == null) value = key;
            if (args == null || args.Length == 0) return value;
            // A value with bad braces or fewer placeholders than args would throw; the unformatted
            // text is shown instead.
            try { return string.Format(value, args); }
            catch (FormatException) { return value; }
        }

        public static void Load()
        {
            // Clearing first lets Load run again without keeping stale keys from an earlier pass.
            Languages.Clear();
            Assembly asm = typeof(Loc).Assembly;

            // Embedded files first.
            foreach (string res in asm.GetManifestResourceNames())
            {
                const string Prefix = "AdvancedPlanting.Translations.";
                if (!res.StartsWith(Prefix) || !res.EndsWith(".txt")) continue;
                // Strips the prefix and the four-character ".txt", e.g.
                // "AdvancedPlanting.Translations.German.txt" gives "German".
                string lang = res.Substring(Prefix.Length, res.Length - Prefix.Length - 4);
                using (Stream s = asm.GetManifestResourceStream(res))
                using (StreamReader r = new StreamReader(s, Encoding.UTF8))
                    Merge(lang, r.ReadToEnd(), "embedded");
            }

            // Then files dropped next to the DLL, they win.
            try
            {
                // GetDirectoryName can return null for an in-memory assembly; "." then points at
                // the working directory.
                string dir = Path.Combine(Path.GetDirectoryName(asm.Location) ?? ".", "Translations");
                if (Directory.Exists(dir))
                {
                    // Runs after the embedded pass, so keys in these files overwrite the built-in
                    // ones through Merge.
                    foreach (string path in Directory.GetFiles(dir, "*.txt"))
                        Merge(Path.GetFileNameWithoutExtension(path), File.ReadAllText(path, Encoding.UTF8), path);
                }
            }
            catch (Exception e) { Plugin.Log?.LogWarning("Could not read translation files: " + e.Message); }

            _loaded = true;
            // Taken after all merges so the fallback table includes any English overrides from
            // disk.
            _fallback = Languages.TryGetValue(Fallback, out Dictionary<string, string> fb) ? fb : null;
            // Zero forces the next Refresh to check the game language at once.
            _nextLanguageCheck = 0f;
            ApplyLanguage(DetectLanguage());
        }

        private static void Merge(string language, string content, string source)
        {
            if (!Languages.TryGetValue(language, out Dictionary<string, string> dict))
                Languages[language] = dict = new Dictionary<string, string>();

            int line = 0;
            foreach (string raw in content.Split('\n'))
            {
                line++;
                string trimmed = raw.TrimEnd('\r');
                string lead = trimmed.TrimStart();
                if (lead.Length == 0 || lead.StartsWith("#")) continue;
                // Splits at the first '=', so values may themselves contain '='.
                int eq = trimmed.IndexOf('=');
                // eq of zero means an empty key and minus one means no '='; both are skipped with
                // a warning.
                if (eq <= 0)
                {
                    Plugin.Log?.LogWarning($"{source}:{line}: expected 'key = value'");
                    continue;
                }
                string key = trimmed.Substring(0, eq).Trim();
                // A literal backslash-n in the file becomes a real line break.
                string value = trimmed.Substring(eq + 1).Trim().Replace("\\n", "\n");
                dict[key] = value;
            }
        }

        private static void Refresh()
        {
            if (!_loaded) Load();
            // Unscaled time keeps the check running while the game is paused, e.g. in the options
            // menu.
            if (Time.unscaledTime < _nextLanguageCheck) return;
            _nextLanguageCheck = Time.unscaledTime + 2f;
            string lang = DetectLanguage();
            if (!string.Equals(lang, _language, StringComparison.OrdinalIgnoreCase))
                ApplyLanguage(lang);
        }

        private static void ApplyLanguage(string lang)
        {
            _language = string.IsNullOrEmpty(lang) ? Fallback : lang;
            // An unknown language uses the English table, which may itself be null if no English
            // file exists.
            _current = Languages.TryGetValue(_language, out Dictionary<string, string> dict) ? dict : _fallback;
        }

        private static string DetectLanguage()
        {
            try
            {
                // The game's localization may not exist yet or may throw during startup; both fall
                // through to the saved preference.
                string lang = Localization.instance?.GetSelectedLanguage();
                if (!string.IsNullOrEmpty(lang)) return lang;
            }
            catch (Exception) { }
            return PlayerPrefs.GetString("language", Fallback);
        }
    }
}
