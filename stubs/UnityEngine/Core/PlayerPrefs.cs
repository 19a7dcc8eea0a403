// Stand-in for the engine's PlayerPrefs: a key/value store for the process; the player keeps it in a prefs file in the persistent data path, read at the start and written on Save and at quit, as the engine's Linux player writes it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private static readonly Dictionary<string, object> values = new Dictionary<string, object>();

        // The prefs file; none: the values live in memory only.
        public static string FilePath { get; set; }

        public static void SetInt(string key, int value)
        {
            values[key] = value;
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            return values.TryGetValue(key, out object value) && value is int number ? number : defaultValue;
        }

        public static void SetFloat(string key, float value)
        {
            values[key] = value;
        }

        public static float GetFloat(string key, float defaultValue = 0f)
        {
            return values.TryGetValue(key, out object value) && value is float number ? number : defaultValue;
        }

        public static void SetString(string key, string value)
        {
            values[key] = value ?? "";
        }

        public static string GetString(string key, string defaultValue = "")
        {
            return values.TryGetValue(key, out object value) && value is string text ? text : defaultValue;
        }

        public static bool HasKey(string key)
        {
            return values.ContainsKey(key);
        }

        public static void DeleteKey(string key)
        {
            values.Remove(key);
        }

        public static void DeleteAll()
        {
            values.Clear();
        }

        // Writes every value to the prefs file: one pref element a key, strings in base64.
        public static void Save()
        {
            if (FilePath == null)
            {
                return;
            }
            var root = new XElement("unity_prefs", new XAttribute("version_major", 1), new XAttribute("version_minor", 1),
                values.Select(entry => new XElement("pref", new XAttribute("name", entry.Key),
                    new XAttribute("type", entry.Value is int ? "int" : entry.Value is float ? "float" : "string"),
                    entry.Value is string text ? Convert.ToBase64String(Encoding.UTF8.GetBytes(text)) : Convert.ToString(entry.Value, System.Globalization.CultureInfo.InvariantCulture))));
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            root.Save(FilePath);
        }

        // Replaces the values with those of the prefs file, if there is one.
        internal static void Load()
        {
            values.Clear();
            if (FilePath == null || !File.Exists(FilePath))
            {
                return;
            }
            foreach (XElement pref in XElement.Load(FilePath).Elements("pref"))
            {
                string text = pref.Value;
                values[(string)pref.Attribute("name")] = (string)pref.Attribute("type") switch
                {
                    "int" => int.Parse(text),
                    "float" => float.Parse(text, System.Globalization.CultureInfo.InvariantCulture),
                    _ => Encoding.UTF8.GetString(Convert.FromBase64String(text))
                };
            }
        }
    }
}
