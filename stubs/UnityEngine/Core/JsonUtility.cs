// Unity engine stand-in: JsonUtility. Writes and reads the fields Unity serializes (public or
// [SerializeField], not [NonSerialized]) of plain [Serializable] classes and structs, arrays and List<T>.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace UnityEngine
{
    public static class JsonUtility
    {
        static readonly JsonSerializerOptions s_Text = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        static IEnumerable<FieldInfo> Fields(Type t)
        {
            var chain = new List<Type>();
            for (var x = t; x != null && x != typeof(object) && x != typeof(ValueType); x = x.BaseType) chain.Insert(0, x);
            foreach (var x in chain)
                foreach (var f in x.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && Serializable(f.FieldType))
                        yield return f;
        }

        static bool IsList(Type t) { return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>); }
        static Type ElementOf(Type t) { return t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0]; }

        static bool Serializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && !ElementOf(t).IsArray && !IsList(ElementOf(t)) && Serializable(ElementOf(t));
            if (IsList(t)) return !ElementOf(t).IsArray && !IsList(ElementOf(t)) && Serializable(ElementOf(t));
            if (typeof(Object).IsAssignableFrom(t) || typeof(Delegate).IsAssignableFrom(t) || t.IsAbstract || t.IsInterface) return false;
            if (t.IsGenericType) return false;
            return t.Assembly == typeof(JsonUtility).Assembly && t.IsValueType || t.IsDefined(typeof(SerializableAttribute), false) && t.Assembly != typeof(object).Assembly;
        }

        public static string ToJson(object obj) { return ToJson(obj, false); }
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            var t = obj.GetType();
            if (t.IsPrimitive || t == typeof(string) || t.IsArray || IsList(t)) throw new ArgumentException("JSON must represent an object type.");
            var sb = new StringBuilder();
            WriteObject(sb, obj, prettyPrint, 0);
            return sb.ToString();
        }

        static void Indent(StringBuilder sb, bool pretty, int level)
        {
            if (pretty) sb.Append('\n').Append(' ', level * 4);
        }

        static void WriteObject(StringBuilder sb, object obj, bool pretty, int level)
        {
            sb.Append('{');
            bool first = true;
            foreach (var f in Fields(obj.GetType()))
            {
                if (!first) sb.Append(',');
                first = false;
                Indent(sb, pretty, level + 1);
                sb.Append(JsonSerializer.Serialize(f.Name, s_Text)).Append(pretty ? ": " : ":");
                WriteValue(sb, f.GetValue(obj), f.FieldType, pretty, level + 1);
            }
            if (!first) Indent(sb, pretty, level);
            sb.Append('}');
        }

        static void WriteValue(StringBuilder sb, object v, Type t, bool pretty, int level)
        {
            if (t == typeof(string)) { sb.Append(JsonSerializer.Serialize((string)v ?? "", s_Text)); return; }
            if (t == typeof(bool)) { sb.Append((bool)v ? "true" : "false"); return; }
            if (t.IsEnum) { sb.Append(Convert.ToInt64(v).ToString(CultureInfo.InvariantCulture)); return; }
            if (t == typeof(float)) { sb.Append(((float)v).ToString("R", CultureInfo.InvariantCulture)); return; }
            if (t == typeof(double)) { sb.Append(((double)v).ToString("R", CultureInfo.InvariantCulture)); return; }
            if (t == typeof(char)) { sb.Append((int)(char)v); return; }
            if (t.IsPrimitive) { sb.Append(Convert.ToString(v, CultureInfo.InvariantCulture)); return; }
            if (t.IsArray || IsList(t))
            {
                var et = ElementOf(t);
                sb.Append('[');
                int n = 0;
                if (v != null)
                    foreach (var item in (IEnumerable)v)
                    {
                        if (n++ > 0) sb.Append(',');
                        Indent(sb, pretty, level + 1);
                        WriteValue(sb, item, et, pretty, level + 1);
                    }
                if (n > 0) Indent(sb, pretty, level);
                sb.Append(']');
                return;
            }
            // A null field is written as a fresh default object, as Unity does, but without
            // Unity's nesting depth limit of 10, so a class holding a field of its own type
            // recurses without end here.
            WriteObject(sb, v ?? Create(t), pretty, level);
        }

        static object Create(Type t)
        {
            try { return Activator.CreateInstance(t, true); }
            catch (MissingMethodException) { return System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t); }
        }

        public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            if (type.IsPrimitive || type == typeof(string) || type.IsArray || IsList(type) || typeof(Object).IsAssignableFrom(type))
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            var obj = Create(type);
            FromJsonOverwrite(json, obj);
            return obj;
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrEmpty(json)) return;
            JsonDocument doc;
            try { doc = JsonDocument.Parse(json); }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message); }
            using (doc)
            {
                if (doc.RootElement.ValueKind != JsonValueKind.Object) throw new ArgumentException("JSON must represent an object type.");
                ReadObject(doc.RootElement, objectToOverwrite);
            }
        }

        static void ReadObject(JsonElement e, object target)
        {
            foreach (var f in Fields(target.GetType()))
            {
                JsonElement v;
                if (!e.TryGetProperty(f.Name, out v)) continue;
                object value;
                if (TryRead(v, f.FieldType, f.GetValue(target), out value)) f.SetValue(target, value);
            }
        }

        static bool TryRead(JsonElement v, Type t, object current, out object value)
        {
            value = null;
            try
            {
                if (t == typeof(string)) { if (v.ValueKind != JsonValueKind.String) return false; value = v.GetString(); return true; }
                if (t == typeof(bool)) { if (v.ValueKind != JsonValueKind.True && v.ValueKind != JsonValueKind.False) return false; value = v.GetBoolean(); return true; }
                if (t.IsEnum) { value = Enum.ToObject(t, v.GetInt64()); return true; }
                if (t == typeof(char)) { value = (char)v.GetInt32(); return true; }
                if (t.IsPrimitive)
                {
                    if (v.ValueKind != JsonValueKind.Number) return false;
                    value = Convert.ChangeType(t == typeof(float) || t == typeof(double) ? (object)v.GetDouble() : v.GetRawText().Contains('.') || v.GetRawText().Contains('e') ? (object)v.GetDouble() : v.GetInt64(), t, CultureInfo.InvariantCulture);
                    return true;
                }
                if (t.IsArray || IsList(t))
                {
                    if (v.ValueKind != JsonValueKind.Array) return false;
                    var et = ElementOf(t);
                    var items = new List<object>();
                    foreach (var item in v.EnumerateArray())
                    {
                        object x;
                        items.Add(TryRead(item, et, null, out x) ? x : (et.IsValueType ? Activator.CreateInstance(et) : null));
                    }
                    if (t.IsArray)
                    {
                        var a = Array.CreateInstance(et, items.Count);
                        for (int i = 0; i < items.Count; i++) a.SetValue(items[i], i);
                        value = a;
                    }
                    else
                    {
                        var l = (IList)Activator.CreateInstance(t);
                        foreach (var i in items) l.Add(i);
                        value = l;
                    }
                    return true;
                }
                if (v.ValueKind != JsonValueKind.Object) return false;
                var obj = current ?? Create(t);
                ReadObject(v, obj);
                value = obj;
                return true;
            }
            catch (FormatException) { return false; }
            catch (InvalidOperationException) { return false; }
            catch (OverflowException) { return false; }
        }
    }
}
