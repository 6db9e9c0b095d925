// Stands in for BepInEx 5's configuration: a file per plugin under BepInEx/config that Bind reads
// back and Save writes, with values clamped to their acceptable range.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace BepInEx.Configuration;

public abstract class AcceptableValueBase
{
    public abstract object Clamp(object value);
}

public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
{
    public T MinValue { get; }
    public T MaxValue { get; }
    public AcceptableValueRange(T minValue, T maxValue) { MinValue = minValue; MaxValue = maxValue; }
    public override object Clamp(object value) =>
        MinValue.CompareTo(value) > 0 ? MinValue : MaxValue.CompareTo(value) < 0 ? MaxValue : value;
}

public class ConfigDescription
{
    public string Description { get; }
    public AcceptableValueBase AcceptableValues { get; }
    public ConfigDescription(string description, AcceptableValueBase acceptableValues = null)
    {
        Description = description;
        AcceptableValues = acceptableValues;
    }
}

public abstract class ConfigEntryBase
{
    public string Section { get; internal set; }
    public string Key { get; internal set; }
    public ConfigDescription Description { get; internal set; }
    public abstract object BoxedValue { get; }
}

public sealed class ConfigEntry<T> : ConfigEntryBase
{
    private T value;
    public T DefaultValue { get; internal set; }
    public override object BoxedValue => value;

    public T Value
    {
        get => value;
        // Setting a value neither raises SettingChanged nor writes the file here; BepInEx does
        // both, saving while SaveOnConfigSet is on, its default.
        set => this.value = Description.AcceptableValues == null ? value : (T)Description.AcceptableValues.Clamp(value);
    }
}

public class ConfigFile
{
    private readonly string path;
    private readonly Dictionary<(string, string), string> saved = new();
    private readonly List<ConfigEntryBase> entries = new();

    public ConfigFile(string path)
    {
        this.path = path;
        if (!File.Exists(path)) return;
        string section = "";
        foreach (var raw in File.ReadAllLines(path))
        {
            var line = raw.Trim();
            if (line.StartsWith("[") && line.EndsWith("]"))
                section = line.Substring(1, line.Length - 2);
            else if (!line.StartsWith("#") && line.IndexOf('=') is var i and > 0)
                saved[(section, line.Substring(0, i).Trim())] = line.Substring(i + 1).Trim();
        }
    }

    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
        Bind(section, key, defaultValue, new ConfigDescription(description));

    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
    {
        // A setting bound again is the same entry.
        if (entries.Find(x => x.Section == section && x.Key == key) is ConfigEntry<T> bound) return bound;
        var e = new ConfigEntry<T> { Section = section, Key = key, Description = configDescription, DefaultValue = defaultValue };
        e.Value = defaultValue;
        // A saved value that does not parse leaves the default.
        if (saved.TryGetValue((section, key), out var s))
            try { e.Value = (T)Convert.ChangeType(s, typeof(T), CultureInfo.InvariantCulture); }
            catch (FormatException) { }
        entries.Add(e);
        Save();
        return e;
    }

    public void Save()
    {
        var sb = new StringBuilder();
        foreach (var group in entries.GroupBy(e => e.Section))
        {
            sb.Append('[').Append(group.Key).AppendLine("]").AppendLine();
            foreach (var e in group)
            {
                if (!string.IsNullOrEmpty(e.Description.Description))
                    sb.AppendLine("## " + e.Description.Description);
                // Only the description and "key = value" are written; BepInEx also writes each
                // setting's type, default value and acceptable range as comment lines.
                sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0} = {1}", e.Key, e.BoxedValue)).AppendLine();
            }
        }
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, sb.ToString());
    }
}
