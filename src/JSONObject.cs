using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

/// <summary>
/// JSON object of the tables, the saves and the server messages (System.Text.Json underneath).
/// The getters read a number and its text alike, so a TSV cell "3" and a JSON 3 give the same
/// GetInt, and GetString gives the text of any value.
/// </summary>
public class JSONObject
{
    static readonly JsonSerializerOptions s_options = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    JsonObject m_node;

    public JSONObject(string json)
    {
        m_node = JsonNode.Parse(json) as JsonObject ?? new JsonObject();
    }

    /// <summary>
    /// Values may be text, numbers, bools, JSONObjects, dictionaries and lists; each becomes the
    /// matching JSON value.
    /// </summary>
    public JSONObject(Dictionary<string, object> data)
    {
        m_node = (JsonObject)ToNode(data ?? new Dictionary<string, object>());
    }

    JSONObject(JsonObject node)
    {
        m_node = node;
    }

    static JsonNode ToNode(object value)
    {
        switch (value)
        {
            case null: return null;
            case JSONObject obj: return obj.m_node.DeepClone();
            case string text: return JsonValue.Create(text);
            case bool flag: return JsonValue.Create(flag);
            case int number: return JsonValue.Create(number);
            case long number: return JsonValue.Create(number);
            case float number: return JsonValue.Create(number);
            case double number: return JsonValue.Create(number);
            case IDictionary dic:
                {
                    JsonObject res = new JsonObject();
                    foreach (DictionaryEntry entry in dic)
                        res[Convert.ToString(entry.Key, CultureInfo.InvariantCulture)] = ToNode(entry.Value);
                    return res;
                }
            case IEnumerable list:
                {
                    JsonArray res = new JsonArray();
                    foreach (object item in list)
                        res.Add(ToNode(item));
                    return res;
                }
            default: return JsonValue.Create(Convert.ToString(value, CultureInfo.InvariantCulture));
        }
    }

    JsonNode Node(string key)
    {
        JsonNode node;
        return m_node.TryGetPropertyValue(key, out node) ? node : null;
    }

    /// <summary>
    /// Text of a value: a string as it is, anything else as its JSON text; null when absent.
    /// </summary>
    static string Text(JsonNode node)
    {
        if (node == null)
            return null;
        if (node.GetValueKind() == JsonValueKind.String)
            return node.GetValue<string>();
        return node.ToJsonString(s_options);
    }

    /// <summary>
    /// The value under key, or null when absent (callers only test for a key's presence).
    /// </summary>
    public object Get(string key)
    {
        return Node(key);
    }

    public string GetString(string key)
    {
        return Text(Node(key));
    }

    double GetNumber(string key)
    {
        JsonNode node = Node(key);
        if (node == null)
            return 0;

        JsonValueKind kind = node.GetValueKind();
        if (kind == JsonValueKind.True || kind == JsonValueKind.False)
            return kind == JsonValueKind.True ? 1 : 0;

        double number;
        double.TryParse(Text(node), NumberStyles.Float, CultureInfo.InvariantCulture, out number);
        return number;
    }

    public int GetInt(string key)
    {
        return (int)GetLong(key);
    }

    public long GetLong(string key)
    {
        long number;
        if (long.TryParse(GetString(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
            return number;
        return (long)GetNumber(key);
    }

    public float GetFloat(string key)
    {
        return (float)GetNumber(key);
    }

    /// <summary>
    /// true/false, their text, or a number (not 0 is true).
    /// </summary>
    public bool GetBoolean(string key)
    {
        bool flag;
        if (bool.TryParse(GetString(key), out flag))
            return flag;
        return GetNumber(key) != 0;
    }

    /// <summary>
    /// The object under key, or null when absent or not an object.
    /// </summary>
    public JSONObject GetJSONObject(string key)
    {
        JsonObject node = Node(key) as JsonObject;
        return node == null ? null : new JSONObject(node);
    }

    /// <summary>
    /// The objects of the list under key; empty when absent.
    /// </summary>
    public List<JSONObject> GetJSONList(string key)
    {
        List<JSONObject> res = new List<JSONObject>();
        JsonArray list = Node(key) as JsonArray;
        if (list != null)
        {
            foreach (JsonNode item in list)
            {
                if (item is JsonObject)
                    res.Add(new JSONObject((JsonObject)item));
            }
        }
        return res;
    }

    public override string ToString()
    {
        return m_node.ToJsonString(s_options);
    }

    public static string Serialize(Dictionary<string, string> obj)
    {
        return ToNode(obj).ToJsonString(s_options);
    }

    /// <summary>
    /// JSON array text of a TSV table: the first row names the columns, each further row becomes
    /// an object of text cells. Empty lines are skipped; missing cells are "".
    /// </summary>
    public static string TsvToJson(string tsv)
    {
        JsonArray rows = new JsonArray();
        string[] lines = tsv.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
        string[] header = null;

        for (int i = 0; i < lines.Length; i++)
        {
            if (lines[i].Trim().Length == 0)
                continue;

            string[] cells = lines[i].Split('\t');
            if (header == null)
            {
                header = cells;
                continue;
            }

            JsonObject row = new JsonObject();
            for (int c = 0; c < header.Length; c++)
            {
                row[header[c].Trim().TrimStart((char)0xFEFF)] = c < cells.Length ? cells[c].Trim() : string.Empty;
            }
            rows.Add(row);
        }

        return rows.ToJsonString(s_options);
    }
}
