// Stand-in for BepInEx (plug-in loader): BepInEx.Configuration. Not the real library (see
// README). A ConfigFile is a real .cfg file in BepInEx's format:
//     [Section]
//
//     ## description
//     # Setting type: Boolean
//     # Default value: false
//     Key = false
// Bind reads back the value the file holds for that section and key (keeping the default when
// the text does not parse); setting ConfigEntry.Value saves the file. Keys the file holds that
// nobody bound are kept and written back.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        readonly BepInPlugin owner;
        readonly List<ConfigEntryBase> entries = new List<ConfigEntryBase>();
        readonly Dictionary<(string section, string key), string> orphaned = new Dictionary<(string, string), string>();

        public string ConfigFilePath { get; }
        /// <summary>Save the file whenever a setting's value changes.</summary>
        public bool SaveOnConfigSet { get; set; } = true;

        public ConfigFile(string configPath, bool saveOnInit) : this(configPath, saveOnInit, null) { }

        internal ConfigFile(string configPath, bool saveOnInit, BepInPlugin ownerMetadata)
        {
            if (configPath == null) throw new ArgumentNullException(nameof(configPath));
            ConfigFilePath = Path.GetFullPath(configPath);
            owner = ownerMetadata;
            if (File.Exists(ConfigFilePath)) Reload();
            else if (saveOnInit) Save();
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            if (string.IsNullOrEmpty(section) || string.IsNullOrEmpty(key)) throw new ArgumentException("A setting needs a section and a key.");
            ConfigEntryBase existing = entries.FirstOrDefault(e => e.Section == section && e.Key == key);
            if (existing != null)
            {
                if (existing is ConfigEntry<T> same) return same;
                throw new ArgumentException("The setting [" + section + "] " + key + " is already bound with type " + existing.SettingType.Name);
            }
            // This stub accepts any T and parses it through Convert.ChangeType, whereas BepInEx
            // throws when a setting is bound with a type that its TOML converter does not support.
            var entry = new ConfigEntry<T>(this, section, key, defaultValue, description);
            if (orphaned.TryGetValue((section, key), out string text))
            {
                orphaned.Remove((section, key));
                entry.ReadSerializedValue(text, false);
            }
            entries.Add(entry);
            if (SaveOnConfigSet) Save();
            return entry;
        }

        /// <summary>Reads the file again: bound settings take the file's values.</summary>
        public void Reload()
        {
            // Reloading raises no ConfigReloaded event in this stub, unlike BepInEx.
            orphaned.Clear();
            string section = "";
            foreach (string raw in File.ReadAllLines(ConfigFilePath))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2).Trim();
                    continue;
                }
                int eq = line.IndexOf('=');
                if (eq <= 0) continue;
                string key = line.Substring(0, eq).Trim();
                string value = line.Substring(eq + 1).Trim();
                ConfigEntryBase entry = entries.FirstOrDefault(e => e.Section == section && e.Key == key);
                if (entry != null) entry.ReadSerializedValue(value, false);
                else orphaned[(section, key)] = value;
            }
        }

        public void Save()
        {
            var text = new StringBuilder();
            if (owner != null)
            {
                text.AppendLine("## Settings file was created by plugin " + owner.Name + " v" + owner.Version);
                text.AppendLine("## Plugin GUID: " + owner.GUID);
                text.AppendLine();
            }
            var sections = entries.Select(e => e.Section).Concat(orphaned.Keys.Select(k => k.section)).Distinct().OrderBy(s => s, StringComparer.Ordinal);
            foreach (string section in sections)
            {
                text.AppendLine("[" + section + "]");
                text.AppendLine();
                foreach (ConfigEntryBase entry in entries.Where(e => e.Section == section))
                {
                    if (!string.IsNullOrEmpty(entry.Description))
                    {
                        foreach (string line in entry.Description.Replace("\r", "").Split('\n')) text.AppendLine("## " + line);
                    }
                    text.AppendLine("# Setting type: " + entry.SettingType.Name);
                    text.AppendLine("# Default value: " + entry.DefaultSerialized);
                    if (entry.SettingType.IsEnum) text.AppendLine("# Acceptable values: " + string.Join(", ", Enum.GetNames(entry.SettingType)));
                    text.AppendLine(entry.Key + " = " + entry.GetSerializedValue());
                    text.AppendLine();
                }
                foreach (var pair in orphaned.Where(p => p.Key.section == section))
                {
                    text.AppendLine(pair.Key.key + " = " + pair.Value);
                    text.AppendLine();
                }
            }
            string directory = Path.GetDirectoryName(ConfigFilePath);
            if (!string.IsNullOrEmpty(directory)) Directory.CreateDirectory(directory);
            File.WriteAllText(ConfigFilePath, text.ToString(), new UTF8Encoding(false));
        }

        internal void OnSettingChanged()
        {
            if (SaveOnConfigSet) Save();
        }
    }

    public abstract class ConfigEntryBase
    {
        internal ConfigFile File { get; }
        internal string Section { get; }
        internal string Key { get; }
        internal string Description { get; }
        internal abstract Type SettingType { get; }
        internal abstract string DefaultSerialized { get; }
        internal abstract string GetSerializedValue();
        /// <summary>Sets the value from its text, as the file holds it (saving the file when it
        /// changes); text that does not parse is ignored with a warning.</summary>
        public void SetSerializedValue(string value) => ReadSerializedValue(value, true);
        internal abstract void ReadSerializedValue(string text, bool save);

        internal ConfigEntryBase(ConfigFile file, string section, string key, string description)
        {
            File = file;
            Section = section;
            Key = key;
            Description = description;
        }

        internal static string ToText(object value, Type type)
        {
            if (value == null) return "";
            if (type == typeof(bool)) return (bool)value ? "true" : "false";
            if (value is IFormattable f) return f.ToString(null, CultureInfo.InvariantCulture);
            // This stub writes and reads strings as they stand, whereas BepInEx escapes
            // backslashes and line breaks when saving and unescapes them when reading.
            return value.ToString();
        }

        internal static bool TryParse(string text, Type type, out object value)
        {
            try
            {
                if (type == typeof(string)) value = text;
                else if (type.IsEnum) value = Enum.Parse(type, text, true);
                else if (type == typeof(bool)) value = bool.Parse(text);
                else value = Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
                return true;
            }
            catch (Exception e) when (e is FormatException || e is OverflowException || e is ArgumentException || e is InvalidCastException)
            {
                value = null;
                return false;
            }
        }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        T value;

        public T DefaultValue { get; }

        public T Value
        {
            get => value;
            set
            {
                if (EqualityComparer<T>.Default.Equals(this.value, value)) return;
                this.value = value;
                // Only the save runs here, whereas BepInEx also raises SettingChanged on the entry
                // and on its ConfigFile for each change.
                File.OnSettingChanged();
            }
        }

        internal ConfigEntry(ConfigFile file, string section, string key, T defaultValue, string description)
            : base(file, section, key, description)
        {
            DefaultValue = defaultValue;
            value = defaultValue;
        }

        internal override Type SettingType => typeof(T);
        internal override string DefaultSerialized => ToText(DefaultValue, typeof(T));
        internal override string GetSerializedValue() => ToText(value, typeof(T));
        internal override void ReadSerializedValue(string text, bool save)
        {
            if (!TryParse(text, typeof(T), out object parsed))
            {
                BepInEx.Logging.Logger.BepInExSource.LogWarning("Config value of setting \"" + Section + "." + Key + "\" could not be parsed and will be ignored: " + text);
                return;
            }
            if (save) Value = (T)parsed;
            else value = (T)parsed;
        }
    }
}
