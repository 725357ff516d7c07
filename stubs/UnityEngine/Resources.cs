// Stand-in for Unity's Resources (the Resources/ folder beside the program), TextAsset, ScriptableObject and
// JsonUtility with Unity's serialization rules (also used to copy serialized fields in Instantiate).
#pragma warning disable SYSLIB0050 // Unity's rules read [Serializable] and [NonSerialized]
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace UnityEngine
{
    public class ScriptableObject : Object { }

    public class TextAsset : Object
    {
        readonly byte[] data;
        internal TextAsset(byte[] bytes) { data = bytes; }
        public byte[] bytes => data;
        public string text
        {
            get { using (var reader = new StreamReader(new MemoryStream(data), Encoding.UTF8, true)) return reader.ReadToEnd(); }
        }
    }

    public class ResourceRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    // Text from a .csv/.txt/.json/.bytes file; a ScriptableObject from <path>.json (Object fields hold resource paths);
    // Sprite, Texture and AudioClip are art, which is missing: a blank placeholder named after the path's last part.
    public static class Resources
    {
        internal static readonly Dictionary<(string, Type), Object> cache = new Dictionary<(string, Type), Object>();

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));

        public static Object Load(string path, Type type)
        {
            if (cache.TryGetValue((path, type), out Object hit) && hit != null) return hit;
            Object asset = Find(path, type);
            if (asset != null) cache[(path, type)] = asset;
            return asset;
        }

        static Object Find(string path, Type type)
        {
            string name = path.Substring(path.LastIndexOf('/') + 1), file = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            // Sprites, textures and audio clips come back as blank placeholders for any path, even
            // when no such asset exists; Unity returns null for a path it cannot find.
            if (type == typeof(Sprite)) return Sprite.Blank(name);
            if (type == typeof(Texture2D) || type == typeof(Texture)) return Texture2D.Blank(name);
            if (type == typeof(AudioClip)) return AudioClip.Blank(name);
            if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                if (!File.Exists(file + ".json")) return null;
                var so = (ScriptableObject)Activator.CreateInstance(type, true);
                Serial.Normalize(so, 0);
                JsonUtility.FromJsonOverwrite(File.ReadAllText(file + ".json"), so);
                so.name = name;
                return so;
            }
            // Any other type, such as a prefab loaded as GameObject, gives null here; Unity loads
            // any asset type kept under a Resources folder.
            if (type != typeof(TextAsset) && type != typeof(Object)) return null;
            string found = new[] { ".csv", ".txt", ".json", ".bytes" }.Select(ext => file + ext).FirstOrDefault(File.Exists);
            return found == null ? null : new TextAsset(File.ReadAllBytes(found)) { name = name };
        }

        public static ResourceRequest LoadAsync<T>(string path) where T : Object => LoadAsync(path, typeof(T));

        public static ResourceRequest LoadAsync(string path, Type type)
        {
            var request = new ResourceRequest();
            EngineHost.ops.Add(() => { request.asset = Load(path, type); request.Done(); });
            return request;
        }
    }

    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }

    // Unity's field rules: public or [SerializeField] instance fields, not readonly or [NonSerialized], of a
    // serializable type: primitive, string, enum, an engine Object, a [Serializable] class or struct of the game or
    // the engine, or a one-dimensional array or List<T> of these. No dictionaries, delegates, nullables or properties.
    internal static class Serial
    {
        const int MaxDepth = 7;
        static readonly Dictionary<Type, FieldInfo[]> fields = new Dictionary<Type, FieldInfo[]>();

        internal static FieldInfo[] Fields(Type type)
        {
            if (fields.TryGetValue(type, out FieldInfo[] found)) return found;
            var chain = new List<Type>();
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType) chain.Insert(0, t);
            return fields[type] = chain
                .SelectMany(t => t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                .Where(f => !f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && IsSerializable(f.FieldType))
                .ToArray();
        }

        internal static Type ElementType(Type t) =>
            t.IsArray ? (t.GetArrayRank() == 1 ? t.GetElementType() : null)
            : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;

        static bool IsSerializable(Type t)
        {
            if (t == typeof(IntPtr) || t == typeof(UIntPtr) || t.IsPointer) return false;
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            Type e = ElementType(t);
            if (e != null) return ElementType(e) == null && IsSerializable(e);
            return !t.IsArray && !t.IsAbstract && !t.IsInterface && !t.ContainsGenericParameters
                && (t.Attributes & TypeAttributes.Serializable) != 0 && !(t.Namespace ?? "").StartsWith("System");
        }

        // What Unity's serializer leaves in a field it found empty.
        internal static object Blank(Type t, int depth)
        {
            if (t == typeof(string)) return "";
            Type e = ElementType(t);
            if (t.IsArray) return Array.CreateInstance(e, 0);
            if (e != null) return Activator.CreateInstance(t);
            if (t.IsValueType) return Activator.CreateInstance(t);
            if (typeof(Object).IsAssignableFrom(t) || depth >= MaxDepth) return null;
            object o = New(t);
            Normalize(o, depth + 1);
            return o;
        }

        // Unity's serializer makes the object without a constructor when it has no parameterless one.
        internal static object New(Type t) => t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
            ? Activator.CreateInstance(t, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);

        internal static void Normalize(object o, int depth)
        {
            foreach (FieldInfo f in Fields(o.GetType()))
            {
                object v = f.GetValue(o);
                if (v == null) f.SetValue(o, Blank(f.FieldType, depth));
                else if (!f.FieldType.IsValueType && !(v is string) && !(v is Object) && ElementType(f.FieldType) == null && depth < MaxDepth) Normalize(v, depth + 1);
            }
        }

        internal static void CopyFields(object src, object dst, Dictionary<object, object> map, int depth = 0)
        {
            foreach (FieldInfo f in Fields(src.GetType())) f.SetValue(dst, Copy(f.GetValue(src), f.FieldType, map, depth));
        }

        static object Copy(object v, Type t, Dictionary<object, object> map, int depth)
        {
            if (v == null) return Blank(t, depth);
            if (v is Object o) return map.TryGetValue(o, out object c) ? c : o;
            if (t.IsValueType || v is string) return v;
            Type e = ElementType(t);
            if (t.IsArray)
            {
                var a = (Array)v;
                Array r = Array.CreateInstance(e, a.Length);
                for (int i = 0; i < a.Length; i++) r.SetValue(Copy(a.GetValue(i), e, map, depth), i);
                return r;
            }
            if (e != null)
            {
                var list = (IList)Activator.CreateInstance(t);
                foreach (object x in (IList)v) list.Add(Copy(x, e, map, depth));
                return list;
            }
            if (depth >= MaxDepth) return null;
            object n = New(t);
            foreach (FieldInfo f in Fields(t)) f.SetValue(n, Copy(f.GetValue(v), f.FieldType, map, depth + 1));
            return n;
        }
    }

    public static class JsonUtility
    {
        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            var stream = new MemoryStream();
            using (var w = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = prettyPrint, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
                WriteObject(w, obj, obj.GetType(), 0);
            return Encoding.UTF8.GetString(stream.ToArray());
        }

        static void WriteObject(Utf8JsonWriter w, object o, Type t, int depth)
        {
            (o as ISerializationCallbackReceiver)?.OnBeforeSerialize();
            w.WriteStartObject();
            foreach (FieldInfo f in Serial.Fields(t))
            {
                w.WritePropertyName(f.Name);
                WriteValue(w, f.GetValue(o), f.FieldType, depth);
            }
            w.WriteEndObject();
        }

        static void WriteValue(Utf8JsonWriter w, object v, Type t, int depth)
        {
            // Every engine Object field is written here with instanceID 0, whether it holds an
            // object or null; Unity writes the referenced object's instance ID.
            if (typeof(Object).IsAssignableFrom(t)) { w.WriteStartObject(); w.WriteNumber("instanceID", 0); w.WriteEndObject(); return; }
            v = v ?? Serial.Blank(t, depth);
            Type e = Serial.ElementType(t);
            switch (v)
            {
                case null: w.WriteStartObject(); w.WriteEndObject(); break;
                case string s: w.WriteStringValue(s); break;
                case bool b: w.WriteBooleanValue(b); break;
                case float f: w.WriteNumberValue(f); break;
                case double d: w.WriteNumberValue(d); break;
                case ulong u: w.WriteNumberValue(u); break;
                case Enum _: case char _: case IConvertible _: w.WriteNumberValue(Convert.ToInt64(v)); break;
                case IList list when e != null:
                    w.WriteStartArray();
                    foreach (object x in list) WriteValue(w, x, e, depth);
                    w.WriteEndArray();
                    break;
                default: WriteObject(w, v, t, depth + 1); break;
            }
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            object o = Activator.CreateInstance(type, true);
            FromJsonOverwrite(json, o);
            return o;
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            using (JsonDocument doc = JsonDocument.Parse(json)) Read(doc.RootElement, objectToOverwrite, objectToOverwrite.GetType(), 0);
        }

        static void Read(JsonElement e, object o, Type t, int depth)
        {
            if (e.ValueKind == JsonValueKind.Object)
                foreach (FieldInfo f in Serial.Fields(t))
                    if (e.TryGetProperty(f.Name, out JsonElement v)) f.SetValue(o, Value(v, f.FieldType, depth));
            (o as ISerializationCallbackReceiver)?.OnAfterDeserialize();
        }

        static object Value(JsonElement v, Type t, int depth)
        {
            if (typeof(Object).IsAssignableFrom(t)) return v.ValueKind == JsonValueKind.String ? Resources.Load(v.GetString(), t) : null;
            if (t == typeof(string)) return v.ValueKind == JsonValueKind.String ? v.GetString() : "";
            if (t == typeof(bool)) return v.ValueKind == JsonValueKind.True;
            if (t == typeof(float) || t == typeof(double)) return Convert.ChangeType(v.GetDouble(), t);
            if (t.IsPrimitive || t.IsEnum)
            {
                long n = v.TryGetInt64(out long l) ? l : (long)v.GetDouble();
                return t.IsEnum ? Enum.ToObject(t, n) : Convert.ChangeType(n, t);
            }
            Type el = Serial.ElementType(t);
            if (el != null)
            {
                List<object> items = v.ValueKind == JsonValueKind.Array ? v.EnumerateArray().Select(x => Value(x, el, depth)).ToList() : new List<object>();
                IList result = t.IsArray ? Array.CreateInstance(el, items.Count) : (IList)Activator.CreateInstance(t);
                for (int i = 0; i < items.Count; i++)
                    if (t.IsArray) result[i] = items[i]; else result.Add(items[i]);
                return result;
            }
            if (depth >= 10) return null;
            object o = Serial.New(t);
            Read(v, o, t, depth + 1);
            return o;
        }
    }
}
