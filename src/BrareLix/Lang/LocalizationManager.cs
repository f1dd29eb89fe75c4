/*
 * Holds the translation table and the current language. A localisation file is a list of lines
 * "key=value" (blank lines and lines starting with '#' are skipped); texts name a key as "$key".
 * The core table (shipped with the app, loaded first) stays when the game's table from the "lang"
 * bundle is loaded again; keys set at run time belong to the game's table.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using BrareLix.Error;

namespace BrareLix.Lang
{
    public static class LocalizationManager
    {
        private static readonly Regex KEY_TOKEN = new Regex(@"\$([A-Za-z0-9_]+)");
        private static Dictionary<string, string> _core = new Dictionary<string, string>();
        private static Dictionary<string, string> _game = new Dictionary<string, string>();

        /// <summary>Language code of the loaded texts: "en", "fr", "ge" or "sp".</summary>
        public static string Language = "en";
        public static CultureInfo CultureInfo;

        /// <summary>Replaces the core table (pIsCore) or the game's table with the lines' entries.</summary>
        /// <exception cref="BrarelixCustomException">A line is not "key=value"; the tables are left unchanged.</exception>
        public static void InitLocalization(string[] pLines, bool pIsCore)
        {
            Dictionary<string, string> table = new Dictionary<string, string>();
            for (int i = 0; i < pLines.Length; ++i)
            {
                string line = pLines[i].TrimEnd('\r');
                if (line.Trim().Length == 0 || line.TrimStart().StartsWith("#"))
                    continue;
                int separator = line.IndexOf('=');
                if (separator <= 0)
                    throw new BrarelixCustomException(string.Format("[LocalizationManager] line {0} is not 'key=value': '{1}'", i + 1, line));
                table[line.Substring(0, separator).Trim()] = line.Substring(separator + 1);
            }
            if (pIsCore)
                _core = table;
            else
                _game = table;
        }

        /// <summary>Replaces every known "$key" in the text by its translation; other text stays as it is.</summary>
        public static string ToLocalized(string pText)
        {
            if (string.IsNullOrEmpty(pText))
                return pText;
            return KEY_TOKEN.Replace(pText, m =>
            {
                string value;
                return TryGet(m.Groups[1].Value, out value) ? value : m.Value;
            });
        }

        /// <summary>Whether a key (without '$') has a translation.</summary>
        public static bool HasLocalizationKey(string pKey)
        {
            string value;
            return TryGet(pKey, out value);
        }

        public static void SetLocalizationKey(string pKey, string pValue)
        {
            _game[pKey] = pValue;
        }

        private static bool TryGet(string pKey, out string pValue)
        {
            return _game.TryGetValue(pKey, out pValue) || _core.TryGetValue(pKey, out pValue);
        }
    }
}

/// <summary>"...".ToLocalized(), reachable from every file whether or not it imports BrareLix.Lang.</summary>
public static class LocalizationExtensions
{
    public static string ToLocalized(this string pText)
    {
        return BrareLix.Lang.LocalizationManager.ToLocalized(pText);
    }
}
