// Unity engine stand-in: blank placeholders for the art that is not written (prefabs, sprites,
// textures, materials, sounds, animations, fonts). Data the code parses (TextAsset, master assets) is no art.
// A placeholder GameObject stands for a prefab with that art present but blank:
//   - a component added to it gets its serialized fields filled before its Awake (Fill): a child object
//     named after the field for a GameObject or Component field (the component being filled, for a
//     field of its own type), a blank asset for a sprite, material..., new [Serializable] objects, ""
//     for strings; arrays and lists empty, but IndexedParts blank ones where the code indexes them
//     without reading their length;
//   - a lookup of what it lacks adds it: GetComponent<T>, GetComponent(Type), GetComponentInChildren
//     and GetComponent(string) of a concrete class that no class derives from (AddsOnLookup),
//     Transform.Find and GetChild of a child, a Renderer's material;
//   - its copies (Instantiate) and the children made for it are placeholders too.
// Values a prefab holds (strings, numbers) are not known: they are blank.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;

namespace UnityEngine
{
    public static class Placeholders
    {
        /// Where each placeholder is named once: by path (Make's origin) or by the class whose fields were filled.
        public static Action<string> Log;

        static readonly HashSet<string> s_Logged = new HashSet<string>();
        static readonly Dictionary<Type, bool> s_AddsOnLookup = new Dictionary<Type, bool>();
        static readonly Dictionary<Type, bool> s_Art = new Dictionary<Type, bool>();
        static Dictionary<string, Type> s_ClassesByName;
        /// The components whose fields are being filled, outermost first: a field of one of their types
        /// refers back to it instead of making another (a part's reference to its owner).
        static readonly List<Component> s_Filling = new List<Component>();

        internal static void ResetState()
        {
            s_Logged.Clear();
            s_Filling.Clear();
        }

        static void Note(string key, string line)
        {
            if (s_Logged.Add(key) && Log != null) Log(line);
        }

        /// True for an art type, which a placeholder may stand for. TextAsset, asset bundles and their
        /// manifest are data; a ScriptableObject is art only when every field it serializes is art
        /// (a sprite set), not when it holds values or rows (master assets).
        public static bool IsArt(Type type)
        {
            if (type == null || !typeof(Object).IsAssignableFrom(type) || type == typeof(Object)) return false;
            if (typeof(TextAsset).IsAssignableFrom(type) || typeof(AssetBundle).IsAssignableFrom(type) || typeof(AssetBundleManifest).IsAssignableFrom(type)) return false;
            if (!typeof(ScriptableObject).IsAssignableFrom(type)) return true;
            bool art;
            if (s_Art.TryGetValue(type, out art)) return art;
            s_Art[type] = false;
            var fields = SerializedFields(type).ToList();
            art = fields.Count > 0 && fields.All(f => IsArt(ElementType(f.FieldType) ?? f.FieldType));
            s_Art[type] = art;
            return art;
        }

        /// A blank placeholder of the asked type, named name; origin says where it was asked for (for the log).
        /// A GameObject or a component is a placeholder prefab (an asset, outside the scene) holding it.
        public static Object Make(Type type, string name, string origin)
        {
            Object o = Blank(type, name);
            if (o != null) Note(origin + "|" + type.FullName + "|" + name, origin + ": blank " + type.Name + " '" + name + "'");
            return o;
        }

