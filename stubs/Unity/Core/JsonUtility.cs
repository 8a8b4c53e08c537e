// Part of the stand-in for the Unity engine: UnityEngine.JsonUtility, on System.Text.Json.
// Unity's rules: public fields and [SerializeField] private ones of [Serializable] classes, arrays
// and List<T>, nested classes, enums as ints; missing fields keep their defaults; bad text throws
// ArgumentException.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    public static class JsonUtility
    {
        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            var t = obj.GetType();
            if (t.IsPrimitive || obj is string || t.IsEnum || t.IsArray || obj is IList) return "{}";
            using var ms = new MemoryStream();
            using (var w = new Utf8JsonWriter(ms, new JsonWriterOptions { Indented = prettyPrint, SkipValidation = false, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
                SerializedFields.WriteObject(w, obj, 0);
            return Encoding.UTF8.GetString(ms.ToArray());
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
        public static object FromJson(string json, Type type)
        {
            if (type == null) throw new ArgumentNullException(nameof(type));
            if (string.IsNullOrEmpty(json)) return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (type.IsPrimitive || type == typeof(string) || type.IsEnum || type.IsArray || typeof(Object).IsAssignableFrom(type) || type.IsAbstract)
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            object target = Activator.CreateInstance(type, true);
            Overwrite(json, target);
            return target;
        }

        /// <summary>
        /// Unity exposes this as the public JsonUtility.FromJsonOverwrite(json, objectToOverwrite),
        /// which also accepts MonoBehaviour and ScriptableObject targets; here it is private and
        /// only FromJson reaches it, so no existing object can be overwritten from outside.
        /// </summary>
        static void Overwrite(string json, object target)
        {
            JsonDocument doc;
            try { doc = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip }); }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
            using (doc)
            {
                if (doc.RootElement.ValueKind != JsonValueKind.Object) throw new ArgumentException("JSON must represent an object type.");
                SerializedFields.ReadInto(target, doc.RootElement, null);
            }
        }
    }

    // The serialization rules shared by JsonUtility, prefab loading and Instantiate.
    internal static class SerializedFields
    {
        // A hook for values that name Unity objects: returns true with the value when it handles it.
        internal delegate bool Hook(JsonElement e, Type type, out object value);

        internal static bool IsSerialized(FieldInfo f) =>
            !f.IsStatic && !f.IsLiteral && !f.IsInitOnly && !f.IsNotSerialized &&
            (f.IsPublic || f.GetCustomAttribute<SerializeField>() != null || f.GetCustomAttribute<SerializeReference>() != null);

        internal static bool IsSerializableType(Type t, int depth = 0)
        {
            if (t.IsPrimitive || t == typeof(string) || t.IsEnum || t == typeof(decimal)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsPointer || t.IsAbstract || t.IsInterface) return false;
            if (t.IsArray) return t.GetArrayRank() == 1 && depth == 0 && IsSerializableType(t.GetElementType(), 1);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return depth == 0 && IsSerializableType(t.GetGenericArguments()[0], 1);
            if (t.IsGenericTypeDefinition || t.Assembly == typeof(object).Assembly) return false;
            return t.IsSerializable;
        }

        internal static IEnumerable<FieldInfo> Fields(Type t)
        {
            var chain = new List<Type>();
            for (var b = t; b != null && b != typeof(object) && b != typeof(Object) && b != typeof(Component) && b != typeof(Behaviour) && b != typeof(MonoBehaviour) && b != typeof(ScriptableObject); b = b.BaseType)
                chain.Insert(0, b);
            foreach (var b in chain)
                foreach (var f in b.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (IsSerialized(f) && IsSerializableType(f.FieldType)) yield return f;
        }

        // ---- reading ----
        internal static void ReadInto(object target, JsonElement obj, Hook hook)
        {
            var props = new Dictionary<string, JsonElement>();
            foreach (var p in obj.EnumerateObject()) props[p.Name] = p.Value;
            foreach (var f in Fields(target.GetType()))
            {
                if (!props.TryGetValue(f.Name, out var e))
                {
                    var old = f.GetCustomAttributes<Serialization.FormerlySerializedAsAttribute>().FirstOrDefault(a => props.ContainsKey(a.oldName));
                    if (old == null) continue;
                    e = props[old.oldName];
                }
                if (Convert(e, f.FieldType, f.GetValue(target), hook, out var v)) f.SetValue(target, v);
            }
        }

        internal static bool Convert(JsonElement e, Type t, object existing, Hook hook, out object value)
        {
            value = null;
            if (hook != null && hook(e, t, out value)) return true;
            var k = e.ValueKind;
            if (k == JsonValueKind.Null || k == JsonValueKind.Undefined) return false;
            try
            {
                if (t == typeof(string))
                {
                    value = k == JsonValueKind.String ? e.GetString() : e.GetRawText();
                    return true;
                }
                if (t == typeof(bool))
                {
                    if (k == JsonValueKind.True || k == JsonValueKind.False) value = k == JsonValueKind.True;
                    else if (k == JsonValueKind.Number) value = e.GetDouble() != 0;
                    else if (k == JsonValueKind.String) value = e.GetString() == "1" || string.Equals(e.GetString(), "true", StringComparison.OrdinalIgnoreCase);
                    else return false;
                    return true;
                }
                if (t.IsEnum)
                {
                    if (k == JsonValueKind.Number) value = Enum.ToObject(t, e.GetInt64());
                    else if (k == JsonValueKind.String) value = long.TryParse(e.GetString(), out long n) ? Enum.ToObject(t, n) : Enum.Parse(t, e.GetString(), true);
                    else return false;
                    return true;
                }
                if (t.IsPrimitive || t == typeof(decimal))
                {
                    double d;
                    if (k == JsonValueKind.Number) d = e.GetDouble();
                    else if (k == JsonValueKind.String) { if (!double.TryParse(e.GetString(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out d)) return false; }
                    else if (k == JsonValueKind.True || k == JsonValueKind.False) d = k == JsonValueKind.True ? 1 : 0;
                    else return false;
                    if (t == typeof(char)) value = (char)(int)d;
                    else if (t == typeof(float) || t == typeof(double) || t == typeof(decimal)) value = System.Convert.ChangeType(d, t);
                    else if (k == JsonValueKind.Number && e.TryGetInt64(out long l)) value = System.Convert.ChangeType(l, t);
                    else value = System.Convert.ChangeType(Math.Truncate(d), t);
                    return true;
                }
                if (typeof(Object).IsAssignableFrom(t)) return false;
                if (t.IsArray)
                {
                    if (k != JsonValueKind.Array) return false;
                    var et = t.GetElementType();
                    var items = e.EnumerateArray().ToList();
                    var arr = Array.CreateInstance(et, items.Count);
                    for (int i = 0; i < items.Count; i++)
                        if (Convert(items[i], et, Default(et), hook, out var item)) arr.SetValue(item, i);
                    value = arr;
                    return true;
                }
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                {
                    if (k != JsonValueKind.Array) return false;
                    var et = t.GetGenericArguments()[0];
                    var list = (IList)Activator.CreateInstance(t);
                    foreach (var item in e.EnumerateArray())
                        list.Add(Convert(item, et, Default(et), hook, out var v) ? v : Default(et));
                    value = list;
                    return true;
                }
                if (k != JsonValueKind.Object || t.IsAbstract || t.IsInterface) return false;
                object target = existing ?? Activator.CreateInstance(t, true);
                ReadInto(target, e, hook);
                value = target;
                return true;
            }
            catch (Exception ex) when (ex is FormatException || ex is OverflowException || ex is InvalidCastException || ex is ArgumentException || ex is MissingMethodException)
            {
                return false;
            }
        }
        static object Default(Type t) => t.IsValueType ? Activator.CreateInstance(t) : null;

        // ---- writing ----
        internal static void WriteObject(Utf8JsonWriter w, object obj, int depth)
        {
            w.WriteStartObject();
            if (depth < 10)
                foreach (var f in Fields(obj.GetType()))
                {
                    w.WritePropertyName(f.Name);
                    WriteValue(w, f.GetValue(obj), f.FieldType, depth);
                }
            w.WriteEndObject();
        }

        static void WriteValue(Utf8JsonWriter w, object v, Type t, int depth)
        {
            if (t == typeof(string)) { w.WriteStringValue((string)v ?? ""); return; }
            if (t == typeof(bool)) { w.WriteBooleanValue((bool)v); return; }
            if (t.IsEnum) { w.WriteNumberValue(System.Convert.ToInt64(v)); return; }
            if (t == typeof(float)) { float f = (float)v; if (float.IsFinite(f)) w.WriteNumberValue(f); else w.WriteNumberValue(0); return; }
            if (t == typeof(double)) { double d = (double)v; if (double.IsFinite(d)) w.WriteNumberValue(d); else w.WriteNumberValue(0); return; }
            if (t == typeof(char)) { w.WriteNumberValue((int)(char)v); return; }
            if (t == typeof(ulong)) { w.WriteNumberValue((ulong)v); return; }
            if (t.IsPrimitive || t == typeof(decimal)) { w.WriteNumberValue(System.Convert.ToDecimal(v)); return; }
            if (typeof(Object).IsAssignableFrom(t))
            {
                w.WriteStartObject();
                w.WriteNumber("instanceID", v is Object o && o != null ? o.GetInstanceID() : 0);
                w.WriteEndObject();
                return;
            }
            if (t.IsArray || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)))
            {
                var et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                w.WriteStartArray();
                if (v != null) foreach (var item in (IEnumerable)v) WriteValue(w, item, et, depth + 1);
                w.WriteEndArray();
                return;
            }
            if (v == null)
            {
                try { v = Activator.CreateInstance(t, true); } catch (MissingMethodException) { }
                if (v == null) { w.WriteStartObject(); w.WriteEndObject(); return; }
            }
            WriteObject(w, v, depth + 1);
        }
    }
}
