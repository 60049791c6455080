// Stand-in for the common Unity JSON library class JSONObject (global namespace), built on System.Text.Json: parses
// a JSON text into a tree of JSONObjects with the library's type, str, n, b, HasField and GetField
// (array items are not kept: no caller reads them). A null, empty or
// malformed text gives type NULL.
using System.Collections.Generic;
using System.Text.Json;

public class JSONObject
{
    public enum Type
    {
        NULL,
        STRING,
        NUMBER,
        OBJECT,
        ARRAY,
        BOOL
    }

    public Type type = Type.NULL;
    public string str;
    public float n;
    public bool b;

    private readonly Dictionary<string, JSONObject> m_Fields = new Dictionary<string, JSONObject>();

    public JSONObject(string str)
    {
        if (string.IsNullOrEmpty(str))
        {
            return;
        }
        try
        {
            using (var document = JsonDocument.Parse(str))
            {
                Read(document.RootElement);
            }
        }
        catch (JsonException)
        {
            type = Type.NULL;
            m_Fields.Clear();
        }
    }

    private JSONObject(JsonElement element)
    {
        Read(element);
    }

    public bool HasField(string name)
    {
        return m_Fields.ContainsKey(name);
    }

    public JSONObject GetField(string name)
    {
        JSONObject field;
        return m_Fields.TryGetValue(name, out field) ? field : null;
    }

    private void Read(JsonElement element)
    {
        switch (element.ValueKind)
        {
            case JsonValueKind.Object:
                type = Type.OBJECT;
                foreach (var property in element.EnumerateObject())
                {
                    if (!m_Fields.ContainsKey(property.Name))
                    {
                        m_Fields.Add(property.Name, new JSONObject(property.Value));
                    }
                }
                break;
            case JsonValueKind.Array:
                type = Type.ARRAY;
                break;
            case JsonValueKind.String:
                type = Type.STRING;
                str = element.GetString();
                break;
            case JsonValueKind.Number:
                type = Type.NUMBER;
                n = (float)element.GetDouble();
                break;
            case JsonValueKind.True:
            case JsonValueKind.False:
                type = Type.BOOL;
                b = element.GetBoolean();
                break;
        }
    }
}