        static Object Blank(Type type, string name)
        {
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                var go = new GameObject(name, true, true) { m_Placeholder = true };
                if (type == typeof(GameObject)) return go;
                if (typeof(Transform).IsAssignableFrom(type)) return go.transform;
                if (type.IsAbstract) return null;
                return go.FindComponent(type) ?? go.AddComponent(type);
            }
            Object o;
            if (type == typeof(Sprite))
                o = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f));
            else if (type == typeof(Texture) || type == typeof(Texture2D))
                o = new Texture2D(1, 1);
            else if (type == typeof(RenderTexture))
                o = new RenderTexture(1, 1, 0);
            else if (type == typeof(Material))
                o = new Material(Shader.Find(name));
            else if (type == typeof(Shader))
                o = Shader.Find(name);
            else if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                if (type.IsAbstract) return null;
                o = ScriptableObject.CreateInstance(type);
                FillObject(o, null, null, type.Name);
            }
            else if (!type.IsAbstract && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                o = (Object)Activator.CreateInstance(type, true);
            else
                return null;
            o.name = name;
            return o;
        }

        // ---- lookups ----

        /// True when a lookup of this class on a placeholder adds it: a concrete component class (not a
        /// transform) that no class of the engine or of its own assembly derives from. A base class
        /// (ModuleBase, PackageBase, Graphic, MonoBehaviour) or an interface adds nothing: the prefab's
        /// own class is not known from it.
        internal static bool AddsOnLookup(Type type)
        {
            bool adds;
            if (s_AddsOnLookup.TryGetValue(type, out adds)) return adds;
            adds = type.IsClass && !type.IsAbstract && !type.ContainsGenericParameters && typeof(Component).IsAssignableFrom(type)
                && !typeof(Transform).IsAssignableFrom(type)
                && !LoadableTypes(type.Assembly).Concat(LoadableTypes(typeof(Object).Assembly)).Any(t => t != type && t.BaseType == type);
            s_AddsOnLookup[type] = adds;
            return adds;
        }

        /// The project's component class of that (short) name, for GetComponent(string); null when there
        /// is none or more than one.
        internal static Type ClassNamed(string name)
        {
            if (s_ClassesByName == null)
            {
                var found = new Dictionary<string, Type>();
                var twice = new HashSet<string>();
                foreach (var asm in ProjectAssemblies())
                    foreach (var t in LoadableTypes(asm))
                        if (typeof(Component).IsAssignableFrom(t) && !t.IsAbstract && !t.ContainsGenericParameters)
                        {
                            if (found.ContainsKey(t.Name)) twice.Add(t.Name);
                            found[t.Name] = t;
                        }
                foreach (var n in twice) found.Remove(n);
                s_ClassesByName = found;
            }
            Type type;
            return name != null && s_ClassesByName.TryGetValue(name, out type) && AddsOnLookup(type) ? type : null;
        }

        /// The loaded assemblies built on the engine (the project's, with its plug-ins).
        static IEnumerable<Assembly> ProjectAssemblies()
        {
            var engine = typeof(Object).Assembly;
            return AppDomain.CurrentDomain.GetAssemblies().Where(asm => asm != engine && !asm.IsDynamic
                && asm.GetReferencedAssemblies().Any(r => r.Name == engine.GetName().Name));
        }

        static readonly Dictionary<Assembly, Type[]> s_Types = new Dictionary<Assembly, Type[]>();

        static Type[] LoadableTypes(Assembly asm)
        {
            Type[] types;
            if (s_Types.TryGetValue(asm, out types)) return types;
            try { types = asm.GetTypes(); }
            catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
            s_Types[asm] = types;
            return types;
        }

        /// A blank child of that name, for a lookup (Transform.Find) of a part the placeholder lacks.
        internal static Transform NamedChild(Transform parent, string name)
        {
            var go = new GameObject(name, true, true) { m_Placeholder = true };
            go.transform.m_Parent = parent;
            parent.m_Children.Add(go.transform);
            if (!parent.gameObject.m_IsAsset)
            {
                EngineLoop.MarkLive(go);
                EngineLoop.RefreshActive(go);
            }
            Note("child " + parent.name + "/" + name, "child '" + name + "' of '" + parent.name + "' (Transform.Find)");
            return go.transform;
        }

        // ---- arrays and lists the code indexes without a check ----

        /// Parts in an array or list of art that the code indexes without reading its length first: the
        /// prefab holds that many, blank.
        const int IndexedParts = 10;

        static HashSet<FieldInfo> s_IndexedUnchecked;
        static readonly Dictionary<short, OpCode> s_OpCodes = typeof(OpCodes).GetFields(BindingFlags.Public | BindingFlags.Static)
            .Select(f => (OpCode)f.GetValue(null)).ToDictionary(op => op.Value);

        /// True when some method of the project indexes this field (list[i], array[i]) and never reads its
        /// Count or Length (or enumerates it) right after loading it. Found from the methods' IL.
        static bool IndexedWithoutCheck(FieldInfo field)
        {
            if (s_IndexedUnchecked == null)
            {
                s_IndexedUnchecked = new HashSet<FieldInfo>();
                foreach (var asm in ProjectAssemblies())
                    foreach (var t in LoadableTypes(asm))
                        foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                                 .Cast<MethodBase>().Concat(t.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)))
                            ScanIndexing(m, s_IndexedUnchecked);
            }
            return s_IndexedUnchecked.Contains(field);
        }

        static void ScanIndexing(MethodBase method, HashSet<FieldInfo> uncheckedFields)
        {
            byte[] il;
            try { var body = method.GetMethodBody(); il = body == null ? null : body.GetILAsByteArray(); }
            catch (Exception) { return; }
            if (il == null) return;
            var ops = new List<KeyValuePair<OpCode, int>>();
            for (int pos = 0; pos < il.Length;)
            {
                short value = il[pos] == 0xFE && pos + 1 < il.Length ? (short)(0xFE00 | il[pos + 1]) : il[pos];
                OpCode op;
                if (!s_OpCodes.TryGetValue(value, out op)) return;
                pos += op.Size;
                int operand = 0;
                switch (op.OperandType)
                {
                    case OperandType.InlineNone: break;
                    case OperandType.ShortInlineBrTarget: case OperandType.ShortInlineI: case OperandType.ShortInlineVar: pos += 1; break;
                    case OperandType.InlineVar: pos += 2; break;
                    case OperandType.InlineI8: case OperandType.InlineR: pos += 8; break;
                    case OperandType.InlineSwitch: pos += 4 + 4 * BitConverter.ToInt32(il, pos); break;
                    default: operand = BitConverter.ToInt32(il, pos); pos += 4; break;
                }
                ops.Add(new KeyValuePair<OpCode, int>(op, operand));
            }
            var typeArgs = method.DeclaringType != null && method.DeclaringType.IsGenericType ? method.DeclaringType.GetGenericArguments() : null;
            var methodArgs = method.IsGenericMethod ? method.GetGenericArguments() : null;
            var indexed = new HashSet<FieldInfo>();
            var checkedFields = new HashSet<FieldInfo>();
            for (int i = 0; i < ops.Count; i++)
            {
                if (ops[i].Key != OpCodes.Ldfld && ops[i].Key != OpCodes.Ldsfld) continue;
                FieldInfo f;
                Type element;
                try { f = method.Module.ResolveField(ops[i].Value, typeArgs, methodArgs); element = ElementType(f.FieldType); }
                catch (Exception) { continue; }
                if (element == null || !typeof(Object).IsAssignableFrom(element)) continue;
                // The first use of the loaded collection, past the instructions that push an index.
                for (int j = i + 1; j < ops.Count && j <= i + 8; j++)
                {
                    var op = ops[j].Key;
                    string name = op.Name;
                    if (name.StartsWith("ldelem") || name.StartsWith("stelem")) { indexed.Add(f); break; }
                    if (op == OpCodes.Ldlen) { checkedFields.Add(f); break; }
                    if (op == OpCodes.Call || op == OpCodes.Callvirt)
                    {
                        MethodBase called;
                        try { called = method.Module.ResolveMethod(ops[j].Value, typeArgs, methodArgs); }
                        catch (Exception) { break; }
                        if (called.DeclaringType == null || !(called.DeclaringType.IsGenericType && called.DeclaringType.GetGenericTypeDefinition() == typeof(List<>))) continue;
                        if (called.Name == "get_Item" || called.Name == "set_Item") indexed.Add(f); else checkedFields.Add(f);
                        break;
                    }
                    if (op.FlowControl == FlowControl.Branch || op.FlowControl == FlowControl.Cond_Branch || op.FlowControl == FlowControl.Return
                        || op.FlowControl == FlowControl.Throw || name.StartsWith("st") || op == OpCodes.Pop || op == OpCodes.Newobj) break;
                }
            }
            foreach (var f in indexed)
                if (!checkedFields.Contains(f)) uncheckedFields.Add(f);
        }

        // ---- filling a placeholder's fields ----

        /// The fields Unity serializes, declared by the project's classes from type up (the engine's own
        /// classes keep their state in properties): public or [SerializeField], not static, readonly or
        /// [NonSerialized].
        static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            var engine = typeof(Object).Assembly;
            for (var t = type; t != null && t != typeof(object) && t.Assembly != engine; t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)))
                        yield return f;
        }

        static Type ElementType(Type type)
        {
            if (type.IsArray) return type.GetElementType();
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return type.GetGenericArguments()[0];
            return null;
        }

        /// Fills the null serialized fields of a component just added to a placeholder object, before its
        /// Awake. The parts made for it are children of its object, made outside the scene and brought
        /// into it (not yet awake) when the object is in the scene; they are returned for the caller to
        /// wake after the component.
        internal static List<GameObject> Fill(Component c)
        {
            var parts = new List<GameObject>();
            s_Filling.Add(c);
            try { FillObject(c, c, parts, c.GetType().Name); }
            finally { s_Filling.RemoveAt(s_Filling.Count - 1); }
            if (!c.gameObject.m_IsAsset)
                foreach (var part in parts) EngineLoop.MarkLive(part);
            return parts;
        }

        /// Fills target's null serialized fields; owner is the component they belong to (null for an asset).
        static void FillObject(object target, Component owner, List<GameObject> parts, string origin)
        {
            var filled = new List<string>();
            foreach (var f in SerializedFields(target.GetType()))
            {
                var value = f.GetValue(target);
                if (value != null && !(value is Object && (Object)value == null)) continue;
                string made;
                var v = Value(f.FieldType, f.Name, f, owner, parts, origin + "." + f.Name, out made);
                if (v == null) continue;
                f.SetValue(target, v);
                if (made != null) filled.Add(f.Name + " (" + made + ")");
            }
            if (filled.Count > 0)
                Note("fields of " + origin, "fields of " + origin + ": " + string.Join(", ", filled));
        }

        static readonly List<Type> s_Serializing = new List<Type>();

        /// The blank value of a serialized field of this type, or null to leave it; made says what it is
        /// when it stands for art.
        static object Value(Type type, string name, FieldInfo field, Component owner, List<GameObject> parts, string origin, out string made)
        {
            made = null;
            if (type == typeof(string)) return "";
            var element = ElementType(type);
            if (element != null)
            {
                int count = field != null && typeof(Object).IsAssignableFrom(element) && IndexedWithoutCheck(field) ? IndexedParts : 0;
                var items = new List<object>();
                for (int i = 0; i < count; i++)
                {
                    string part;
                    var item = Value(element, name + i, null, owner, parts, origin + "[" + i + "]", out part);
                    if (item == null) break;
                    items.Add(item);
                }
                if (items.Count > 0) made = items.Count + " x " + element.Name;
                if (type.IsArray)
                {
                    var array = Array.CreateInstance(element, items.Count);
                    for (int i = 0; i < items.Count; i++) array.SetValue(items[i], i);
                    return array;
                }
                var list = (IList)Activator.CreateInstance(type);
                foreach (var item in items) list.Add(item);
                return list;
            }
            if (typeof(Object).IsAssignableFrom(type))
            {
                if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
                    return owner == null ? null : Part(type, name, owner, parts, out made);
                if (!IsArt(type)) return null;
                var asset = Blank(type, name);
                if (asset != null) made = "blank " + asset.GetType().Name;
                return asset;
            }
            // A [Serializable] class of the project or the engine (UnityEvent...), as Unity makes it. The
            // parts its fields name stand under a child named after the field that holds it, as a
            // prefab groups them, so that two holders' parts of one name are told apart by path.
            if (type.IsClass && !type.IsAbstract && type.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(type)
                && type.Assembly != typeof(object).Assembly && !s_Serializing.Contains(type)
                && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                var o = Activator.CreateInstance(type, true);
                var holder = owner != null && SerializedFields(type).Any(f => f.FieldType == typeof(GameObject) || typeof(Component).IsAssignableFrom(f.FieldType))
                    ? (Component)Part(typeof(Transform), name, owner, parts, out made) : owner;
                made = null;
                s_Serializing.Add(type);
                try { FillObject(o, holder, parts, origin); }
                finally { s_Serializing.Remove(type); }
                return o;
            }
            return null;
        }

        /// A GameObject or component field: the component being filled of that type when there is one
        /// (a part's reference to its owner), else a child object named after the field, holding the
        /// field's class when it is a concrete component.
        static Object Part(Type type, string name, Component owner, List<GameObject> parts, out string made)
        {
            made = null;
            if (typeof(Component).IsAssignableFrom(type) && !typeof(Transform).IsAssignableFrom(type))
            {
                for (int i = s_Filling.Count - 1; i >= 0; i--)
                    if (type.IsInstanceOfType(s_Filling[i]))
                    {
                        made = "its owner " + s_Filling[i].GetType().Name;
                        return s_Filling[i];
                    }
                if (type.IsAbstract) return null;
            }
            var go = new GameObject(name, true, true) { m_Placeholder = true };
            go.transform.m_Parent = owner.transform;
            owner.transform.m_Children.Add(go.transform);
            parts.Add(go);
            if (type == typeof(GameObject)) { made = "child"; return go; }
            made = "child with " + type.Name;
            if (typeof(Transform).IsAssignableFrom(type)) return go.transform;
            return go.AddComponent(type);
        }
    }
}
