// Stand-in for ChromiumFX's request context and preference values (Chromium.CfxRequestContext,
// CfxValue, CfxDictionaryValue): the global context keeps each preference set on it.
using System.Collections.Generic;

namespace Chromium
{
    public class CfxRequestContext
    {
        private static readonly CfxRequestContext global = new CfxRequestContext();
        private readonly Dictionary<string, CfxValue> preferences = new Dictionary<string, CfxValue>();

        public static CfxRequestContext GetGlobalContext() => global;

        /// <summary>
        /// Every name is accepted and stored, and error is never set, whereas CEF refuses a
        /// preference it has not registered and fills in error.
        /// </summary>
        public bool SetPreference(string name, CfxValue value, ref string error)
        {
            preferences[name] = value;
            return true;
        }

        public CfxValue GetPreference(string name) => preferences.TryGetValue(name, out var value) ? value : null;
    }

    public class CfxValue
    {
        private CfxDictionaryValue dictionary;

        public static CfxValue Create() => new CfxValue();

        public bool SetDictionary(CfxDictionaryValue value)
        {
            dictionary = value;
            return true;
        }

        public CfxDictionaryValue GetDictionary() => dictionary;
    }

    public class CfxDictionaryValue
    {
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public static CfxDictionaryValue Create() => new CfxDictionaryValue();

        public bool SetString(string key, string value)
        {
            values[key] = value;
            return true;
        }

        public string GetString(string key) => values.TryGetValue(key, out var value) ? value : null;
    }
}
