// Stand-in for UnityEngine.Resources: serves the files of the Resources folder (StandIn.Device.ResourcesPath).
//   <path>.bytes  -> TextAsset holding the file's bytes
//   <path>.prefab -> GameObject template (never part of the scene; Instantiate it), in the text form below
//   <path>.png    -> blank Texture2D named after the file
//   <path>.wav    -> blank AudioClip (one second long) named after the file
//   nothing       -> null, as in Unity. Two loads of one path give the same object.
//
// Prefab text form: one GameObject a line; two spaces of indent per level under its parent; the first line is the root.
//   # a comment line
//   Root | GameObject tag=MainCamera active=true | Transform position=0.5,0.5,0 | GUITexture pixelInset=-50,-20,100,40 texture=@Buttons/Play
//     Child | ScreenElement Anchor=Bottom | GUIText text="Hello world" pixelOffset=10,20
//       GrandChild
// A line is the name, then `| Component key=value ...` segments. `GameObject` (keys active, tag, layer) and `Transform`
// (keys position, rotation = Euler degrees, localScale; local to the parent) are the object itself. Any other segment
// names a component by its short type name (UnityEngine stand-ins or the game's classes); it is added and its public
// fields/settable properties, or private fields by exact name, are set. Values: numbers (invariant culture),
// true/false, enum member names, comma lists for Vector2/Vector3/Rect/Color(r,g,b[,a]), "text" with \" and \n
// escapes, @path for another resource (a GameObject field gets the template, a Transform field its transform, a
// component field that component of it, a Material field a material showing that texture), arrays and lists as
// [v1;v2;v3]. Unknown types or keys are an error naming the file and line.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
    public static class Resources
    {
        private static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>();

        internal static void Clear() { s_Cache.Clear(); }

        public static Object Load(string path)
        {
            Object found;
            if (s_Cache.TryGetValue(path, out found))
                return found;
            string file = Path.Combine(StandIn.Device.ResourcesPath, path);
            string name = Path.GetFileName(path);
            if (File.Exists(file + ".bytes"))
                found = new TextAsset { name = name, m_Bytes = File.ReadAllBytes(file + ".bytes") };
            else if (File.Exists(file + ".prefab"))
                found = LoadPrefab(file + ".prefab");
            else if (File.Exists(file + ".png"))
                found = new Texture2D(0, 0) { name = name };
            else if (File.Exists(file + ".wav"))
                found = new AudioClip { name = name };
            if (found != null)
                found.m_Asset = true;
            s_Cache[path] = found;
            return found;
        }

        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }

        // ---- the prefab loader ----
        private static GameObject LoadPrefab(string file)
        {
            var stack = new List<GameObject>();
            bool wasLoading = Engine.s_LoadingTemplate;
            Engine.s_LoadingTemplate = true;
            try
            {
                string[] lines = File.ReadAllLines(file);
                for (int n = 0; n < lines.Length; n++)
                {
                    string line = lines[n];
                    if (line.Trim().Length == 0 || line.TrimStart().StartsWith("#"))
                        continue;
                    try
                    {
                        int indent = line.Length - line.TrimStart(' ').Length;
                        int depth = indent / 2;
                        if (indent % 2 != 0 || depth > stack.Count || (depth == 0 && stack.Count > 0))
                            throw new FormatException("bad indent");
                        List<string> segments = Split(line.Trim(), '|');
                        var go = new GameObject(segments[0].Trim());
                        go.m_Asset = true;
                        stack.RemoveRange(depth, stack.Count - depth);
                        if (depth > 0)
                            go.transform.SetParentRaw(stack[depth - 1].transform);
                        stack.Add(go);
                        for (int i = 1; i < segments.Count; i++)
                            AddSegment(go, segments[i].Trim());
                    }
                    catch (Exception e)
                    {
                        throw new FormatException(file + ":" + (n + 1) + ": " + e.Message, e);
                    }
                }
            }
            finally
            {
                Engine.s_LoadingTemplate = wasLoading;
            }
            return stack.Count > 0 ? stack[0] : null;
        }

        private static void AddSegment(GameObject go, string segment)
        {
            List<string> words = Split(segment, ' ');
            string typeName = words[0];
            object target;
            if (typeName == "GameObject")
                target = go;
            else if (typeName == "Transform")
                target = go.transform;
            else
            {
                Type type = FindComponentType(typeName);
                if (type == null)
                    throw new FormatException("unknown component " + typeName);
                target = go.AddComponent(type);
            }
            for (int i = 1; i < words.Count; i++)
            {
                int eq = words[i].IndexOf('=');
                if (eq <= 0)
                    throw new FormatException("expected key=value, got " + words[i]);
                Set(target, words[i].Substring(0, eq), words[i].Substring(eq + 1));
            }
        }

        private static Type FindComponentType(string name)
        {
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
                foreach (Type t in GetTypes(a))
                    if (t.Name == name && typeof(Component).IsAssignableFrom(t) && !t.IsAbstract)
                        return t;
            return null;
        }

        private static Type[] GetTypes(Assembly a)
        {
            try
            {
                return a.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return Array.FindAll(e.Types, t => t != null);
            }
        }

        private static void Set(object target, string key, string text)
        {
            var go = target as GameObject;
            var tr = target as Transform;
            if (go != null && key == "active")
                go.m_ActiveSelf = bool.Parse(text);
            else if (go != null && key == "tag")
                go.tag = (string)Parse(typeof(string), text);
            else if (go != null && key == "layer")
                go.layer = int.Parse(text, CultureInfo.InvariantCulture);
            else if (tr != null && key == "position")
                tr.localPosition = (Vector3)Parse(typeof(Vector3), text);
            else if (tr != null && key == "rotation")
                tr.localRotation = Quaternion.Euler((Vector3)Parse(typeof(Vector3), text));
            else if (tr != null && key == "localScale")
                tr.localScale = (Vector3)Parse(typeof(Vector3), text);
            else if (go == null && tr == null)
                SetMember((Component)target, key, text);
            else
                throw new FormatException("unknown key " + key);
        }

        private static void SetMember(Component target, string key, string text)
        {
            const BindingFlags any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(key, any);
                if (f != null)
                {
                    f.SetValue(target, Parse(f.FieldType, text));
                    if (!f.IsPublic)
                        (target.m_SetPrivate ?? (target.m_SetPrivate = new HashSet<string>())).Add(f.Name);
                    return;
                }
                PropertyInfo p = t.GetProperty(key, BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly);
                if (p != null && p.CanWrite)
                {
                    p.SetValue(target, Parse(p.PropertyType, text));
                    return;
                }
            }
            throw new FormatException("unknown key " + key + " on " + target.GetType().Name);
        }

        private static object Parse(Type type, string text)
        {
            if (text.StartsWith("@"))
            {
                Object asset = Load(text.Substring(1));
                if (asset == null)
                    throw new FormatException("no resource " + text);
                var template = asset as GameObject;
                if (template != null && type != typeof(GameObject) && typeof(Component).IsAssignableFrom(type))
                    return type == typeof(Transform) ? template.transform : (object)Array.Find(template.m_Components.ToArray(), c => type.IsInstanceOfType(c));
                if (type == typeof(Material) && asset is Texture)
                    return new Material { name = asset.name, mainTexture = (Texture)asset };
                return asset;
            }
            if (type.IsArray || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)))
            {
                if (!text.StartsWith("[") || !text.EndsWith("]"))
                    throw new FormatException("expected [v1;v2] for " + type.Name);
                Type element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                string inner = text.Substring(1, text.Length - 2);
                List<string> items = inner.Trim().Length == 0 ? new List<string>() : Split(inner, ';');
                var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(element));
                foreach (string item in items)
                    list.Add(Parse(element, item.Trim()));
                if (!type.IsArray)
                    return list;
                Array array = Array.CreateInstance(element, list.Count);
                list.CopyTo(array, 0);
                return array;
            }
            if (type == typeof(string))
                return text.StartsWith("\"") ? Unquote(text) : text;
            if (type.IsEnum)
                return Enum.Parse(type, text);
            if (type == typeof(bool))
                return bool.Parse(text);
            float[] n = null;
            if (type == typeof(Vector2) || type == typeof(Vector3) || type == typeof(Rect) || type == typeof(Color) || type == typeof(Quaternion))
                n = Array.ConvertAll(text.Split(','), s => float.Parse(s, CultureInfo.InvariantCulture));
            if (type == typeof(Vector2))
                return new Vector2(n[0], n[1]);
            if (type == typeof(Vector3))
                return new Vector3(n[0], n[1], n[2]);
            if (type == typeof(Rect))
                return new Rect(n[0], n[1], n[2], n[3]);
            if (type == typeof(Color))
                return new Color(n[0], n[1], n[2], n.Length > 3 ? n[3] : 1f);
            if (type == typeof(Quaternion))
                return Quaternion.Euler(n[0], n[1], n[2]);
            if (type.IsPrimitive || type == typeof(decimal))
                return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
            throw new FormatException("cannot read a " + type.Name + " from " + text);
        }

        private static string Unquote(string text)
        {
            var b = new StringBuilder();
            for (int i = 1; i < text.Length - 1; i++)
            {
                if (text[i] == '\\' && i + 1 < text.Length - 1)
                {
                    char c = text[++i];
                    b.Append(c == 'n' ? '\n' : c);
                }
                else
                    b.Append(text[i]);
            }
            return b.ToString();
        }

        // splits at the separator outside "quotes" and [brackets]; runs of spaces count as one
        private static List<string> Split(string text, char separator)
        {
            var parts = new List<string>();
            var current = new StringBuilder();
            bool quoted = false;
            int depth = 0;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (quoted && c == '\\' && i + 1 < text.Length)
                {
                    current.Append(c).Append(text[++i]);
                    continue;
                }
                if (c == '"')
                    quoted = !quoted;
                else if (!quoted && c == '[')
                    depth++;
                else if (!quoted && c == ']')
                    depth--;
                if (c == separator && !quoted && depth == 0)
                {
                    if (separator != ' ' || current.Length > 0)
                        parts.Add(current.ToString());
                    current.Clear();
                }
                else
                    current.Append(c);
            }
            if (separator != ' ' || current.Length > 0)
                parts.Add(current.ToString());
            return parts;
        }
    }
}
