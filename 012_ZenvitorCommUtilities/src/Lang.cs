using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Zenvitor.VideoConverter.Resources;

namespace Zenvitor.CommUtilities
{
    /// <summary>
    /// The program's texts. The language packs, their lookup with English fallback and the
    /// current language are those of Zenvitor.VideoConverter.Resources.Languages.
    /// </summary>
    public static class Lang
    {
        public delegate void CurrentLanguageChangedEventHandler(object sender, EventArgs e);

        /// <summary>
        /// Raised after the current language has been switched.
        /// </summary>
        public static event CurrentLanguageChangedEventHandler CurrentLanguageChanged;

        static Lang()
        {
            Languages.CurrentLanguageChanged += (sender, args) => CurrentLanguageChanged?.Invoke(sender, args);
        }

        /// <summary>
        /// The Name of the current pack, null until a language is set. Setting a name that no
        /// pack has selects English.
        /// </summary>
        public static string CurrentLanguageName
        {
            get { return Languages.CurrentLanguage?.Name; }
            set { Languages.SetLanguage(value); }
        }

        public static IEnumerable<LangInfo> LangInfos
        {
            get { return Languages.Langs.Select(info => new LangInfo(info)); }
        }

        /// <summary>
        /// The text for the key in the current language, else in English, else the key itself.
        /// </summary>
        public static string Get(string key)
        {
            return Languages.Get(key);
        }

        /// <summary>
        /// With isAttribute the key names an attribute of the pack, such as FullName.
        /// </summary>
        public static string Get(string key, bool isAttribute)
        {
            return Languages.Get(key, isAttribute);
        }

        public static string Get(string key, bool isAttribute, bool isComm)
        {
            return isComm ? GetComm(key) : Get(key, isAttribute);
        }

        /// <summary>
        /// The texts shared with the common parts (forum, support, account) are in the same packs.
        /// </summary>
        public static string GetComm(string key)
        {
            return Languages.Get(key);
        }
    }

    /// <summary>
    /// One language pack as the language menu shows it.
    /// </summary>
    public class LangInfo
    {
        private readonly LanguageInfo _info;

        internal LangInfo(LanguageInfo info)
        {
            _info = info;
        }

        /// <summary>
        /// The name CurrentLanguageName takes, e.g. "English".
        /// </summary>
        public string LanguageName
        {
            get { return _info.Name; }
        }

        /// <summary>
        /// The language's own name for itself.
        /// </summary>
        public string DisplayName
        {
            get { return _info.LangName; }
        }

        public Image Image
        {
            get { return _info.Image; }
        }

        /// <summary>
        /// The name/value pairs of the pack's "item" or "information" nodes; null for any other
        /// node name.
        /// </summary>
        public IEnumerable<KeyValuePair<string, string>> GetNodeItems(string nodeName)
        {
            var items = string.Equals(nodeName, "information", StringComparison.OrdinalIgnoreCase) ? _info.Informations
                : string.Equals(nodeName, "item", StringComparison.OrdinalIgnoreCase) ? _info.Items : null;
            return items?.Select(item => new KeyValuePair<string, string>(item.Name, item.Value));
        }
    }
}
