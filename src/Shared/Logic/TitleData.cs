using System;
using System.Globalization;
using LitJson;

namespace Shared.Logic
{
    /// <summary>
    /// The game's balance values from the static game data: sections of keys, whose values are
    /// numbers, strings, or objects of further keys.
    /// </summary>
    public static class TitleData
    {
        public static JsonData Data { get; private set; }

        public static void Load(string json)
        {
            Data = JsonMapper.ToObject(json);
        }

        /// <summary>
        /// Reads the value at section, then each further key, as T. A value written as a string
        /// is parsed with the invariant culture, so "0.5" and 0.5 read the same. A missing key
        /// throws KeyNotFoundException.
        /// </summary>
        public static T Get<T>(string section, params string[] keys)
        {
            JsonData value = Data[section];
            foreach (var key in keys)
            {
                value = value[key];
            }

            object raw;
            if (value.IsString) raw = (string)value;
            else if (value.IsInt) raw = (int)value;
            else if (value.IsLong) raw = (long)value;
            else if (value.IsDouble) raw = (double)value;
            else if (value.IsBoolean) raw = (bool)value;
            else raw = value.ToJson();

            return (T)Convert.ChangeType(raw, typeof(T), CultureInfo.InvariantCulture);
        }
    }
}
