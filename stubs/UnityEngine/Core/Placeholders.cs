// Unity engine stand-in: blank placeholders for the art that is not written (prefabs, scenes, sprites,
// textures, materials, sounds, animations, fonts). Data the code parses (TextAsset, master assets) is no art.
// A placeholder GameObject stands for a prefab with that art present but blank:
//   - a component added to it gets its serialized fields filled before its Awake (Fill): a child object
//     named after the field for a GameObject or Component field (the component being filled, for a
//     field of its own type; an Image for a graphic of open kind; a blank prefab outside the scene for
//     a field the code instantiates, itself or through a method of its own it hands the field to, holding
//     the class the code looks up on its copies; none for a field its class fills itself when unset), a blank asset
//     for a sprite, material..., new [Serializable] objects, "" for strings; arrays and lists empty, but
//     IndexedParts blank ones where the code addresses them by an index of its own or gives each a handler
//     in a loop (Wired: buttons a user touches, as a tab bar's), one where it takes an
//     element through a query that throws on none (Max, First...: Queried), one for each value but None of
//     the enum keying its items where they are choices keyed by an enum not their own (KeyField: a popup's
//     growth tree choices; where the choice's part is of an abstract class, one for each value a class below
//     it is named for, holding that class: FeatureGvgInfoPlate for Gvg), as many as a list of fixed size where the code requires its parts to match it
//     (MatchedCount: EmblemIcons' four slot icons), and an array the class's initializer sized full (one
//     it made empty is blank); a list of values (colours, numbers) whose items the code takes by index,
//     itself or through a copy it hands to a method that does, holds one blank value, a colour white, a
//     tint that leaves the art as it is (IndexedValues: RiderEvolutionPlayPackage's itemColors);
//     of the engine's own components, a ScrollRect's content; a Text the code reads and never sets is the
//     text component of an input field (ShowsTyped: a user types what it shows);
//     a component field's part is of the class below the declared one that the code shows (HeldClass): the
//     one the owner's code casts it to, else the one whose name shares the owner's own words
//     (EvolveUnitSelectModule's list is a UnitEvolveSelectListController);
//     a field hidden from the inspector ([HideInInspector]) holds no part: a reference stays unset, a list empty;
//     nor does a field of a class of the project that no code reads or sets (Used: one made would run as
//     a copy of its own, as a popup's battlePackage a second battle's header);
//     a part's field that its code shows after hiding the part itself is its owner's field of that name
//     (SharedPart: a scout module hands over to FriendPopup's guildInformationMenu, a sibling); a part's
//     field whose calls read what only another method of its class sets, one the part never calls but an
//     owner calls on its own field of that class, is that owner's (OwnersShownPart: FeatureGcInfoPlate's
//     infoPlate is StageSelectFeatureModule's commonPlate, which the module shows); a part made so for the
//     owner is one of the owner's parts, and comes alive in the scene as the owner's do (OwnersPart);
//   - the values the code's own use fixes: an int bounding a pool of copies of its prefab holds
//     PooledCopies; a class whose own code enables it starts disabled; a part's bool named for taking
//     touches (isSelectable) is true where its owner's code hands it a touch handler (TouchedPart); a part
//     made for a list holds its place in its int named index that no code sets (Place); a list whose own
//     code asks whether its selections are full keeps several: its bool named multi is true (MultiSelect);
//   - a lookup of what it lacks adds it: GetComponent<T>, GetComponent(Type), GetComponentInChildren
//     and GetComponent(string) of a concrete class that no class derives from (AddsOnLookup), or for a
//     node base class or interface on a list's row, the node class that takes that row (RowClass; before
//     the list has rows, the row class its controller's own code names: GetList<Bgm>, or its owner's code
//     on the field holding it: FeatureGcInfoPlate's listSupply.GetList<GcSupplyItem>);
//     Transform.Find and GetChild of a child, a Renderer's material;
//   - its copies (Instantiate) and the children made for it are placeholders too; an original it looked
//     up by a name it holds blank is a blank prefab (MissingOriginal).
// A copy of a blank prefab showing UI that the code leaves at the scene's root is a canvas of its own
// (RootCanvases: Unity draws UI only under a canvas).
// A scene that is not written loads as Unity makes a new scene: a main camera, holding the project's
// camera rig (BlankScene). Other values a prefab holds (strings, numbers) are not known: they are blank.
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
        /// The parts made for each of them (s_Filling's order): a part made for an owner joins the owner's.
        static readonly List<List<GameObject>> s_FillingParts = new List<List<GameObject>>();

        internal static void ResetState()
        {
            s_Logged.Clear();
            s_Filling.Clear();
            s_FillingParts.Clear();
            s_CopiedAtRoot.Clear();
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

        // ---- scenes ----

        /// The objects of a scene whose content is not written (a scene is art), made as Unity makes a new
        /// scene: a "Main Camera" tagged MainCamera (a placeholder: lookups on it add what they ask). It holds
        /// the project's camera rig classes, those whose Awake takes Camera.main as their camera (stores it in
        /// a field of theirs): no code makes them, the scene they work in holds them on its main camera.
        internal static void BlankScene(string name)
        {
            var camera = new GameObject("Main Camera", false, false) { m_Placeholder = true, tag = "MainCamera" };
            camera.AddComponent(typeof(Camera));
            var rigs = CameraRigs();
            foreach (var rig in rigs) camera.AddComponent(rig);
            Note("scene " + name, "scene '" + name + "' (not written): blank, as Unity makes a new scene: 'Main Camera' (tagged MainCamera) with Camera"
                + string.Concat(rigs.Select(t => ", " + t.Name)));
        }

        static List<Type> s_CameraRigs;

        static List<Type> CameraRigs()
        {
            if (s_CameraRigs != null) return s_CameraRigs;
            var getMain = typeof(Camera).GetProperty("main").GetGetMethod();
            s_CameraRigs = new List<Type>();
            foreach (var asm in ProjectAssemblies())
                foreach (var t in LoadableTypes(asm))
                {
                    if (t.IsAbstract || t.ContainsGenericParameters || !typeof(MonoBehaviour).IsAssignableFrom(t)) continue;
                    var awake = t.GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                    if (awake == null) continue;
                    var ops = Instructions(awake);
                    for (int i = 0; i + 1 < ops.Count; i++)
                        if (ops[i].Op == OpCodes.Call && ResolveMethod(awake, ops[i].Operand) == getMain
                            && (ops[i + 1].Op == OpCodes.Stsfld || ops[i + 1].Op == OpCodes.Stfld))
                        {
                            var f = ResolveField(awake, ops[i + 1].Operand);
                            if (f != null && f.DeclaringType == t) { s_CameraRigs.Add(t); break; }
                        }
                }
            return s_CameraRigs;
        }

        // ---- UI the code shows at the scene's root ----

        static readonly List<GameObject> s_CopiedAtRoot = new List<GameObject>();

        /// A copy of a placeholder made at the scene's root (Instantiate with no parent), for RootCanvases.
        internal static void CopiedAtRoot(GameObject go)
        {
            if (go.m_Placeholder) s_CopiedAtRoot.Add(go);
        }

        /// At the end of a frame: each copy of a blank prefab made at the scene's root that the code has left
        /// there, in the scene (not kept across scenes as the managers are), showing UI (a Graphic or a
        /// Selectable in it) under no canvas, gets a Canvas as Unity adds one (screen space overlay, drawn
        /// and touched over the camera's canvases). Unity draws UI only under a canvas: the prefab of UI that
        /// the code shows where it made it, at the root, is a canvas itself.
        internal static void RootCanvases()
        {
            if (s_CopiedAtRoot.Count == 0) return;
            var copies = s_CopiedAtRoot.ToArray();
            s_CopiedAtRoot.Clear();
            foreach (var go in copies)
            {
                if (go.m_Destroyed || go.m_IsAsset || go.m_DontDestroyOnLoad || go.transform.parent != null) continue;
                if (go.GetComponentsInChildren<Canvas>(true).Length > 0) continue;
                if (go.GetComponentsInChildren<UI.Graphic>(true).Length == 0 && go.GetComponentsInChildren<UI.Selectable>(true).Length == 0) continue;
                go.AddComponent<Canvas>();
                Note("root canvas " + go.name, "'" + go.name + "': left at the scene's root showing UI, so its prefab is a canvas: Canvas (screen space overlay)");
            }
        }

        // ---- an original the placeholder looked up by a blank name ----

        /// A blank prefab for an Instantiate whose original is missing (null) because a placeholder's
        /// component looked it up by a name the prefab holds and the placeholder holds blank: the code is
        /// a message (Awake, Start...) of a component on a placeholder that has a serialized string filled
        /// blank. Null otherwise (Unity's error stands).
        internal static Object MissingOriginal(Type type, object running)
        {
            var c = running as Component;
            if (c == null || c.gameObject == null || !c.gameObject.m_Placeholder || !(type == typeof(Object) || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))) return null;
            var blank = SerializedFields(c.GetType()).FirstOrDefault(f => f.FieldType == typeof(string) && (string)f.GetValue(c) == "");
            if (blank == null) return null;
            if (type == typeof(Object)) type = typeof(GameObject);
            return Make(type, c.GetType().Name + "." + blank.Name, c.GetType().Name + " (its " + blank.Name + " is blank: the " + type.Name + " it names)");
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

        /// The node class a lookup of a base class or interface adds to a placeholder row of a list, or
        /// null: the prefab's own class is not named by the lookup, but the rows it shows are known. The list
        /// is the nearest one held up the object's parents (a field holding an IList of rows that are no
        /// engine objects: ScrollListController's list, ListController's datas); the asked type is a node
        /// type (it has a method its classes override that takes such a row); the class is the concrete one
        /// of the asked type whose code takes the row: it casts its data to the row's class (or an interface
        /// of it), or its override takes that type. The closest cast wins; between equals, the class of the
        /// namespace of the nearest component up the parents, else the base of the others.
        internal static Type RowClass(GameObject go, Type asked)
        {
            if (asked == null || asked.Assembly == typeof(Object).Assembly || !(asked.IsInterface || typeof(Component).IsAssignableFrom(asked))
                || asked.ContainsGenericParameters) return null;
            Component holder;
            var row = RowType(go, out holder);
            if (row == null || !TakesRows(asked, row)) return null;
            var scored = new List<KeyValuePair<Type, int>>();
            foreach (var asm in ProjectAssemblies())
                foreach (var t in LoadableTypes(asm))
                {
                    if (!t.IsClass || t.IsAbstract || t.ContainsGenericParameters || !typeof(Component).IsAssignableFrom(t) || !asked.IsAssignableFrom(t) || t == asked) continue;
                    int score = Taken(t, asked).Select(taken => Distance(row, taken)).DefaultIfEmpty(int.MaxValue).Min();
                    if (score != int.MaxValue) scored.Add(new KeyValuePair<Type, int>(t, score));
                }
            if (scored.Count == 0) return null;
            int best = scored.Min(kv => kv.Value);
            var tied = scored.Where(kv => kv.Value == best).Select(kv => kv.Key).OrderBy(t => t.FullName, StringComparer.Ordinal).ToList();
            Type chosen = null;
            for (var t = go.transform.parent; t != null && chosen == null && tied.Count > 1; t = t.parent)
                foreach (var c in t.gameObject.m_Components)
                {
                    if (c == null || c.GetType().Assembly == typeof(Object).Assembly || string.IsNullOrEmpty(c.GetType().Namespace)) continue;
                    chosen = tied.FirstOrDefault(x => x.Namespace == c.GetType().Namespace);
                    if (chosen != null) break;
                }
            if (chosen == null) chosen = tied.FirstOrDefault(x => tied.All(y => y == x || y.IsSubclassOf(x))) ?? tied[0];
            Note("row class " + asked.FullName + "|" + row.FullName + "|" + holder.GetType().FullName, "row node: a " + asked.Name + " lookup on a row of "
                + holder.GetType().Name + "'s list of " + row.Name + " adds " + chosen.Name + (tied.Count > 1 ? " (of " + string.Join(", ", tied.Select(x => x.Name)) + ")" : ""));
            return chosen;
        }

        /// The class of the rows of the nearest list up go's parents (its first row's, or the list's element
        /// type when it is empty, or for an untyped list not yet set the class its holder's code takes its
        /// rows as: CodedRowType), or null.
        static Type RowType(GameObject go, out Component holder)
        {
            holder = null;
            for (var t = go.transform.parent; t != null; t = t.parent)
                foreach (var c in t.gameObject.m_Components)
                {
                    if (c == null || c.GetType().Assembly == typeof(Object).Assembly) continue;
                    for (var type = c.GetType(); type != null && type.Assembly != typeof(Object).Assembly; type = type.BaseType)
                        foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        {
                            var list = f.GetValue(c) as IList;
                            if (list == null && (f.FieldType == typeof(IList) || f.FieldType == typeof(List<object>)))
                            {
                                // No rows yet: the class its own code takes them as.
                                var coded = CodedRowType(c.GetType(), type) ?? OwnerCodedRowType(c, type);
                                if (coded == null) continue;
                                holder = c;
                                return coded;
                            }
                            if (list == null || list is Array) continue;
                            var element = list.GetType().IsGenericType ? list.GetType().GetGenericArguments()[0] : typeof(object);
                            if (typeof(Object).IsAssignableFrom(element)) continue;
                            var first = list.Cast<object>().FirstOrDefault(x => x != null);
                            if (first is Object) continue;
                            var row = first != null ? first.GetType() : element != typeof(object) ? element : null;
                            if (row == null) continue;
                            holder = c;
                            return row;
                        }
                }
            return null;
        }

        /// The class of the rows a list holder's own code takes from its untyped list, before it holds any: the
        /// row class a call of its names (CodedRow: BgmListController's GetList<Bgm>); else null.
        static Type CodedRowType(Type holder, Type listClass)
        {
            for (var t = holder; t != null && t != listClass && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
                foreach (var m in DeclaredMethods(t))
                    foreach (var op in Instructions(m))
                    {
                        if (op.Op != OpCodes.Call && op.Op != OpCodes.Callvirt) continue;
                        var row = CodedRow(m, op.Operand, listClass);
                        if (row != null) return row;
                    }
            return null;
        }

        /// The row class a call names: the type argument of a generic method of the list's class, when it is
        /// a project class and no engine object (not GetNodeList<ScrollSelectListNode>); else null.
        static Type CodedRow(MethodBase m, int operand, Type listClass)
        {
            var g = ResolveMethod(m, operand) as MethodInfo;
            if (g == null || !g.IsGenericMethod || g.GetGenericArguments().Length != 1 || !(g.DeclaringType == listClass || listClass.IsSubclassOf(g.DeclaringType))) return null;
            var row = g.GetGenericArguments()[0];
            return row.IsClass && !row.ContainsGenericParameters && !typeof(Object).IsAssignableFrom(row) && ProjectAssemblies().Contains(row.Assembly) ? row : null;
        }

        /// The same, named by the code of an owner up the holder's parents, on the field holding the holder
        /// (FeatureGcInfoPlate's listSupply.GetList<GcSupplyItem>, a plain ScrollSelectListController's rows).
        static Type OwnerCodedRowType(Component holder, Type listClass)
        {
            for (var t = holder.transform.parent; t != null; t = t.parent)
                foreach (var owner in t.gameObject.m_Components)
                {
                    if (owner == null || owner.GetType().Assembly == typeof(Object).Assembly) continue;
                    for (var type = owner.GetType(); type != null && type.Assembly != typeof(Object).Assembly; type = type.BaseType)
                    {
                        var fields = type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                            .Where(f => ReferenceEquals(f.GetValue(owner), holder)).Select(Key).ToList();
                        if (fields.Count == 0) continue;
                        foreach (var m in DeclaredMethods(type))
                        {
                            FieldInfo loaded = null;
                            foreach (var op in Instructions(m))
                            {
                                if (op.Op == OpCodes.Ldfld) loaded = ResolveField(m, op.Operand);
                                if ((op.Op != OpCodes.Call && op.Op != OpCodes.Callvirt) || loaded == null || !fields.Contains(Key(loaded))) continue;
                                var row = CodedRow(m, op.Operand, listClass);
                                if (row != null) return row;
                            }
                        }
                    }
                }
            return null;
        }

        /// True when the asked type has a method its classes override that takes a row: an abstract or
        /// virtual method (or an interface's) with one parameter the row class fits.
        static bool TakesRows(Type asked, Type row)
        {
            var methods = asked.IsInterface ? asked.GetMethods()
                : asked.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Where(m => (m.IsAbstract || m.IsVirtual) && !m.IsFinal && m.DeclaringType.Assembly != typeof(Object).Assembly && m.DeclaringType != typeof(object));
            return methods.Any(m => m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType.IsAssignableFrom(row));
        }

        /// The types a node class takes its data as: what its code (below the asked type) casts to, and
        /// the parameter types of its overrides.
        static IEnumerable<Type> Taken(Type type, Type asked)
        {
            for (var t = type; t != null && t != asked && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
                foreach (var m in DeclaredMethods(t))
                {
                    var method = m as MethodInfo;
                    if (method != null && method.GetBaseDefinition() != method && method.GetParameters().Length == 1)
                        yield return method.GetParameters()[0].ParameterType;
                    foreach (var op in Instructions(m))
                        if (op.Op == OpCodes.Isinst || op.Op == OpCodes.Castclass || op.Op == OpCodes.Unbox_Any)
                        {
                            var cast = ResolveType(m, op.Operand);
                            if (cast != null) yield return cast;
                        }
                }
        }

        /// How far the row class is from a type it is taken as: steps up its bases, an interface after any
        /// class, never for object or a type it does not fit.
        static int Distance(Type row, Type taken)
        {
            if (taken == typeof(object) || taken.IsValueType || !taken.IsAssignableFrom(row)) return int.MaxValue;
            if (taken.IsInterface) return 1000;
            int steps = 0;
            for (var t = row; t != null && t != taken; t = t.BaseType) steps++;
            return steps;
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

        // ---- arrays and lists of parts the code addresses one by one ----

        /// Parts in an array or list of art that the code addresses by index: the prefab holds that many, blank.
        const int IndexedParts = 10;

        static HashSet<(Module, int)> s_Indexed, s_Appended;
        static readonly Dictionary<short, OpCode> s_OpCodes = typeof(OpCodes).GetFields(BindingFlags.Public | BindingFlags.Static)
            .Select(f => (OpCode)f.GetValue(null)).ToDictionary(op => op.Value);

        /// True when some method of the project indexes this field (list[i], array[i]) other than in a loop
        /// over its own length: it addresses parts by an index of its own (from data, a counter), with or
        /// without a check of the length, so the prefab holds them; and none adds to it (List Add, Insert,
        /// AddRange: a list the code fills itself). A loop over the parts there are needs none. Found from
        /// the methods' IL.
        static bool Indexed(FieldInfo field)
        {
            if (s_Indexed == null)
            {
                s_Indexed = new HashSet<(Module, int)>();
                s_Appended = new HashSet<(Module, int)>();
                s_Wired = new HashSet<(Module, int)>();
                foreach (var m in ProjectMethods()) ScanIndexing(m);
            }
            return s_Indexed.Contains(Key(field)) && !s_Appended.Contains(Key(field));
        }

        static IEnumerable<MethodBase> ProjectMethods()
        {
            foreach (var asm in ProjectAssemblies())
                foreach (var t in LoadableTypes(asm))
                    foreach (var m in DeclaredMethods(t)) yield return m;
        }

        static IEnumerable<MethodBase> DeclaredMethods(Type t)
        {
            return t.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                .Cast<MethodBase>().Concat(t.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly));
        }

        /// One IL instruction: its operand (a token, or a branch's offset), where it is and, for a branch,
        /// where it goes.
        struct Instruction
        {
            public OpCode Op;
            public int Operand;
            public int Offset;
            public int Target;
        }

        /// A method's instructions (none for an unreadable body).
        static List<Instruction> Instructions(MethodBase method)
        {
            var ops = new List<Instruction>();
            byte[] il;
            try { var body = method.GetMethodBody(); il = body == null ? null : body.GetILAsByteArray(); }
            catch (Exception) { return ops; }
            if (il == null) return ops;
            for (int pos = 0; pos < il.Length;)
            {
                int offset = pos;
                short value = il[pos] == 0xFE && pos + 1 < il.Length ? (short)(0xFE00 | il[pos + 1]) : il[pos];
                OpCode op;
                if (!s_OpCodes.TryGetValue(value, out op)) return new List<Instruction>();
                pos += op.Size;
                int operand = 0;
                switch (op.OperandType)
                {
                    case OperandType.InlineNone: break;
                    case OperandType.ShortInlineBrTarget: operand = (sbyte)il[pos]; pos += 1; break;
                    case OperandType.ShortInlineI: pos += 1; break;
                    case OperandType.ShortInlineVar: operand = il[pos]; pos += 1; break;
                    case OperandType.InlineVar: operand = BitConverter.ToUInt16(il, pos); pos += 2; break;
                    case OperandType.InlineI8: case OperandType.InlineR: pos += 8; break;
                    case OperandType.InlineSwitch: pos += 4 + 4 * BitConverter.ToInt32(il, pos); break;
                    default: operand = BitConverter.ToInt32(il, pos); pos += 4; break;
                }
                bool branch = op.OperandType == OperandType.ShortInlineBrTarget || op.OperandType == OperandType.InlineBrTarget;
                ops.Add(new Instruction { Op = op, Operand = operand, Offset = offset, Target = branch ? pos + operand : -1 });
            }
            return ops;
        }

        /// A field's identity in its assembly, the same for a generic class's field and its closed forms'.
        static (Module, int) Key(FieldInfo field)
        {
            return (field.Module, field.MetadataToken);
        }

        static FieldInfo ResolveField(MethodBase method, int token)
        {
            try { return method.Module.ResolveField(token, GenericArguments(method.DeclaringType), method.IsGenericMethod ? method.GetGenericArguments() : null); }
            catch (Exception) { return null; }
        }

        static MethodBase ResolveMethod(MethodBase method, int token)
        {
            try { return method.Module.ResolveMethod(token, GenericArguments(method.DeclaringType), method.IsGenericMethod ? method.GetGenericArguments() : null); }
            catch (Exception) { return null; }
        }

        static Type ResolveType(MethodBase method, int token)
        {
            try { return method.Module.ResolveType(token, GenericArguments(method.DeclaringType), method.IsGenericMethod ? method.GetGenericArguments() : null); }
            catch (Exception) { return null; }
        }

        static Type[] GenericArguments(Type type)
        {
            return type != null && type.IsGenericType ? type.GetGenericArguments() : null;
        }

        static void ScanIndexing(MethodBase method)
        {
            var ops = Instructions(method);
            var indexed = new HashSet<(Module, int)>();
            var iterated = new HashSet<(Module, int)>();
            // Where an element is taken (by index, or an enumerator made), for the wiring rule.
            var taken = new List<((Module, int) Field, int Offset, bool Enumerator)>();
            for (int i = 0; i < ops.Count; i++)
            {
                if (ops[i].Op != OpCodes.Ldfld && ops[i].Op != OpCodes.Ldsfld) continue;
                var f = ResolveField(method, ops[i].Operand);
                var element = f == null ? null : ElementType(f.FieldType);
                if (element == null || !typeof(Object).IsAssignableFrom(element)) continue;
                // The first use of the loaded collection, past the instructions that push an index.
                for (int j = i + 1; j < ops.Count && j <= i + 8; j++)
                {
                    var op = ops[j].Op;
                    string name = op.Name;
                    if (name.StartsWith("ldelem") || name.StartsWith("stelem")) { indexed.Add(Key(f)); taken.Add((Key(f), ops[j].Offset, false)); break; }
                    bool length = op == OpCodes.Ldlen;
                    if (op == OpCodes.Call || op == OpCodes.Callvirt)
                    {
                        var called = ResolveMethod(method, ops[j].Operand);
                        if (called == null) break;
                        if (called.DeclaringType == null || !(called.DeclaringType.IsGenericType && called.DeclaringType.GetGenericTypeDefinition() == typeof(List<>))) continue;
                        if (called.Name == "get_Item" || called.Name == "set_Item") { indexed.Add(Key(f)); taken.Add((Key(f), ops[j].Offset, false)); break; }
                        if (called.Name == "GetEnumerator") { taken.Add((Key(f), ops[j].Offset, true)); break; }
                        if (called.Name == "Add" || called.Name == "Insert" || called.Name == "AddRange" || called.Name == "InsertRange") { s_Appended.Add(Key(f)); break; }
                        length = called.Name == "get_Count";
                        if (!length) break;
                    }
                    if (length)
                    {
                        // A loop over its own length (the condition's branch goes back) needs no parts.
                        for (int k = j + 1; k < ops.Count && k <= j + 6; k++)
                            if (ops[k].Op.FlowControl == FlowControl.Cond_Branch)
                            {
                                if (ops[k].Target >= 0 && ops[k].Target < ops[k].Offset) iterated.Add(Key(f));
                                break;
                            }
                        break;
                    }
                    if (op.FlowControl == FlowControl.Branch || op.FlowControl == FlowControl.Cond_Branch || op.FlowControl == FlowControl.Return
                        || op.FlowControl == FlowControl.Throw || name.StartsWith("st") || op == OpCodes.Pop || op == OpCodes.Newobj) break;
                }
            }
            foreach (var f in indexed)
                if (!iterated.Contains(f)) s_Indexed.Add(f);
            // A loop (a branch back) that takes an element and makes a delegate (ldftn) wires each part.
            var loops = ops.Where(op => op.Target >= 0 && op.Target < op.Offset).Select(op => (Start: op.Target, End: op.Offset)).ToList();
            var delegates = ops.Where(op => op.Op == OpCodes.Ldftn || op.Op == OpCodes.Ldvirtftn).Select(op => op.Offset).ToList();
            foreach (var t in taken)
            {
                var loop = t.Enumerator ? loops.Where(l => l.Start > t.Offset).OrderBy(l => l.Start).FirstOrDefault()
                    : loops.Where(l => l.Start <= t.Offset && t.Offset <= l.End).OrderBy(l => l.End - l.Start).FirstOrDefault();
                if (loop.End > 0 && delegates.Any(d => loop.Start <= d && d <= loop.End)) s_Wired.Add(t.Field);
            }
        }

        static HashSet<(Module, int)> s_Wired;

        /// True for an array or list of parts that the code goes through in a loop giving each a handler
        /// (a delegate made in the loop: onClick.AddListener(() => SelectTab(index)), SetOnSelected(OnSelected)):
        /// buttons a user touches, which the prefab holds (IndexedParts of them, blank); not one the code fills
        /// itself. Found from the methods' IL with Indexed's scan.
        static bool Wired(FieldInfo field)
        {
            Indexed(field);
            return s_Wired.Contains(Key(field)) && !s_Appended.Contains(Key(field));
        }

        // ---- lists of values the code takes by index ----

        static HashSet<(Module, int)> s_IndexedValues;

        /// True for a list or array of values (colours, numbers) whose items the code takes by index
        /// (list[i], array[i]), itself or through its copy (ToArray) or a method of the project it hands
        /// either to that takes that argument so (RiderEvolutionPlayPackage's itemColors, as
        /// ArousalBranchPlayer's cardColors[i]): the prefab holds at least one. Found from the methods' IL.
        static bool IndexedValues(FieldInfo field)
        {
            if (s_IndexedValues == null)
            {
                s_IndexedValues = new HashSet<(Module, int)>();
                foreach (var m in ProjectMethods())
                {
                    var ops = Instructions(m);
                    for (int i = 0; i < ops.Count; i++)
                        if (ops[i].Op == OpCodes.Ldfld && ResolveField(m, ops[i].Operand) is FieldInfo f && ElementType(f.FieldType) is Type e && e.IsValueType
                            && TakenByIndex(m, ops, i, 3)) s_IndexedValues.Add(Key(f));
                }
            }
            return s_IndexedValues.Contains(Key(field));
        }

        /// True when the list or array that ops[at] pushes is taken by index (an element load, a List's
        /// indexer), or its copy (ToArray) is, or it is an argument of a project method (up to depth calls
        /// deep) that takes that argument so.
        static bool TakenByIndex(MethodBase method, List<Instruction> ops, int at, int depth)
        {
            MethodBase called;
            int slot;
            int j = Consumer(method, ops, at, out called, out slot);
            if (j < 0) return false;
            if (ops[j].Op.Name.StartsWith("ldelem")) return slot == 0;
            if (called == null || slot < 0) return false;
            if (called.DeclaringType != null && called.DeclaringType.IsGenericType && called.DeclaringType.GetGenericTypeDefinition() == typeof(List<>))
                return slot == 0 && (called.Name == "get_Item" || (called.Name == "ToArray" && TakenByIndex(method, ops, j, depth)));
            if (depth == 0 || !ProjectAssemblies().Contains(called.Module.Assembly) || (ops[j].Op != OpCodes.Newobj && !called.IsStatic && slot == 0)) return false;
            int argument = ops[j].Op == OpCodes.Newobj ? slot + 1 : slot;
            var calleeOps = Instructions(called);
            for (int k = 0; k < calleeOps.Count; k++)
                if (Argument(calleeOps[k]) == argument && TakenByIndex(called, calleeOps, k, depth - 1)) return true;
            return false;
        }

        // ---- lists the code takes an element of through a query ----

        static HashSet<(Module, int)> s_Queried;

        /// The queries that throw on an empty sequence: they take an element of it.
        static readonly HashSet<string> s_TakesElement = new HashSet<string> { "Max", "Min", "First", "Last", "Single", "Average", "Aggregate", "ElementAt" };

        /// The queries that hand on a sequence made from the one they take.
        static readonly HashSet<string> s_Projects = new HashSet<string> { "Select", "Where", "OrderBy", "OrderByDescending", "ThenBy", "ThenByDescending", "Cast", "OfType", "Distinct", "Reverse", "AsEnumerable" };

        /// True for a list or array field the code takes an element of through a query that throws on an
        /// empty one (list.Select(x => x.key).Max(), list.First()), with no check of its own: the prefab
        /// holds at least one. Found from the methods' IL: the loaded field followed, on straight-line code,
        /// through the stack into such a call (directly or past queries that hand on a sequence of it).
        static bool Queried(FieldInfo field)
        {
            if (s_Queried == null)
            {
                s_Queried = new HashSet<(Module, int)>();
                foreach (var m in ProjectMethods())
                {
                    var ops = Instructions(m);
                    for (int i = 0; i < ops.Count; i++)
                    {
                        if (ops[i].Op != OpCodes.Ldfld && ops[i].Op != OpCodes.Ldsfld) continue;
                        var f = ResolveField(m, ops[i].Operand);
                        if (f != null && ElementType(f.FieldType) != null && QueryTakesElement(m, ops, i)) s_Queried.Add(Key(f));
                    }
                }
            }
            return s_Queried.Contains(Key(field));
        }

        /// Follows the value loaded at ops[start] through the stack: true when an Enumerable query that
        /// takes an element consumes it (or a sequence projected from it).
        static bool QueryTakesElement(MethodBase method, List<Instruction> ops, int start)
        {
            for (int at = start; ;)
            {
                MethodBase called;
                at = Consumer(method, ops, at, out called);
                if (at < 0 || called == null || called.DeclaringType != typeof(Enumerable)) return false;
                if (s_TakesElement.Contains(called.Name)) return true;
                if (!s_Projects.Contains(called.Name)) return false;
            }
        }

        /// The instruction that takes the value ops[start] pushed, followed through the stack on
        /// straight-line code (at most 30 instructions), or -1; called is the method when it is a call.
        /// A dup of the value counts as its taker.
        static int Consumer(MethodBase method, List<Instruction> ops, int start, out MethodBase called)
        {
            int slot;
            return Consumer(method, ops, start, out called, out slot);
        }

        /// Consumer, also saying which of the values the taker pops is the followed one (slot 0 is the
        /// deepest: a call's receiver, else its first argument).
        static int Consumer(MethodBase method, List<Instruction> ops, int start, out MethodBase called, out int slot)
        {
            called = null;
            slot = -1;
            // How many values lie above the followed one.
            int above = 0;
            for (int j = start + 1; j < ops.Count && j <= start + 30; j++)
            {
                var op = ops[j].Op;
                if (op.FlowControl == FlowControl.Return || op.FlowControl == FlowControl.Throw || op.FlowControl == FlowControl.Branch || op == OpCodes.Calli) return -1;
                int pops, pushes;
                MethodBase call = null;
                if (op == OpCodes.Call || op == OpCodes.Callvirt || op == OpCodes.Newobj)
                {
                    call = ResolveMethod(method, ops[j].Operand);
                    if (call == null) return -1;
                    pops = call.GetParameters().Length + (!call.IsStatic && op != OpCodes.Newobj ? 1 : 0);
                    var info = call as MethodInfo;
                    pushes = op == OpCodes.Newobj || (info != null && info.ReturnType != typeof(void)) ? 1 : 0;
                }
                else
                {
                    pops = op == OpCodes.Dup ? 1 : Pops(op.StackBehaviourPop);
                    pushes = op == OpCodes.Dup ? 2 : Pushes(op.StackBehaviourPush);
                    if (pops < 0 || pushes < 0) return -1;
                }
                if (pops > above)
                {
                    called = call;
                    slot = pops - 1 - above;
                    return j;
                }
                above += pushes - pops;
            }
            return -1;
        }

        static int Pops(StackBehaviour pop)
        {
            switch (pop)
            {
                case StackBehaviour.Pop0: return 0;
                case StackBehaviour.Pop1: case StackBehaviour.Popi: case StackBehaviour.Popref: return 1;
                case StackBehaviour.Pop1_pop1: case StackBehaviour.Popi_pop1: case StackBehaviour.Popi_popi: case StackBehaviour.Popi_popi8:
                case StackBehaviour.Popi_popr4: case StackBehaviour.Popi_popr8: case StackBehaviour.Popref_pop1: case StackBehaviour.Popref_popi: return 2;
                case StackBehaviour.Popi_popi_popi: case StackBehaviour.Popref_popi_popi: case StackBehaviour.Popref_popi_popi8: case StackBehaviour.Popref_popi_popr4:
                case StackBehaviour.Popref_popi_popr8: case StackBehaviour.Popref_popi_popref: case StackBehaviour.Popref_popi_pop1: return 3;
                default: return -1;
            }
        }

        static int Pushes(StackBehaviour push)
        {
            switch (push)
            {
                case StackBehaviour.Push0: return 0;
                case StackBehaviour.Push1: case StackBehaviour.Pushi: case StackBehaviour.Pushi8: case StackBehaviour.Pushr4: case StackBehaviour.Pushr8: case StackBehaviour.Pushref: return 1;
                case StackBehaviour.Push1_push1: return 2;
                default: return -1;
            }
        }

        // ---- pools: copies of a prefab part made up to a count ----

        /// The size of a pool on a placeholder: a list pools as many rows as a screen shows (at most 8 of
        /// ScrollList's default 100-unit rows in the 720-unit-high layout the code's camera math uses) and
        /// one more at each end for scrolling; as many as the parts of an indexed array (IndexedParts).
        const int PooledCopies = IndexedParts;

        static HashSet<(Module, int)> s_PoolSizes;

        /// True for an int field that bounds a pool: a method of its class that makes copies of one of the
        /// class's prefab fields (Instantiate, directly or through a method of its own) compares it (a loop's
        /// bound, a check of the count made). The prefab holds that number; blank, it would be 0 copies.
        static bool PoolSize(FieldInfo field)
        {
            if (s_PoolSizes == null)
            {
                s_PoolSizes = new HashSet<(Module, int)>();
                foreach (var asm in ProjectAssemblies())
                    foreach (var t in LoadableTypes(asm))
                        if (typeof(Component).IsAssignableFrom(t)) ScanPools(t);
            }
            return s_PoolSizes.Contains(Key(field));
        }

        static void ScanPools(Type type)
        {
            var methods = DeclaredMethods(type).ToList();
            var copying = new HashSet<MethodBase>();
            foreach (var m in methods)
            {
                var ops = Instructions(m);
                bool prefab = false, instantiate = false;
                foreach (var op in ops)
                {
                    if (op.Op == OpCodes.Ldfld)
                    {
                        var f = ResolveField(m, op.Operand);
                        if (f != null && f.DeclaringType == type && typeof(Object).IsAssignableFrom(f.FieldType)) prefab = true;
                    }
                    else if (op.Op == OpCodes.Call || op.Op == OpCodes.Callvirt)
                    {
                        var called = ResolveMethod(m, op.Operand);
                        if (called != null && called.Name == "Instantiate" && called.DeclaringType == typeof(Object)) instantiate = true;
                    }
                }
                if (prefab && instantiate) copying.Add(m);
            }
            foreach (var m in methods)
            {
                var ops = Instructions(m);
                bool copies = copying.Contains(m) || ops.Any(op => (op.Op == OpCodes.Call || op.Op == OpCodes.Callvirt) && copying.Contains(ResolveMethod(m, op.Operand)));
                if (!copies) continue;
                for (int i = 0; i + 1 < ops.Count; i++)
                {
                    if (ops[i].Op != OpCodes.Ldfld) continue;
                    var f = ResolveField(m, ops[i].Operand);
                    if (f == null || f.DeclaringType != type || f.FieldType != typeof(int)) continue;
                    var next = ops[i + 1].Op;
                    if (next.FlowControl == FlowControl.Cond_Branch || next == OpCodes.Ceq || next == OpCodes.Cgt || next == OpCodes.Clt
                        || next == OpCodes.Cgt_Un || next == OpCodes.Clt_Un)
                        s_PoolSizes.Add(Key(f));
                }
            }
        }

        // ---- fields a prefab may leave unset ----

        static HashSet<(Module, int)> s_Optional;

        /// True for a field of a part that its class's own code sets when it finds it unset ("if (x == null)
        /// x = ...;", as BattleCamera takes Camera.main for an unset TargetCamera): the prefab may leave it
        /// unset, and a placeholder leaves it so. Found from the methods' IL: the field loaded, compared (a
        /// conditional branch within a few instructions), and given a value (not null) soon after.
        static bool Optional(FieldInfo field)
        {
            if (s_Optional == null)
            {
                s_Optional = new HashSet<(Module, int)>();
                foreach (var m in ProjectMethods())
                {
                    var ops = Instructions(m);
                    for (int i = 0; i < ops.Count; i++)
                    {
                        if (ops[i].Op != OpCodes.Ldfld) continue;
                        var f = ResolveField(m, ops[i].Operand);
                        if (f == null || !typeof(Object).IsAssignableFrom(f.FieldType)) continue;
                        int branch = -1;
                        for (int j = i + 1; j < ops.Count && j <= i + 6 && branch < 0; j++)
                            if (ops[j].Op.FlowControl == FlowControl.Cond_Branch) branch = j;
                        if (branch < 0) continue;
                        for (int k = branch + 1; k < ops.Count && k <= branch + 12; k++)
                        {
                            if (ops[k].Op.FlowControl == FlowControl.Branch || ops[k].Op.FlowControl == FlowControl.Return) break;
                            if (ops[k].Op == OpCodes.Stfld && ops[k - 1].Op != OpCodes.Ldnull && ResolveField(m, ops[k].Operand) is FieldInfo stored && Key(stored) == Key(f))
                            {
                                s_Optional.Add(Key(f));
                                break;
                            }
                        }
                    }
                }
            }
            return s_Optional.Contains(Key(field));
        }

        static HashSet<(Module, int)> s_Used;

        /// True for a field some method of the project reads or sets. A part of a class of the project held in
        /// a field no code uses is not known (nothing tells what the prefab put there), and one made would
        /// run as a copy of its own (a popup's battlePackage, a second battle's header): a placeholder leaves
        /// it unset.
        static bool Used(FieldInfo field)
        {
            if (s_Used == null)
            {
                s_Used = new HashSet<(Module, int)>();
                foreach (var m in ProjectMethods())
                    foreach (var op in Instructions(m))
                        if ((op.Op == OpCodes.Ldfld || op.Op == OpCodes.Ldflda || op.Op == OpCodes.Stfld) && ResolveField(m, op.Operand) is FieldInfo f) s_Used.Add(Key(f));
            }
            return s_Used.Contains(Key(field));
        }

        // ---- texts that show what a user types ----

        static HashSet<(Module, int)> s_TextsRead, s_TextsOtherwise;

        /// True for a Text field whose text the code reads and never sets, nor hands to code of its own or
        /// keeps elsewhere: what it shows comes from a user's typing, so it is the text component of an
        /// input field (Unity's InputField shows its text there). Found from the methods' IL: what takes
        /// each loaded value of the field (Consumer).
        static bool ShowsTyped(FieldInfo field)
        {
            if (s_TextsRead == null)
            {
                s_TextsRead = new HashSet<(Module, int)>();
                s_TextsOtherwise = new HashSet<(Module, int)>();
                foreach (var m in ProjectMethods())
                {
                    var ops = Instructions(m);
                    for (int i = 0; i < ops.Count; i++)
                    {
                        if (ops[i].Op != OpCodes.Ldfld) continue;
                        var f = ResolveField(m, ops[i].Operand);
                        if (f == null || !typeof(UI.Text).IsAssignableFrom(f.FieldType)) continue;
                        MethodBase called;
                        int j = Consumer(m, ops, i, out called);
                        bool text = called != null && called.Name.EndsWith("_text") && typeof(UI.Graphic).IsAssignableFrom(called.DeclaringType);
                        if (text && called.Name == "get_text") s_TextsRead.Add(Key(f));
                        // A null check or another engine call on it says nothing of its text.
                        else if (j >= 0 && (ops[j].Op.FlowControl == FlowControl.Cond_Branch
                            || (called != null && !text && called.DeclaringType.Assembly == typeof(Object).Assembly))) continue;
                        else s_TextsOtherwise.Add(Key(f));
                    }
                }
            }
            return s_TextsRead.Contains(Key(field)) && !s_TextsOtherwise.Contains(Key(field));
        }

        /// After a component's fields are filled: each of its Text fields that shows what a user types
        /// (ShowsTyped) is made the text component of its input field: the component's one InputField
        /// field, else an InputField on the text's own object (the prefab's field the code does not name).
        static void TypedTexts(Component c)
        {
            var inputs = SerializedFields(c.GetType()).Where(f => typeof(UI.InputField).IsAssignableFrom(f.FieldType)).ToList();
            foreach (var f in SerializedFields(c.GetType()))
            {
                if (!typeof(UI.Text).IsAssignableFrom(f.FieldType) || !ShowsTyped(f)) continue;
                var text = f.GetValue(c) as UI.Text;
                if (text == null) continue;
                var input = inputs.Count == 1 ? inputs[0].GetValue(c) as UI.InputField : null;
                string where = input != null ? "its " + inputs[0].Name : "an InputField on it";
                if (input == null) input = text.gameObject.GetComponents<UI.InputField>().FirstOrDefault() ?? text.gameObject.AddComponent<UI.InputField>();
                if (input.textComponent != null) continue;
                input.textComponent = text;
                Note("typed " + c.GetType().FullName + "." + f.Name, c.GetType().Name + "." + f.Name + ": read and never set, it shows what a user types: the text component of " + where);
            }
        }

        // ---- lists that keep several selections ----

        /// After a component's fields are filled: its serialized bool named for several selections (isMulti)
        /// that no code sets is true when its class's own code, below the class declaring the bool, asks
        /// whether the selections are full (a bool method of that class named IsMax...): a limit only a list
        /// keeping several selections has (UnitSellSelectListController, UnitMaterialSelectListController).
        static void MultiSelect(Component c)
        {
            foreach (var f in SerializedFields(c.GetType()))
            {
                if (f.FieldType != typeof(bool) || f.Name.IndexOf("multi", StringComparison.OrdinalIgnoreCase) < 0 || (bool)f.GetValue(c) || Stored(f)) continue;
                bool full = false;
                for (var t = c.GetType(); t != null && t != f.DeclaringType && !full; t = t.BaseType)
                    foreach (var m in DeclaredMethods(t))
                    {
                        full = Instructions(m).Any(op => (op.Op == OpCodes.Call || op.Op == OpCodes.Callvirt) && ResolveMethod(m, op.Operand) is MethodInfo asked
                            && asked.ReturnType == typeof(bool) && asked.Name.StartsWith("IsMax") && asked.DeclaringType.IsAssignableFrom(f.DeclaringType));
                        if (full) break;
                    }
                if (!full) continue;
                f.SetValue(c, true);
                Note("multi " + c.GetType().FullName + "." + f.Name, c.GetType().Name + "." + f.Name + ": its code asks whether its selections are full, so it keeps several: true");
            }
        }

        // ---- a part's place in its list ----

        /// A part made as item i of a list or array holds i in its serialized int named index, which no code
        /// sets: its place among its like, as the prefab numbers them (BattleRiderSlotModule.index, the slot
        /// a touch asks for). Blank, every part would be 0.
        static void Place(Component part, int i)
        {
            foreach (var f in SerializedFields(part.GetType()))
                if (f.FieldType == typeof(int) && string.Equals(f.Name, "index", StringComparison.OrdinalIgnoreCase) && (int)f.GetValue(part) == 0 && !Stored(f))
                {
                    f.SetValue(part, i);
                    if (i == 1) Note("place " + part.GetType().FullName, part.GetType().Name + "." + f.Name + ": each part made for a list holds its place in it (0, 1...)");
                }
        }

        // ---- parts as many as a list of fixed size they are matched with ----

        static Dictionary<(Module, int), int> s_Matched;
        static readonly Dictionary<MethodBase, int> s_FixedCounts = new Dictionary<MethodBase, int>();

        /// The number of parts of a list or array field that the code requires to be as many as the items
        /// of a list of fixed size (EmblemIcons.UpdateView shows nothing unless its icons are as many as the
        /// rider's emblem slot categories, of which Unit.GetEmblemSlotCategories lists four), or 0. Found from
        /// the methods' IL: the field's count compared with the count of a parameter of its method, and a
        /// call of that method passing there what a method returns that builds its list of a fixed number
        /// of items (Adds, no loop).
        static int MatchedCount(FieldInfo field)
        {
            if (s_Matched == null)
            {
                s_Matched = new Dictionary<(Module, int), int>();
                // (method, parameter) -> the fields whose count is compared with the parameter's.
                var compared = new Dictionary<(Module, int, int), List<FieldInfo>>();
                foreach (var m in ProjectMethods())
                {
                    var ops = Instructions(m);
                    for (int i = 2; i + 1 < ops.Count; i++)
                    {
                        if (ops[i].Op != OpCodes.Ldfld || !IsCount(m, ops[i + 1])) continue;
                        var f = ResolveField(m, ops[i].Operand);
                        var element = f == null ? null : ElementType(f.FieldType);
                        if (element == null || !typeof(Object).IsAssignableFrom(element)) continue;
                        MethodBase called;
                        int compare = Consumer(m, ops, i + 1, out called);
                        if (compare < 0 || called != null || !(ops[compare].Op == OpCodes.Ceq || (ops[compare].Op.FlowControl == FlowControl.Cond_Branch && Pops(ops[compare].Op.StackBehaviourPop) == 2))) continue;
                        // The other count: just before the compare, or just before this one (this, ldfld, count).
                        int other = compare - 1 == i + 1 ? i - 2 : compare - 1;
                        if (other < 1 || !IsCount(m, ops[other])) continue;
                        int parameter = Argument(ops[other - 1]) - (m.IsStatic ? 0 : 1);
                        if (parameter < 0) continue;
                        var key = (m.Module, m.MetadataToken, parameter);
                        if (!compared.ContainsKey(key)) compared[key] = new List<FieldInfo>();
                        compared[key].Add(f);
                    }
                }
                if (compared.Count > 0)
                    foreach (var m in ProjectMethods())
                    {
                        var ops = Instructions(m);
                        for (int i = 0; i < ops.Count; i++)
                        {
                            if (ops[i].Op != OpCodes.Call && ops[i].Op != OpCodes.Callvirt) continue;
                            var built = ResolveMethod(m, ops[i].Operand) as MethodInfo;
                            if (built == null || ElementType(built.ReturnType) == null) continue;
                            MethodBase taker;
                            int slot;
                            if (Consumer(m, ops, i, out taker, out slot) < 0 || taker == null) continue;
                            List<FieldInfo> fields;
                            if (!compared.TryGetValue((taker.Module, taker.MetadataToken, slot - (taker.IsStatic ? 0 : 1)), out fields)) continue;
                            int n = FixedCount(built);
                            if (n > 0)
                                foreach (var f in fields) s_Matched[Key(f)] = n;
                        }
                    }
            }
            int count;
            return s_Matched.TryGetValue(Key(field), out count) ? count : 0;
        }

        /// True for an instruction taking a count: an array's length or a list's Count.
        static bool IsCount(MethodBase method, Instruction op)
        {
            if (op.Op == OpCodes.Ldlen) return true;
            if (op.Op != OpCodes.Call && op.Op != OpCodes.Callvirt) return false;
            var called = ResolveMethod(method, op.Operand);
            return called != null && called.Name == "get_Count" && called.DeclaringType.IsGenericType && called.DeclaringType.GetGenericTypeDefinition() == typeof(List<>);
        }

        /// The argument an instruction loads (0 for this in an instance method), or -1.
        static int Argument(Instruction op)
        {
            if (op.Op == OpCodes.Ldarg_0) return 0;
            if (op.Op == OpCodes.Ldarg_1) return 1;
            if (op.Op == OpCodes.Ldarg_2) return 2;
            if (op.Op == OpCodes.Ldarg_3) return 3;
            if (op.Op == OpCodes.Ldarg_S || op.Op == OpCodes.Ldarg) return op.Operand;
            return -1;
        }

        /// The number of items of the list a method builds with a fixed number of Adds (no loop), or 0.
        static int FixedCount(MethodBase method)
        {
            int n;
            if (s_FixedCounts.TryGetValue(method, out n)) return n;
            var ops = Instructions(method);
            n = ops.Any(op => op.Target >= 0 && op.Target < op.Offset) ? 0
                : ops.Count(op => (op.Op == OpCodes.Call || op.Op == OpCodes.Callvirt) && ResolveMethod(method, op.Operand) is MethodBase add
                    && add.Name == "Add" && add.DeclaringType.IsGenericType && add.DeclaringType.GetGenericTypeDefinition() == typeof(List<>));
            s_FixedCounts[method] = n;
            return n;
        }

        // ---- parts whose owner takes their touches ----

        /// Words that say a member takes a touch.
        static readonly System.Text.RegularExpressions.Regex s_TouchWord = new System.Text.RegularExpressions.Regex("Click|Tap|Touch|Select|Press|Push");

        /// A bool's name that says its object takes touches (isSelectable, clickable), not what they do.
        static readonly System.Text.RegularExpressions.Regex s_TakesTouches = new System.Text.RegularExpressions.Regex("(click|tap|touch|select|press|push)able$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);

        /// After a part is made for an owner's field: when the owner's code hands the part a handler for its
        /// touches (sets a delegate member of the part named for a touch: icons.OnClickEmblemIconCallback =
        /// ...), each serialized bool of the part named for taking touches (isSelectable) that no code sets
        /// holds true: the prefab lets through the touches its owner waits for. Blank, it would be false.
        static void TouchedPart(FieldInfo field, Component owner, Component part)
        {
            var flags = SerializedFields(part.GetType()).Where(f => f.FieldType == typeof(bool) && s_TakesTouches.IsMatch(f.Name) && !(bool)f.GetValue(part) && !Stored(f)).ToList();
            if (flags.Count == 0 || !HandsTouchHandler(field, owner.GetType(), part.GetType())) return;
            foreach (var f in flags) f.SetValue(part, true);
            Note("touched " + owner.GetType().FullName + "." + field.Name, owner.GetType().Name + "." + field.Name + ": its owner takes its touches, so its "
                + string.Join(", ", flags.Select(f => f.Name)) + " is true");
        }

        static HashSet<(Module, int)> s_Stored;

        /// True for a field some method of the project stores a value in (not a constructor: an initializer
        /// gives the class's default, which the prefab's value replaces).
        static bool Stored(FieldInfo field)
        {
            if (s_Stored == null)
            {
                s_Stored = new HashSet<(Module, int)>();
                foreach (var m in ProjectMethods().Where(m => !(m is ConstructorInfo)))
                    foreach (var op in Instructions(m))
                        if (op.Op == OpCodes.Stfld && ResolveField(m, op.Operand) is FieldInfo f) s_Stored.Add(Key(f));
            }
            return s_Stored.Contains(Key(field));
        }

        /// True when the owner's code sets a delegate member of the part held in field that is named for a
        /// touch (a property, an event or a field of the part's class).
        static bool HandsTouchHandler(FieldInfo field, Type ownerType, Type partType)
        {
            for (var t = ownerType; t != null && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
                foreach (var m in DeclaredMethods(t))
                {
                    var ops = Instructions(m);
                    for (int i = 0; i < ops.Count; i++)
                    {
                        if (ops[i].Op != OpCodes.Ldfld || !(ResolveField(m, ops[i].Operand) is FieldInfo f) || Key(f) != Key(field)) continue;
                        MethodBase called;
                        int j = Consumer(m, ops, i, out called);
                        if (j < 0) continue;
                        string member = null;
                        Type type = null;
                        if (called != null && (called.Name.StartsWith("set_") || called.Name.StartsWith("add_")) && called.GetParameters().Length == 1)
                        {
                            member = called.Name.Substring(4);
                            type = called.GetParameters()[0].ParameterType;
                        }
                        else if (ops[j].Op == OpCodes.Stfld && ResolveField(m, ops[j].Operand) is FieldInfo stored)
                        {
                            member = stored.Name;
                            type = stored.FieldType;
                        }
                        if (member != null && typeof(Delegate).IsAssignableFrom(type) && s_TouchWord.IsMatch(member)
                            && (called == null || called.DeclaringType.IsAssignableFrom(partType))) return true;
                    }
                }
            return false;
        }

        // ---- parts keyed by an enum, one for each key ----

        /// The key of a part type that a list of choices holds one of for each key: the one enum field it
        /// serializes, of an enum that is not its own (a nested enum of its class is a setting of its own,
        /// a mode), where the part is a component or a [Serializable] holder of parts (a button, an image),
        /// every one of which a placeholder can make; else null. Such a list (sort choices keyed by
        /// UnitSort.Keys, a popup's tree buttons keyed by its Keys) holds one part for each value of the
        /// enum, in its order, each keyed with it; a value named None keys no choice.
        static FieldInfo KeyField(Type element)
        {
            if (element.IsAbstract || element.IsPrimitive || element.IsEnum || element == typeof(string)) return null;
            var fields = SerializedFields(element).ToList();
            var keys = fields.Where(f => f.FieldType.IsEnum).ToList();
            if (keys.Count != 1) return null;
            for (var t = keys[0].FieldType.DeclaringType; t != null; t = t.DeclaringType)
                if (t == element || t.IsAssignableFrom(element)) return null;
            if (typeof(Component).IsAssignableFrom(element)) return keys[0];
            if (!element.IsDefined(typeof(SerializableAttribute), false) || typeof(Object).IsAssignableFrom(element)) return null;
            var parts = fields.Where(f => f.FieldType == typeof(GameObject) || typeof(Component).IsAssignableFrom(f.FieldType)).ToList();
            if (parts.Count == 0 || parts.Any(f => f.FieldType.IsAbstract && f.FieldType != typeof(UI.Graphic) && f.FieldType != typeof(UI.MaskableGraphic)
                && !Enum.GetNames(keys[0].FieldType).Any(k => NamedFor(f.FieldType, k) != null))) return null;
            return keys[0];
        }

        /// The keys a list of choices holds one of: each value but None; where its part is of an abstract
        /// class, each value a class below it is named for (FeaturePlates' plate: FeatureRaidInfoPlate for
        /// Raid, FeatureGvgInfoPlate for Gvg...), as the prefab holds one choice for each such class.
        static List<object> Keys(Type element, FieldInfo key)
        {
            var keys = Enum.GetValues(key.FieldType).Cast<object>().Where(k => k.ToString() != "None").ToList();
            if (!typeof(Component).IsAssignableFrom(element))
                foreach (var f in SerializedFields(element))
                    if (typeof(Component).IsAssignableFrom(f.FieldType) && f.FieldType.IsAbstract && !typeof(UI.Graphic).IsAssignableFrom(f.FieldType))
                        keys = keys.Where(k => NamedFor(f.FieldType, k.ToString()) != null).ToList();
            return keys;
        }

        /// The one concrete class below an abstract one whose name carries the word key (FeatureGvgInfoPlate
        /// for Gvg), or null.
        static Type NamedFor(Type type, string key)
        {
            var named = LoadableTypes(type.Assembly).Where(t => t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters && t.IsSubclassOf(type)
                && Words(t.Name).Contains(key)).ToList();
            return named.Count == 1 ? named[0] : null;
        }

        /// The key of the choice being made (Value), for its part of an abstract class.
        static string s_Key;

        /// True for a list the code adds to itself (List Add, Insert, AddRange).
        static bool Appended(FieldInfo field)
        {
            Indexed(field);
            return s_Appended.Contains(Key(field));
        }

        // ---- the class a part's prefab holds, below the field's type ----

        static readonly Dictionary<(Type, FieldInfo), Type> s_HeldClasses = new Dictionary<(Type, FieldInfo), Type>();

        /// The class the prefab's part of a component field holds, for an owner of that class: the field's
        /// own type, or a class below it that the code shows. (1) The owner's code casts the field's value
        /// (read directly or through a getter of its own) to a class below the declared one: it holds that
        /// class. (2) Else, where classes below the declared one each add words to its name and the owner's
        /// class adds words to the name of the class declaring the field (a parallel pair of hierarchies:
        /// EvolveUnitSelectModule : UnitSelectModule holding a UnitScrollSelectListController), the one
        /// class below that shares the owner's words (UnitEvolveSelectListController).
        static Type HeldClass(FieldInfo field, Type ownerType, Type declared)
        {
            if (declared.IsSealed || declared.Assembly == typeof(Object).Assembly || !typeof(Component).IsAssignableFrom(declared)) return declared;
            Type held;
            if (s_HeldClasses.TryGetValue((ownerType, field), out held)) return held;
            held = CastTo(field, ownerType, declared);
            string why = held == null ? null : "its code casts it to that class";
            if (held == null)
            {
                var ownerWords = Words(ownerType.Name).Except(Words(field.DeclaringType.Name)).ToList();
                var below = LoadableTypes(declared.Assembly).Where(t => t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters && t.IsSubclassOf(declared))
                    .Select(t => new { t, shared = Words(t.Name).Except(Words(declared.Name)).Intersect(ownerWords).Count() })
                    .Where(x => x.shared > 0).OrderByDescending(x => x.shared).ToList();
                if (below.Count > 0 && (below.Count == 1 || below[1].shared < below[0].shared)) held = below[0].t;
                why = held == null ? null : "its class's name shares the owner's word with it";
            }
            s_HeldClasses[(ownerType, field)] = held ?? declared;
            if (held == null) return declared;
            Note("held " + ownerType.FullName + "." + field.Name, ownerType.Name + "." + field.Name + " (declared " + declared.Name + ") holds a " + held.Name + ": " + why);
            return held;
        }

        /// The class below declared that the owner's code casts the field's value to, or null.
        static Type CastTo(FieldInfo field, Type ownerType, Type declared)
        {
            var methods = new List<MethodBase>();
            for (var t = ownerType; t != null && t.Assembly != typeof(Object).Assembly; t = t.BaseType) methods.AddRange(DeclaredMethods(t));
            // Getters that hand the field on: a short method loading it and returning.
            var getters = new HashSet<MethodBase>(methods.Where(m => m is MethodInfo && ((MethodInfo)m).ReturnType == field.FieldType && m.GetParameters().Length == 0)
                .Where(m => { var ops = Instructions(m); return ops.Count <= 8 && ops.Any(op => op.Op == OpCodes.Ldfld && ResolveField(m, op.Operand) is FieldInfo f && Key(f) == Key(field)); }));
            foreach (var m in methods)
            {
                var ops = Instructions(m);
                for (int i = 0; i < ops.Count; i++)
                {
                    bool loads = ops[i].Op == OpCodes.Ldfld && ResolveField(m, ops[i].Operand) is FieldInfo f && Key(f) == Key(field);
                    bool gets = (ops[i].Op == OpCodes.Call || ops[i].Op == OpCodes.Callvirt) && ResolveMethod(m, ops[i].Operand) is MethodBase g && getters.Contains(g);
                    if (!loads && !gets) continue;
                    MethodBase called;
                    int j = Consumer(m, ops, i, out called);
                    if (j < 0 || (ops[j].Op != OpCodes.Isinst && ops[j].Op != OpCodes.Castclass)) continue;
                    var cast = ResolveType(m, ops[j].Operand);
                    if (cast != null && cast.IsSubclassOf(declared) && !cast.IsAbstract) return cast;
                }
            }
            return null;
        }

        /// The words of a class name written in PascalCase.
        static IEnumerable<string> Words(string name)
        {
            return System.Text.RegularExpressions.Regex.Matches(name, "[A-Z][a-z0-9]*|[a-z0-9]+").Cast<System.Text.RegularExpressions.Match>().Select(x => x.Value);
        }

        // ---- prefab fields: the originals the code copies ----

        static HashSet<(Module, int)> s_Prefabs;
        static Dictionary<(Module, int), Type> s_PrefabHolds;

        /// True for a field the code passes to Instantiate (a node, row or effect template): it refers to a
        /// prefab, an asset outside the scene, not to a part of the object. Found from the methods' IL: the
        /// field loaded and, past at most its gameObject or transform, instantiated; or handed to a method
        /// of the project that instantiates that argument (SetRewardItemData(..., nextRewardIconPrefab, ...)).
        static bool Prefab(FieldInfo field)
        {
            if (s_Prefabs == null)
            {
                s_Prefabs = new HashSet<(Module, int)>();
                s_PrefabHolds = new Dictionary<(Module, int), Type>();
                foreach (var m in ProjectMethods())
                {
                    var ops = Instructions(m);
                    for (int i = 0; i < ops.Count; i++)
                    {
                        if (ops[i].Op != OpCodes.Ldfld) continue;
                        var f = ResolveField(m, ops[i].Operand);
                        if (f == null || !(f.FieldType == typeof(GameObject) || typeof(Component).IsAssignableFrom(f.FieldType))) continue;
                        for (int j = i + 1; j < ops.Count && j <= i + 2; j++)
                        {
                            if (ops[j].Op != OpCodes.Call && ops[j].Op != OpCodes.Callvirt) break;
                            var called = ResolveMethod(m, ops[j].Operand);
                            if (called == null) break;
                            if (IsInstantiate(called)) { AddPrefab(f, TakenFromCopy(m, ops, j)); break; }
                            if (called.Name != "get_gameObject" && called.Name != "get_transform") break;
                        }
                        MethodBase taker;
                        int slot;
                        int at = Consumer(m, ops, i, out taker, out slot);
                        if (at < 0 || taker == null || IsInstantiate(taker) || !ProjectAssemblies().Contains(taker.Module.Assembly)) continue;
                        // The callee's ldarg of that parameter (0 is this in an instance method, the receiver of a call).
                        if (ops[at].Op != OpCodes.Newobj && !taker.IsStatic && slot == 0) continue;
                        int argument = ops[at].Op == OpCodes.Newobj ? slot + 1 : slot;
                        var calleeOps = Instructions(taker);
                        for (int k = 0; k < calleeOps.Count; k++)
                        {
                            if (Argument(calleeOps[k]) != argument) continue;
                            MethodBase copy;
                            int c = Consumer(taker, calleeOps, k, out copy);
                            if (c >= 0 && copy != null && IsInstantiate(copy)) { AddPrefab(f, TakenFromCopy(taker, calleeOps, c)); break; }
                        }
                    }
                }
            }
            return s_Prefabs.Contains(Key(field));
        }

        static bool IsInstantiate(MethodBase called)
        {
            return called.Name == "Instantiate" && called.DeclaringType == typeof(Object);
        }

        static void AddPrefab(FieldInfo field, Type holds)
        {
            s_Prefabs.Add(Key(field));
            if (holds != null) s_PrefabHolds[Key(field)] = holds;
        }

        /// The concrete component class the code looks up on the copy Instantiate made at ops[at] (the copy
        /// taken by GetComponent<T>, directly or from the local it is kept in), or null: the prefab holds it.
        static Type TakenFromCopy(MethodBase method, List<Instruction> ops, int at)
        {
            MethodBase called;
            int j = Consumer(method, ops, at, out called);
            if (j < 0) return null;
            if (called != null) return LookedUp(called);
            int local = Local(ops[j], "stloc");
            if (local < 0) return null;
            for (int k = j + 1; k < ops.Count; k++)
                if (Local(ops[k], "ldloc") == local && Consumer(method, ops, k, out called) >= 0 && LookedUp(called) != null) return LookedUp(called);
            return null;
        }

        /// The concrete component class of the project a GetComponent<T> call asks for, or null.
        static Type LookedUp(MethodBase called)
        {
            var info = called as MethodInfo;
            if (info == null || info.Name != "GetComponent" || !info.IsGenericMethod) return null;
            var type = info.GetGenericArguments()[0];
            return type.IsClass && !type.IsAbstract && !type.ContainsGenericParameters && typeof(Component).IsAssignableFrom(type)
                && ProjectAssemblies().Contains(type.Assembly) ? type : null;
        }

        /// The local an instruction stores (kind "stloc") or loads ("ldloc"), or -1.
        static int Local(Instruction op, string kind)
        {
            string name = op.Op.Name;
            if (!name.StartsWith(kind) || name.StartsWith(kind + "a")) return -1;
            if (name.Length > kind.Length + 1 && char.IsDigit(name[kind.Length + 1])) return name[kind.Length + 1] - '0';
            return op.Operand;
        }

        /// The component class a prefab field's copies are looked up for (TakenFromCopy), or null.
        static Type PrefabHolds(FieldInfo field)
        {
            Type type;
            return Prefab(field) && s_PrefabHolds.TryGetValue(Key(field), out type) ? type : null;
        }

        // ---- parts a part hands over to: its owner's ----

        static HashSet<(Module, int)> s_HandedOver;

        /// True for a GameObject or component field that its class's code uses after hiding its own object
        /// (gameObject.SetActive(false), then guildInformationMenu.SetActive(true)): what it hands over to
        /// shows while it is hidden, so it is no child of it. Found from the methods' IL.
        static bool HandedOver(FieldInfo field)
        {
            if (s_HandedOver == null)
            {
                s_HandedOver = new HashSet<(Module, int)>();
                var getObject = typeof(Component).GetProperty("gameObject").GetGetMethod();
                var setActive = typeof(GameObject).GetMethod("SetActive");
                foreach (var m in ProjectMethods())
                {
                    var ops = Instructions(m);
                    bool hidden = false;
                    for (int i = 0; i < ops.Count; i++)
                    {
                        if (!hidden && i + 3 < ops.Count && ops[i].Op == OpCodes.Ldarg_0 && (ops[i + 1].Op == OpCodes.Call || ops[i + 1].Op == OpCodes.Callvirt)
                            && ResolveMethod(m, ops[i + 1].Operand) == getObject && ops[i + 2].Op == OpCodes.Ldc_I4_0
                            && (ops[i + 3].Op == OpCodes.Call || ops[i + 3].Op == OpCodes.Callvirt) && ResolveMethod(m, ops[i + 3].Operand) == setActive)
                            hidden = true;
                        if (hidden && ops[i].Op == OpCodes.Ldfld && ResolveField(m, ops[i].Operand) is FieldInfo f && f.DeclaringType.IsAssignableFrom(m.DeclaringType)
                            && (f.FieldType == typeof(GameObject) || typeof(Component).IsAssignableFrom(f.FieldType)))
                            s_HandedOver.Add(Key(f));
                    }
                }
            }
            return s_HandedOver.Contains(Key(field));
        }

        /// A field of a part that the part hands over to (HandedOver) holds the part of the same name and
        /// type of a component being filled around it (FriendPopup's guildInformationMenu for its scout
        /// module's): the prefab links the part to its owner's, a sibling. Made for that owner if it has none
        /// yet. False when no owner around has such a field.
        static bool SharedPart(FieldInfo field, Component part)
        {
            if (!(field.FieldType == typeof(GameObject) || typeof(Component).IsAssignableFrom(field.FieldType)) || !HandedOver(field)) return false;
            for (int i = s_Filling.Count - 1; i >= 0; i--)
            {
                var outer = s_Filling[i];
                if (outer == part) continue;
                var of = SerializedFields(outer.GetType()).FirstOrDefault(x => x.Name == field.Name && field.FieldType.IsAssignableFrom(x.FieldType));
                if (of == null) continue;
                return OwnersPart(field, part, outer, of, "shared " + part.GetType().FullName + "." + field.Name,
                    part.GetType().Name + "." + field.Name + ": shown while it hides itself, so it is its owner's: " + outer.GetType().Name + "." + of.Name);
            }
            return false;
        }

        /// The part's field set to the owner's field's part, made for the owner if it has none yet (one of the
        /// owner's parts, which come alive in the scene as the owner's do); false when none can be made.
        static bool OwnersPart(FieldInfo field, Component part, Component outer, FieldInfo of, string key, string note)
        {
            var value = of.GetValue(outer) as Object;
            if (value == null)
            {
                string made;
                value = Value(of.FieldType, of.Name, of, outer, s_FillingParts[s_Filling.IndexOf(outer)], outer.GetType().Name + "." + of.Name, out made) as Object;
                if (value == null) return false;
                of.SetValue(outer, value);
            }
            field.SetValue(part, value);
            Note(key, note);
            return true;
        }

        /// A part's field whose class's methods the part's code calls (FeatureGcInfoPlate's infoPlate.UpdateEp)
        /// read a field of that class set only by another of its methods (FeatureInfoPlate.Show sets feature)
        /// that the part never calls but an owner around calls on its own field of that class
        /// (StageSelectFeatureModule.commonPlate.Show): the prefab links the part to the owner's, which the
        /// owner shows. Made for that owner if it has none yet. False when no owner around has such a field.
        static bool OwnersShownPart(FieldInfo field, Component part)
        {
            var type = field.FieldType;
            if (!typeof(Component).IsAssignableFrom(type) || type.Assembly == typeof(Object).Assembly) return false;
            var used = CalledOn(part.GetType(), field);
            if (used.Count == 0) return false;
            var read = new HashSet<(Module, int)>();
            foreach (var m in used)
                foreach (var op in Instructions(m))
                    if (op.Op == OpCodes.Ldfld && ResolveField(m, op.Operand) is FieldInfo r && r.DeclaringType.IsAssignableFrom(type)) read.Add(Key(r));
            for (int i = s_Filling.Count - 1; i >= 0; i--)
            {
                var outer = s_Filling[i];
                if (outer == part) continue;
                foreach (var of in SerializedFields(outer.GetType()).Where(x => x.FieldType == type))
                {
                    // A method the owner calls on its field and the part never does, setting what the part's calls read.
                    bool sets = CalledOn(outer.GetType(), of).Where(m => !used.Contains(m)).Any(m => Instructions(m).Any(op =>
                        op.Op == OpCodes.Stfld && ResolveField(m, op.Operand) is FieldInfo w && read.Contains(Key(w))));
                    if (!sets) continue;
                    return OwnersPart(field, part, outer, of, "owner's shown " + part.GetType().FullName + "." + field.Name,
                        part.GetType().Name + "." + field.Name + ": its calls read what " + outer.GetType().Name + " sets on its " + of.Name + ", so it is that one");
                }
            }
            return false;
        }

        /// The methods of a field's class (declared in the project) that a class's code (its coroutines and
        /// lambdas too) calls after loading that field.
        static HashSet<MethodBase> CalledOn(Type owner, FieldInfo field)
        {
            var called = new HashSet<MethodBase>();
            for (var t = owner; t != null && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
                foreach (var m in WithNested(t).SelectMany(DeclaredMethods))
                {
                    bool loaded = false;
                    foreach (var op in Instructions(m))
                    {
                        if (op.Op == OpCodes.Ldfld && ResolveField(m, op.Operand) is FieldInfo f && Key(f) == Key(field)) { loaded = true; continue; }
                        if (!loaded || (op.Op != OpCodes.Call && op.Op != OpCodes.Callvirt)) continue;
                        var c = ResolveMethod(m, op.Operand);
                        if (c == null || c.DeclaringType == null || c.DeclaringType.Assembly == typeof(Object).Assembly || !c.DeclaringType.IsAssignableFrom(field.FieldType)) continue;
                        called.Add(c);
                        loaded = false;
                    }
                }
            return called;
        }

        static IEnumerable<Type> WithNested(Type t)
        {
            yield return t;
            foreach (var n in t.GetNestedTypes(BindingFlags.Public | BindingFlags.NonPublic))
                foreach (var x in WithNested(n)) yield return x;
        }

        // ---- components their prefab holds disabled ----

        static readonly Dictionary<Type, bool> s_EnablesItself = new Dictionary<Type, bool>();

        /// True for a class whose own code turns it on (this.enabled = true, as a Play that then runs in
        /// LateUpdate): its prefab holds it disabled until then. Found from the class's IL.
        static bool EnablesItself(Type type)
        {
            bool enables;
            if (s_EnablesItself.TryGetValue(type, out enables)) return enables;
            var setEnabled = typeof(Behaviour).GetProperty("enabled").GetSetMethod();
            for (var t = type; t != null && t.Assembly != typeof(Object).Assembly && !enables; t = t.BaseType)
                foreach (var m in DeclaredMethods(t))
                {
                    var ops = Instructions(m);
                    for (int i = 0; i + 2 < ops.Count && !enables; i++)
                        enables = ops[i].Op == OpCodes.Ldarg_0 && ops[i + 1].Op == OpCodes.Ldc_I4_1 && (ops[i + 2].Op == OpCodes.Call || ops[i + 2].Op == OpCodes.Callvirt)
                            && ResolveMethod(m, ops[i + 2].Operand) == setEnabled;
                    if (enables) break;
                }
            s_EnablesItself[type] = enables;
            return enables;
        }

        // ---- filling a placeholder's fields ----

        /// The fields Unity serializes, declared by the project's classes from type up: public or
        /// [SerializeField], not static, readonly or [NonSerialized]. Of the engine's own classes (which keep
        /// their values in properties), only the rectangles they lay out: a ScrollRect's content and viewport.
        static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            var engine = typeof(Object).Assembly;
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), true))
                        && (t.Assembly != engine || f.FieldType == typeof(RectTransform)))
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
            if (c is Behaviour && EnablesItself(c.GetType()))
            {
                ((Behaviour)c).enabled = false;
                Note("disabled " + c.GetType().FullName, c.GetType().Name + ": disabled until its own code enables it (enabled = true), as its prefab holds it");
            }
            var parts = new List<GameObject>();
            s_Filling.Add(c);
            s_FillingParts.Add(parts);
            // A choice's key names only the choice's own part, not the parts of that part.
            var key = s_Key;
            s_Key = null;
            try { FillObject(c, c, parts, c.GetType().Name); }
            finally { s_Filling.RemoveAt(s_Filling.Count - 1); s_FillingParts.RemoveAt(s_FillingParts.Count - 1); s_Key = key; }
            TypedTexts(c);
            MultiSelect(c);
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
                string made;
                if (value is Array && ((Array)value).Length > 0 && typeof(Object).IsAssignableFrom(f.FieldType.GetElementType()))
                {
                    // An array the class's initializer sized: the prefab holds that many parts.
                    made = FillSlots((Array)value, f.Name, owner, parts, origin + "." + f.Name);
                    if (made != null) filled.Add(f.Name + " (" + made + ")");
                    continue;
                }
                if (f.FieldType == typeof(int) && owner != null && (int)value == 0 && PoolSize(f))
                {
                    f.SetValue(target, PooledCopies);
                    filled.Add(f.Name + " (" + PooledCopies + ", a pool's size)");
                    continue;
                }
                // An empty list or array the class's initializer made is blank too: the prefab's list replaces it.
                bool empty = value is IList && ((IList)value).Count == 0 && ElementType(f.FieldType) != null;
                if (value != null && !empty && !(value is Object && (Object)value == null)) continue;
                if (typeof(Object).IsAssignableFrom(f.FieldType) && Optional(f)) continue;
                if (owner != null && typeof(Component).IsAssignableFrom(f.FieldType) && ProjectAssemblies().Contains(f.FieldType.Assembly) && !Used(f))
                {
                    Note("unused " + f.DeclaringType.FullName + "." + f.Name, origin + "." + f.Name + ": no code uses it, so it holds no " + f.FieldType.Name);
                    continue;
                }
                // A field hidden from the inspector is one no prefab sets: a reference stays unset, a list empty.
                if (f.IsDefined(typeof(HideInInspector), true) && (typeof(Object).IsAssignableFrom(f.FieldType) || ElementType(f.FieldType) != null))
                {
                    if (value == null && ElementType(f.FieldType) != null) f.SetValue(target, f.FieldType.IsArray ? (object)Array.CreateInstance(ElementType(f.FieldType), 0) : Activator.CreateInstance(f.FieldType));
                    continue;
                }
                if (owner != null && target == owner && (SharedPart(f, owner) || OwnersShownPart(f, owner))) continue;
                var v = Value(f.FieldType, f.Name, f, owner, parts, origin + "." + f.Name, out made);
                if (v == null || (empty && ((IList)v).Count == 0)) continue;
                f.SetValue(target, v);
                if (made != null) filled.Add(f.Name + " (" + made + ")");
                if (v is Component && owner != null && v != owner && ((Component)v).transform.parent == owner.transform) TouchedPart(f, owner, (Component)v);
            }
            if (filled.Count > 0)
                Note("fields of " + origin, "fields of " + origin + ": " + string.Join(", ", filled));
        }

        /// Fills the empty slots of an array of parts; says what it made, or null.
        static string FillSlots(Array array, string name, Component owner, List<GameObject> parts, string origin)
        {
            var element = array.GetType().GetElementType();
            int count = 0;
            for (int i = 0; i < array.Length; i++)
            {
                var item = array.GetValue(i);
                if (item != null && (Object)item != null) continue;
                string part;
                var made = Value(element, name + i, null, owner, parts, origin + "[" + i + "]", out part);
                if (made == null) return null;
                array.SetValue(made, i);
                if (made is Component) Place((Component)made, i);
                count++;
            }
            return count == 0 ? null : count + " x " + element.Name + " in its " + array.Length + " slots";
        }

        static readonly List<Type> s_Serializing = new List<Type>();

        /// The blank value of a serialized field of this type, or null to leave it; made says what it is
        /// when it stands for art.
        static object Value(Type type, string name, FieldInfo field, Component owner, List<GameObject> parts, string origin, out string made)
        {
            made = null;
            if (type == typeof(string)) return "";
            // A value of a list: a colour blank is white (a tint that leaves the art as it is), another its default.
            if (type.IsValueType) return type == typeof(Color) ? Color.white : Activator.CreateInstance(type);
            var element = ElementType(type);
            if (element != null)
            {
                var key = field == null || owner == null ? null : KeyField(element);
                var keys = key == null || Appended(field) ? null : Keys(element, key);
                int matched = field == null || !typeof(Object).IsAssignableFrom(element) ? 0 : MatchedCount(field);
                int count = keys != null ? keys.Count : matched > 0 ? matched : field == null ? 0
                    : typeof(Object).IsAssignableFrom(element) && (Indexed(field) || Wired(field)) ? IndexedParts : Queried(field) || IndexedValues(field) ? 1 : 0;
                var items = new List<object>();
                for (int i = 0; i < count; i++)
                {
                    string part;
                    var outerKey = s_Key;
                    s_Key = keys != null ? keys[i].ToString() : null;
                    object item;
                    try { item = Value(element, name + i, null, owner, parts, origin + "[" + i + "]", out part); }
                    finally { s_Key = outerKey; }
                    if (item == null) break;
                    if (keys != null) key.SetValue(item, keys[i]);
                    if (item is Component) Place((Component)item, i);
                    items.Add(item);
                }
                if (items.Count > 0) made = items.Count + " x " + element.Name + (keys != null ? ", one for each " + key.FieldType.Name + " but None" : matched > 0 ? ", as many as the list it is matched with" : "");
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
                {
                    if (owner == null) return null;
                    if (field != null && Prefab(field) && !type.IsAbstract)
                    {
                        made = "blank prefab";
                        var prefab = Make(type, name, owner.GetType().Name + "." + name);
                        // The class the code looks up on its copies is the prefab's own.
                        var holds = PrefabHolds(field);
                        var go = prefab as GameObject;
                        if (go != null && holds != null && go.FindComponent(holds) == null)
                        {
                            go.AddComponent(holds);
                            made = "blank prefab holding " + holds.Name;
                        }
                        return prefab;
                    }
                    if (field != null) type = HeldClass(field, owner.GetType(), type);
                    // The part of a choice keyed by an enum value, of an abstract class: the class named for it.
                    if (type.IsAbstract && s_Key != null && NamedFor(type, s_Key) != null) type = NamedFor(type, s_Key);
                    return Part(type, name, owner, parts, out made);
                }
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
            // A graphic part of a prefab whose kind the field leaves open is, blank, the plain one: an Image.
            if (type == typeof(UI.Graphic) || type == typeof(UI.MaskableGraphic)) type = typeof(UI.Image);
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
