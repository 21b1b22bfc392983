// Stand-in for Easy Save 2 (ES2; library not available here): values saved by the "?tag=" of an identifier
// such as "data.txt?tag=coin", kept as a JSON object of tag -> text in the real file
// <Application.persistentDataPath>/data.txt; the file is read on every call, so deleting it clears every tag.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;
using UnityEngine;

public static class ES2
{
    public static bool Exists(string identifier)
    {
        Parse(identifier, out string file, out string tag);
        return Read(file).ContainsKey(tag);
    }

    public static T Load<T>(string identifier)
    {
        Parse(identifier, out string file, out string tag);
        if (!Read(file).TryGetValue(tag, out string text))
            throw new Exception("ES2: tag '" + tag + "' does not exist in " + file);
        return (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
    }

    public static void Save<T>(T param, string identifier)
    {
        Parse(identifier, out string file, out string tag);
        var data = Read(file);
        data[tag] = Convert.ToString(param, CultureInfo.InvariantCulture);
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        File.WriteAllText(file, JsonSerializer.Serialize(data, new JsonSerializerOptions { WriteIndented = true }));
    }

    static void Parse(string identifier, out string file, out string tag)
    {
        int q = identifier.IndexOf('?');
        string name = q < 0 ? identifier : identifier.Substring(0, q);
        tag = "";
        if (q >= 0)
            foreach (string part in identifier.Substring(q + 1).Split('&'))
                if (part.StartsWith("tag=")) tag = part.Substring(4);
        file = Path.Combine(Application.persistentDataPath, name);
    }

    static Dictionary<string, string> Read(string file)
    {
        if (!File.Exists(file)) return new Dictionary<string, string>();
        try { return JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file)) ?? new Dictionary<string, string>(); }
        catch (JsonException) { return new Dictionary<string, string>(); }
    }
}
