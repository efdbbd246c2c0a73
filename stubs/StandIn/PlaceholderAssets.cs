// Stand-in for the engine's asset loading: reads the placeholder asset files (a plain text file
// that names each asset, see the format below and the README) into objects, and keeps the
// registry of game assets that Resources, Addressables and the game stand-in look keys up in.
// Not part of Unity's API.
//
// Format (2 spaces of indentation per level; blank lines and lines starting with # are skipped):
//   asset <Type> <key>            an asset; the key is the rest of the line (spaces allowed)
//     alias <key>                 another key for the same asset
//     <field> = <value>           a field or settable property (dotted/indexed paths allowed)
//   asset GameObject <key>        a prefab; field lines under it set the GameObject (active,
//     component <Type>            layer, tag, name) or else its Transform (localPosition ...)
//       <field> = <value>
//     child <name>                a child object: component, child and field lines nest in it
// An asset's name is the last path segment of its key without extension unless `name = ` says.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using Object = UnityEngine.Object;

namespace StandIn
{
    /// <summary>A placeholder file that cannot be read: the message names the file, line and reason.</summary>
    public sealed class PlaceholderException : Exception
    {
        public string File { get; }
        public int Line { get; }
        public PlaceholderException(string file, int line, string reason) : base($"{file}:{line}: {reason}")
        {
            File = file;
            Line = line;
        }
    }

    /// <summary>The assets of one placeholder file, found by key (case-insensitive).</summary>
    public sealed class PlaceholderFile
    {
        internal readonly Dictionary<string, List<Object>> byKey = new Dictionary<string, List<Object>>(StringComparer.OrdinalIgnoreCase);
        internal readonly List<(string key, Object asset)> entries = new List<(string, Object)>();

        public string Path { get; }
        internal PlaceholderFile(string path) { Path = path; }

        /// <summary>The assets in file order.</summary>
        public Object[] Assets => entries.Select(e => e.asset).Distinct().ToArray();
        /// <summary>Every key with its asset, aliases included, in file order.</summary>
        public IReadOnlyList<(string key, Object asset)> Entries => entries;

        internal void Add(string key, Object asset)
        {
            key = AssetDatabase.NormalizeKey(key);
            if (!byKey.TryGetValue(key, out var list)) byKey[key] = list = new List<Object>();
            list.Add(asset);
            entries.Add((key, asset));
        }

        public T Find<T>(string key) => (T)(object)Find(typeof(T), key);
        /// <summary>The asset with the key whose type fits; a prefab gives its root component of a
        /// component type. Null when the file has no such key.</summary>
        public Object Find(Type type, string key)
        {
            if (key == null || !byKey.TryGetValue(AssetDatabase.NormalizeKey(key), out var list)) return null;
            return AssetDatabase.Pick(list, type);
        }
        public T[] FindAll<T>() => FindAll(typeof(T)).Cast<T>().ToArray();
        public Object[] FindAll(Type type) => Assets.Where(type.IsInstanceOfType).ToArray();
    }

    /// <summary>The registry of game assets (keys are paths or GUID-like addresses, case-insensitive).
    /// The game stand-in loads its game-assets file into it at boot; Resources.Load and Addressables
    /// look keys up in it. Files loaded later take precedence for a key they share.</summary>
    public static class AssetDatabase
    {
        static readonly List<(string key, Object asset)> entries = new List<(string, Object)>();
        static readonly Dictionary<string, PlaceholderFile> files = new Dictionary<string, PlaceholderFile>(StringComparer.Ordinal);

        internal static string NormalizeKey(string key) => key.Trim().Replace('\\', '/');

        /// <summary>Reads a placeholder file and registers its keys. A file already loaded is not read again.</summary>
        public static PlaceholderFile LoadFile(string path)
        {
            string full = System.IO.Path.GetFullPath(path);
            if (files.TryGetValue(full, out var loaded)) return loaded;
            PlaceholderFile file = PlaceholderAssets.Read(full);
            files[full] = file;
            foreach (var e in file.entries) entries.Add(e);
            return file;
        }

        /// <summary>Registers one asset under a key (for assets made in code).</summary>
        public static void Add(string key, Object asset)
        {
            if (key == null) throw new ArgumentNullException(nameof(key));
            if (asset == null) throw new ArgumentNullException(nameof(asset));
            entries.Add((NormalizeKey(key), asset));
        }

        public static T Find<T>(string key) => (T)(object)Find(typeof(T), key);
        /// <summary>The newest registered asset with the key whose type fits (a prefab gives its root
        /// component of a component type); null when no asset has the key.</summary>
        public static Object Find(Type type, string key)
        {
            if (key == null) return null;
            key = NormalizeKey(key);
            var list = new List<Object>();
            for (int i = entries.Count - 1; i >= 0; i--)
            {
                if (string.Equals(entries[i].key, key, StringComparison.OrdinalIgnoreCase)) list.Add(entries[i].asset);
            }
            return Pick(list, type);
        }

        /// <summary>The registered assets of the type whose key is the path or lies under the folder
        /// path (every one of the type for an empty path).</summary>
        public static T[] FindAll<T>(string path = "") => FindAll(typeof(T), path).Cast<T>().ToArray();

        public static Object[] FindAll(Type type, string path)
        {
            string folder = NormalizeKey(path ?? "").TrimEnd('/');
            var result = new List<Object>();
            foreach (var (key, asset) in entries)
            {
                bool inside = folder.Length == 0 || string.Equals(key, folder, StringComparison.OrdinalIgnoreCase)
                    || key.StartsWith(folder + "/", StringComparison.OrdinalIgnoreCase);
                if (!inside || !asset) continue;
                Object fit = Pick(new List<Object> { asset }, type);
                if (fit != null && !result.Contains(fit)) result.Add(fit);
            }
            return result.ToArray();
        }

        /// <summary>Forgets every registered asset and file.</summary>
        public static void Clear()
        {
            entries.Clear();
            files.Clear();
        }

        internal static Object Pick(List<Object> candidates, Type type)
        {
            foreach (Object o in candidates) if (o && type.IsInstanceOfType(o)) return o;
            if (typeof(Component).IsAssignableFrom(type) || type.IsInterface)
            {
                foreach (Object o in candidates)
                {
                    if (o is GameObject go && go && go.GetComponent(type) is Component c) return c;
                }
            }
            return null;
        }
    }

    /// <summary>The placeholder file reader.</summary>
    public static class PlaceholderAssets
    {
        public static PlaceholderFile Read(string path)
        {
            if (!File.Exists(path)) throw new PlaceholderException(path, 0, "file not found");
            return Parse(File.ReadAllText(path), path);
        }

        public static PlaceholderFile Parse(string text, string fileName) => new Reader(fileName).Run(text);

        // ---------------------------------------------------------------- type lookup

        static readonly Dictionary<string, List<Type>> typesByName = new Dictionary<string, List<Type>>(StringComparer.Ordinal);
        static readonly HashSet<Assembly> indexed = new HashSet<Assembly>();

        /// <summary>An engine-object type by full or unambiguous short name, in every loaded assembly
        /// (looked up when a file is read, so assemblies loaded later are seen).</summary>
        internal static Type FindType(string name, Func<string, Exception> fail)
        {
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (a.IsDynamic || !indexed.Add(a)) continue;
                Type[] types;
                try { types = a.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (Type t in types)
                {
                    if (!typeof(Object).IsAssignableFrom(t) || t.Name.Contains("<") || t.IsGenericTypeDefinition) continue;
                    foreach (string n in new[] { t.FullName.Replace('+', '.'), t.Name })
                    {
                        if (!typesByName.TryGetValue(n, out var list)) typesByName[n] = list = new List<Type>();
                        if (!list.Contains(t)) list.Add(t);
                    }
                }
            }
            if (!typesByName.TryGetValue(name, out var found) || found.Count == 0) throw fail($"unknown type '{name}'");
            Type exact = found.FirstOrDefault(t => t.FullName.Replace('+', '.') == name);
            if (exact != null) return exact;
            if (found.Count > 1) throw fail($"type name '{name}' is ambiguous ({string.Join(", ", found.Select(t => t.FullName))}); use the full name");
            return found[0];
        }

        // ---------------------------------------------------------------- blank art

        /// <summary>Missing art (textures, sprites, meshes, shaders, materials, clips): a named blank object.</summary>
        internal static bool IsArt(Type t) =>
            typeof(Texture).IsAssignableFrom(t) || t == typeof(Sprite) || t == typeof(Mesh) || t == typeof(Shader)
            || t == typeof(Material) || t == typeof(RuntimeAnimatorController) || t == typeof(PhysicMaterial);

        internal static Object Blank(Type type, string name)
        {
            Object o;
            if (type == typeof(Shader)) return Shader.Find(name);
            if (type == typeof(Texture) || type == typeof(Texture2D)) o = new Texture2D(1, 1);
            else if (type == typeof(Sprite)) o = Sprite.Create(new Texture2D(1, 1) { name = name }, new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f));
            else if (type == typeof(Material)) o = new Material(Shader.Find("Standard"));
            else if (type == typeof(RenderTexture)) o = new RenderTexture(1, 1, 0);
            else if (typeof(ScriptableObject).IsAssignableFrom(type)) o = (Object)Activator.CreateInstance(type, true);
            else
            {
                ConstructorInfo ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                if (ctor == null || type.IsAbstract) return null;
                o = (Object)ctor.Invoke(null);
            }
            o.name = name;
            return o;
        }

        // ---------------------------------------------------------------- serializer defaults

        /// <summary>What the engine's serializer does for a loaded object: serialized fields of
        /// serializable class types, arrays, lists and strings are never null.</summary>
        public static void FillSerializedDefaults(object target) => FillDefaults(target, 0);

        static void FillDefaults(object target, int depth)
        {
            if (target == null || depth > 7) return;
            foreach (FieldInfo f in Cloner.SerializedFields(target.GetType()))
            {
                Type ft = f.FieldType;
                object value = f.GetValue(target);
                if (value == null)
                {
                    value = DefaultInstance(ft);
                    if (value == null) continue;
                    f.SetValue(target, value);
                    if (!ft.IsArray && !IsList(ft) && ft != typeof(string)) FillDefaults(value, depth + 1);
                }
                else if (ft.IsValueType && !ft.IsPrimitive && !ft.IsEnum && ft.Namespace != "UnityEngine")
                {
                    FillDefaults(value, depth + 1);
                    f.SetValue(target, value);
                }
            }
        }

        static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

        static object NewDefault(Type t)
        {
            object o = DefaultInstance(t);
            if (o != null && !t.IsArray && !IsList(t) && t != typeof(string)) FillDefaults(o, 1);
            return o;
        }

        static object DefaultInstance(Type t)
        {
            if (t == typeof(string)) return "";
            if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
            if (IsList(t)) return Activator.CreateInstance(t);
            if (typeof(Object).IsAssignableFrom(t) || t.IsAbstract || t.IsInterface || t.IsValueType || typeof(Delegate).IsAssignableFrom(t)) return null;
            if (t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null) return null;
            return Activator.CreateInstance(t, true);
        }

        // ---------------------------------------------------------------- the reader

        sealed class Node
        {
            public int line, indent;
            public string kind;      // asset, component, child, alias, field
            public string a, b;      // asset: type, key; component: type; child: name; field: path, value
            public Node parent;
            public readonly List<Node> children = new List<Node>();
            public Object made;      // asset object / GameObject / component
            public GameObject root;  // the prefab this line belongs to
        }

        static readonly Regex pathPattern = new Regex(@"^[A-Za-z_][A-Za-z0-9_]*(\[\d+\])?(\.[A-Za-z_][A-Za-z0-9_]*(\[\d+\])?)*$");

        sealed class Reader
        {
            readonly string file;
            readonly PlaceholderFile result;
            readonly List<Object> created = new List<Object>();
            int currentLine;

            public Reader(string file)
            {
                this.file = file;
                result = new PlaceholderFile(file);
            }

            Exception Fail(string reason) => new PlaceholderException(file, currentLine, reason);
            Exception Fail(Node n, string reason) => new PlaceholderException(file, n.line, reason);

            public PlaceholderFile Run(string text)
            {
                List<Node> assets = ParseLines(text);
                foreach (Node n in assets) Create(n);
                foreach (Node n in assets) Apply(n);
                foreach (Object o in created)
                {
                    // Only objects this file created get this callback. A plain serializable class
                    // held in one of their fields gets no OnAfterDeserialize here, even if it
                    // implements the interface. Unity's serializer calls it on such nested objects
                    // as well.
                    if (o is ISerializationCallbackReceiver r) r.OnAfterDeserialize();
                }
                foreach (Object o in created)
                {
                    if (o is ScriptableObject so)
                    {
                        Engine.SendMessage(so, "Awake");
                        Engine.SendMessage(so, "OnEnable");
                    }
                }
                return result;
            }

            List<Node> ParseLines(string text)
            {
                var roots = new List<Node>();
                var stack = new List<Node>();
                string[] lines = text.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
                for (int i = 0; i < lines.Length; i++)
                {
                    currentLine = i + 1;
                    string raw = lines[i];
                    string trimmed = raw.Trim();
                    if (trimmed.Length == 0 || trimmed.StartsWith("#")) continue;
                    int spaces = 0;
                    while (spaces < raw.Length && raw[spaces] == ' ') spaces++;
                    if (spaces < raw.Length && raw[spaces] == '\t') throw Fail("tab in indentation (use 2 spaces per level)");
                    if (spaces % 2 != 0) throw Fail("indentation is not a multiple of 2 spaces");
                    int indent = spaces / 2;
                    var node = new Node { line = currentLine, indent = indent };
                    ReadLine(node, trimmed);
                    while (stack.Count > indent) stack.RemoveAt(stack.Count - 1);
                    if (indent > stack.Count) throw Fail("indented deeper than the line above allows");
                    if (indent == 0)
                    {
                        if (node.kind != "asset") throw Fail("a top-level line must be 'asset <Type> <key>'");
                        roots.Add(node);
                    }
                    else
                    {
                        Node parent = stack[indent - 1];
                        if (node.kind == "asset") throw Fail("'asset' lines must not be indented");
                        if (parent.kind == "field" || parent.kind == "alias") throw Fail("nothing may be nested under a field or alias line");
                        if ((node.kind == "component" || node.kind == "child") && parent.kind == "component") throw Fail($"'{node.kind}' cannot be nested under a component");
                        if (node.kind == "alias" && (parent.kind != "asset" || indent != 1)) throw Fail("'alias' belongs directly under an asset line");
                        node.parent = parent;
                        parent.children.Add(node);
                    }
                    stack.Add(node);
                }
                return roots;
            }

            void ReadLine(Node node, string line)
            {
                int eq = line.IndexOf('=');
                if (eq > 0 && pathPattern.IsMatch(line.Substring(0, eq).Trim()))
                {
                    node.kind = "field";
                    node.a = line.Substring(0, eq).Trim();
                    node.b = line.Substring(eq + 1).Trim();
                    return;
                }
                int sp = line.IndexOf(' ');
                string word = sp < 0 ? line : line.Substring(0, sp);
                string rest = sp < 0 ? "" : line.Substring(sp + 1).Trim();
                switch (word)
                {
                    case "asset":
                        int sp2 = rest.IndexOf(' ');
                        if (sp2 < 0) throw Fail("expected 'asset <Type> <key>'");
                        node.kind = "asset";
                        node.a = rest.Substring(0, sp2);
                        node.b = Unquote(rest.Substring(sp2 + 1).Trim());
                        break;
                    case "component":
                        if (rest.Length == 0 || rest.Contains(" ")) throw Fail("expected 'component <Type>'");
                        node.kind = "component";
                        node.a = rest;
                        break;
                    case "child":
                        if (rest.Length == 0) throw Fail("expected 'child <name>'");
                        node.kind = "child";
                        node.a = Unquote(rest);
                        break;
                    case "alias":
                        if (rest.Length == 0) throw Fail("expected 'alias <key>'");
                        node.kind = "alias";
                        node.a = Unquote(rest);
                        break;
                    default:
                        throw Fail($"cannot read the line '{line}' (expected asset, component, child, alias or <field> = <value>)");
                }
            }

            // Pass 1: every object of the file exists before any field is set.
            void Create(Node n)
            {
                currentLine = n.line;
                Type type = FindType(n.a, Fail);
                foreach (string key in new[] { n.b }.Concat(n.children.Where(c => c.kind == "alias").Select(c => c.a)))
                {
                    if (result.byKey.TryGetValue(AssetDatabase.NormalizeKey(key), out var same) && same.Any(o => o.GetType() == type))
                        throw Fail($"a {type.Name} with the key '{key}' is already in this file");
                }
                if (typeof(Component).IsAssignableFrom(type)) throw Fail($"'{n.a}' is a component: declare 'asset GameObject <key>' with a 'component {n.a}' line");
                string name = DefaultName(n.b);
                if (type == typeof(GameObject))
                {
                    var go = new GameObject(name, inScene: false);
                    n.made = go;
                    n.root = go;
                    created.Add(go);
                    BuildObject(go, n, go);
                }
                else
                {
                    Object asset = typeof(ScriptableObject).IsAssignableFrom(type) ? (Object)Activator.CreateInstance(type, true) : Blank(type, name);
                    if (asset == null) throw Fail($"cannot make an asset of type '{type.FullName}' (no parameterless constructor)");
                    asset.name = name;
                    FillSerializedDefaults(asset);
                    n.made = asset;
                    created.Add(asset);
                    foreach (Node c in n.children)
                    {
                        if (c.kind == "component" || c.kind == "child") throw Fail(c, $"'{c.kind}' lines belong to a GameObject asset, not to a {type.Name}");
                    }
                }
                result.Add(n.b, n.made);
                foreach (Node c in n.children)
                {
                    if (c.kind == "alias") result.Add(c.a, n.made);
                }
            }

            void BuildObject(GameObject go, Node n, GameObject root)
            {
                foreach (Node c in n.children)
                {
                    currentLine = c.line;
                    c.root = root;
                    if (c.kind == "component")
                    {
                        Type t = FindType(c.a, Fail);
                        if (!typeof(Component).IsAssignableFrom(t)) throw Fail($"'{t.FullName}' is not a component");
                        if (t.IsAbstract) throw Fail($"'{t.FullName}' is abstract");
                        Component comp;
                        if (t == typeof(Transform)) comp = go.transform;
                        else if (t == typeof(RectTransform)) comp = go.transform as RectTransform ?? go.transform.BecomeRect();
                        else
                        {
                            comp = (Component)Activator.CreateInstance(t, true);
                            go.AttachComponent(comp);
                            FillSerializedDefaults(comp);
                            created.Add(comp);
                        }
                        c.made = comp;
                        foreach (Node f in c.children) f.root = root;
                    }
                    else if (c.kind == "child")
                    {
                        var child = new GameObject(c.a, inScene: false);
                        child.transform.AttachTo(go.transform);
                        c.made = child;
                        BuildObject(child, c, root);
                    }
                }
                AddRequiredComponents(go);
            }

            /// <summary>What the editor guarantees: the components a component requires are there.</summary>
            void AddRequiredComponents(GameObject go)
            {
                foreach (Component c in go.components.ToArray())
                {
                    foreach (RequireComponent rc in c.GetType().GetCustomAttributes(typeof(RequireComponent), true))
                    {
                        foreach (Type req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                        {
                            if (req == null || req.IsAbstract || go.GetComponent(req) != null) continue;
                            if (req == typeof(RectTransform)) { go.transform.BecomeRect(); continue; }
                            var comp = (Component)Activator.CreateInstance(req, true);
                            go.AttachComponent(comp);
                            FillSerializedDefaults(comp);
                            created.Add(comp);
                        }
                    }
                }
            }

            // Pass 2: fields, in file order.
            void Apply(Node n)
            {
                foreach (Node c in n.children)
                {
                    currentLine = c.line;
                    switch (c.kind)
                    {
                        case "field":
                            c.root = n.root;
                            SetField(n.made, c);
                            break;
                        case "component":
                        case "child":
                            foreach (Node f in c.children) if (f.kind == "field") f.root = n.root;
                            Apply(c);
                            break;
                    }
                }
            }

            void SetField(Object target, Node f)
            {
                if (target is GameObject go)
                {
                    switch (f.a)
                    {
                        case "active":
                            go.SetActiveSilently((bool)Parse(f.b, typeof(bool), f));
                            return;
                        case "layer":
                            if (int.TryParse(f.b, NumberStyles.Integer, CultureInfo.InvariantCulture, out int layer)) go.layer = layer;
                            else
                            {
                                layer = LayerMask.NameToLayer(Unquote(f.b));
                                if (layer < 0) throw Fail(f, $"unknown layer '{f.b}'");
                                go.layer = layer;
                            }
                            return;
                        case "name":
                        case "tag":
                        case "isStatic":
                            SetPath(go, f);
                            return;
                    }
                    SetPath(go.transform, f);
                    return;
                }
                SetPath(target, f);
            }

            // ------------------------------------------------------------ paths

            void SetPath(object root, Node f)
            {
                var segments = new List<(string name, int index)>();
                foreach (string part in f.a.Split('.'))
                {
                    int br = part.IndexOf('[');
                    if (br < 0) segments.Add((part, -1));
                    else segments.Add((part.Substring(0, br), int.Parse(part.Substring(br + 1, part.Length - br - 2), CultureInfo.InvariantCulture)));
                }
                SetAt(root, segments, 0, f);
            }

            object SetAt(object target, List<(string name, int index)> segs, int i, Node f)
            {
                var (name, index) = segs[i];
                bool last = i == segs.Count - 1;
                // Unity fills an asset only through its serialized fields and never calls property
                // setters. This lookup instead accepts any field, whatever its visibility or
                // serialization attributes, and any property with a getter. A placeholder file can
                // therefore set members that a real asset file cannot hold.
                Member m = Member.Find(target.GetType(), name);
                if (m == null)
                {
                    if (last && index < 0 && target is Material mat && name.StartsWith("_"))
                    {
                        SetShaderProperty(mat, name, f);
                        return target;
                    }
                    throw Fail(f, $"{target.GetType().FullName} has no field or property '{name}'");
                }
                if (index < 0)
                {
                    if (last)
                    {
                        if (!m.CanWrite) throw Fail(f, $"{target.GetType().FullName}.{name} cannot be set");
                        m.Set(target, Parse(f.b, m.Type, f));
                        return target;
                    }
                    object child = m.Get(target) ?? NewInstance(m.Type, f, name);
                    child = SetAt(child, segs, i + 1, f);
                    if (m.CanWrite) m.Set(target, child);
                    return target;
                }
                Type elementType = ElementType(m.Type) ?? throw Fail(f, $"{name} is not an array or list");
                object container = m.Get(target);
                if (container == null) container = m.Type.IsArray ? Array.CreateInstance(elementType, 0) : Activator.CreateInstance(m.Type);
                if (container is Array array && array.Length <= index)
                {
                    Array grown = Array.CreateInstance(elementType, index + 1);
                    Array.Copy(array, grown, array.Length);
                    for (int k = array.Length; k < grown.Length; k++)
                    {
                        if (!elementType.IsValueType) grown.SetValue(NewDefault(elementType), k);
                    }
                    container = grown;
                }
                var list = (IList)container;
                while (list.Count <= index) list.Add(elementType.IsValueType ? Activator.CreateInstance(elementType) : NewDefault(elementType));
                if (last) list[index] = Parse(f.b, elementType, f);
                else
                {
                    object element = list[index] ?? NewInstance(elementType, f, name);
                    list[index] = SetAt(element, segs, i + 1, f);
                }
                if (m.CanWrite) m.Set(target, container);
                else if (!ReferenceEquals(container, m.Get(target))) throw Fail(f, $"{target.GetType().FullName}.{name} cannot be set");
                return target;
            }

            object NewInstance(Type t, Node f, string name)
            {
                if (typeof(Object).IsAssignableFrom(t)) throw Fail(f, $"'{name}' is null: set it to an object before setting its fields");
                if (t.IsValueType) return Activator.CreateInstance(t);
                if (t.IsAbstract || t.IsInterface || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null)
                    throw Fail(f, $"cannot make a {t.FullName} for '{name}'");
                object o = Activator.CreateInstance(t, true);
                FillSerializedDefaults(o);
                return o;
            }

            static Type ElementType(Type t) => t.IsArray ? t.GetElementType() : IsList(t) ? t.GetGenericArguments()[0] : null;

            void SetShaderProperty(Material mat, string name, Node f)
            {
                string v = f.b.Trim();
                if (v.StartsWith("("))
                {
                    float[] n = Numbers(v, f);
                    if (n.Length == 3 || n.Length == 4) mat.SetColor(name, new Color(n[0], n[1], n[2], n.Length == 4 ? n[3] : 1f));
                    else if (n.Length == 2) mat.SetVector(name, new Vector4(n[0], n[1], 0, 0));
                    else throw Fail(f, $"'{v}' is not a colour or vector");
                }
                else if (float.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out float x)) mat.SetFloat(name, x);
                else mat.SetTexture(name, (Texture)Parse(v, typeof(Texture), f));
            }

            // ------------------------------------------------------------ values

            object Parse(string text, Type type, Node f)
            {
                string v = text.Trim();
                if (v == "null" && !type.IsValueType) return null;
                if (typeof(Object).IsAssignableFrom(type) || (type == typeof(object) && (v.StartsWith("@") || v.StartsWith("#"))))
                    return Reference(v, type, f);
                if (type == typeof(string)) return Unquote(v);
                if (type == typeof(object))
                {
                    if (float.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out float fv)) return fv;
                    return Unquote(v);
                }
                Type element = ElementType(type);
                if (element != null)
                {
                    if (!v.StartsWith("[") || !v.EndsWith("]")) throw Fail(f, $"expected a list [a, b, ...] for {Describe(type)}, got '{v}'");
                    List<string> items = Split(v.Substring(1, v.Length - 2), f);
                    if (type.IsArray)
                    {
                        Array a = Array.CreateInstance(element, items.Count);
                        for (int i = 0; i < items.Count; i++) a.SetValue(Parse(items[i], element, f), i);
                        return a;
                    }
                    var list = (IList)Activator.CreateInstance(type);
                    foreach (string item in items) list.Add(Parse(item, element, f));
                    return list;
                }
                if (type.IsEnum) return ParseEnum(v, type, f);
                if (type == typeof(bool))
                {
                    if (v == "true" || v == "True") return true;
                    if (v == "false" || v == "False") return false;
                    throw Fail(f, $"expected true or false, got '{v}'");
                }
                if (type.IsPrimitive || type == typeof(decimal))
                {
                    try { return Convert.ChangeType(double.Parse(v, NumberStyles.Float, CultureInfo.InvariantCulture), type, CultureInfo.InvariantCulture); }
                    catch (Exception) { throw Fail(f, $"expected a number for {Describe(type)}, got '{v}'"); }
                }
                if (type == typeof(Vector2)) { float[] n = Numbers(v, f, 2); return new Vector2(n[0], n[1]); }
                if (type == typeof(Vector3)) { float[] n = Numbers(v, f, 3); return new Vector3(n[0], n[1], n[2]); }
                if (type == typeof(Vector4)) { float[] n = Numbers(v, f, 4); return new Vector4(n[0], n[1], n[2], n[3]); }
                if (type == typeof(Vector2Int)) { float[] n = Numbers(v, f, 2); return new Vector2Int((int)n[0], (int)n[1]); }
                if (type == typeof(Vector3Int)) { float[] n = Numbers(v, f, 3); return new Vector3Int((int)n[0], (int)n[1], (int)n[2]); }
                if (type == typeof(Rect)) { float[] n = Numbers(v, f, 4); return new Rect(n[0], n[1], n[2], n[3]); }
                if (type == typeof(Color))
                {
                    float[] n = Numbers(v, f);
                    if (n.Length != 3 && n.Length != 4) throw Fail(f, $"expected a colour (r, g, b[, a]), got '{v}'");
                    return new Color(n[0], n[1], n[2], n.Length == 4 ? n[3] : 1f);
                }
                if (type == typeof(Color32))
                {
                    float[] n = Numbers(v, f);
                    if (n.Length != 3 && n.Length != 4) throw Fail(f, $"expected a colour (r, g, b[, a]) of bytes, got '{v}'");
                    return new Color32((byte)n[0], (byte)n[1], (byte)n[2], n.Length == 4 ? (byte)n[3] : (byte)255);
                }
                if (type == typeof(Quaternion))
                {
                    float[] n = Numbers(v, f);
                    if (n.Length == 3) return Quaternion.Euler(n[0], n[1], n[2]);
                    if (n.Length == 4) return new Quaternion(n[0], n[1], n[2], n[3]);
                    throw Fail(f, $"expected euler angles (x, y, z) or (x, y, z, w), got '{v}'");
                }
                // A type made from a plain value: an implicit conversion (MinMaxCurve from a float,
                // MinMaxGradient from a colour, LayerMask from an int) or a constructor taking a
                // string (AssetReference from its GUID).
                foreach (MethodInfo op in type.GetMethods(BindingFlags.Public | BindingFlags.Static).Where(m => m.Name == "op_Implicit" && m.ReturnType == type))
                {
                    Type from = op.GetParameters()[0].ParameterType;
                    if (from == type || from == typeof(string)) continue;
                    object value;
                    try { value = Parse(v, from, f); }
                    catch (PlaceholderException) { continue; }
                    return op.Invoke(null, new[] { value });
                }
                ConstructorInfo fromString = type.GetConstructor(new[] { typeof(string) });
                if (fromString != null) return fromString.Invoke(new object[] { Unquote(v) });
                throw Fail(f, $"cannot read '{v}' as {Describe(type)} (set its fields with dotted paths instead)");
            }

            object ParseEnum(string v, Type type, Node f)
            {
                long total = 0;
                foreach (string part in v.Split('|'))
                {
                    string p = part.Trim();
                    if (long.TryParse(p, NumberStyles.Integer, CultureInfo.InvariantCulture, out long n)) { total |= n; continue; }
                    string match = Enum.GetNames(type).FirstOrDefault(x => string.Equals(x, p, StringComparison.OrdinalIgnoreCase));
                    if (match == null) throw Fail(f, $"'{p}' is not a value of {type.FullName} ({string.Join(", ", Enum.GetNames(type))})");
                    total |= Convert.ToInt64(Enum.Parse(type, match), CultureInfo.InvariantCulture);
                }
                return Enum.ToObject(type, total);
            }

            float[] Numbers(string v, Node f, int count = -1)
            {
                if (!v.StartsWith("(") || !v.EndsWith(")")) throw Fail(f, $"expected a tuple (a, b, ...), got '{v}'");
                var parts = v.Substring(1, v.Length - 2).Split(',');
                var n = new float[parts.Length];
                for (int i = 0; i < parts.Length; i++)
                {
                    if (!float.TryParse(parts[i].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out n[i])) throw Fail(f, $"'{parts[i].Trim()}' in '{v}' is not a number");
                }
                if (count >= 0 && n.Length != count) throw Fail(f, $"expected {count} numbers, got '{v}'");
                return n;
            }

            List<string> Split(string inner, Node f)
            {
                var items = new List<string>();
                if (inner.Trim().Length == 0) return items;
                int depth = 0, start = 0;
                bool quoted = false;
                for (int i = 0; i < inner.Length; i++)
                {
                    char c = inner[i];
                    if (c == '"') quoted = !quoted;
                    else if (quoted) continue;
                    else if (c == '(' || c == '[') depth++;
                    else if (c == ')' || c == ']') depth--;
                    else if (c == ',' && depth == 0)
                    {
                        items.Add(inner.Substring(start, i - start).Trim());
                        start = i + 1;
                    }
                }
                if (quoted || depth != 0) throw Fail(f, $"unbalanced brackets or quotes in '[{inner}]'");
                items.Add(inner.Substring(start).Trim());
                return items;
            }

            /// <summary>@key[:Type], #path[:Type], or a name for missing art.</summary>
            object Reference(string v, Type fieldType, Node f)
            {
                if (v.StartsWith("@") || v.StartsWith("#"))
                {
                    string body = v.Substring(1);
                    Type wanted = fieldType == typeof(object) ? typeof(Object) : fieldType;
                    int colon = body.LastIndexOf(':');
                    if (colon >= 0)
                    {
                        Type suffix = FindType(body.Substring(colon + 1).Trim(), r => Fail(f, r));
                        if (!wanted.IsAssignableFrom(suffix)) throw Fail(f, $"{suffix.FullName} does not fit a field of type {fieldType.FullName}");
                        wanted = suffix;
                        body = body.Substring(0, colon);
                    }
                    return v[0] == '@' ? ByKey(Unquote(body.Trim()), wanted, f) : ByPath(body.Trim(), wanted, f);
                }
                string name = Unquote(v);
                if (IsArt(fieldType))
                {
                    Object blank = Blank(fieldType, name);
                    if (blank != null) { created.Add(blank); return blank; }
                }
                throw Fail(f, $"expected @key or #path for a {fieldType.FullName}, got '{v}'");
            }

            Object ByKey(string key, Type wanted, Node f)
            {
                Object found = result.Find(wanted, key);
                if (found == null && !result.byKey.ContainsKey(AssetDatabase.NormalizeKey(key))) found = AssetDatabase.Find(wanted, key);
                if (found != null) return found;
                bool known = result.byKey.ContainsKey(AssetDatabase.NormalizeKey(key)) || AssetDatabase.Find(typeof(Object), key) != null;
                throw Fail(f, known ? $"the asset '{key}' is not a {wanted.FullName} (and has no such component)" : $"no asset with key '{key}' in this file or the game assets");
            }

            Object ByPath(string path, Type wanted, Node f)
            {
                if (f.root == null) throw Fail(f, "#path is only meaningful inside a GameObject asset");
                Transform t = path.Length == 0 ? f.root.transform : f.root.transform.Find(path);
                if (t == null) throw Fail(f, $"no object at '#{path}' in the prefab '{f.root.name}'");
                if (wanted.IsAssignableFrom(typeof(GameObject))) return t.gameObject;
                if (wanted.IsInstanceOfType(t)) return t;
                Component c = t.gameObject.GetComponent(wanted);
                if (c == null) throw Fail(f, $"'#{path}' has no {wanted.FullName}");
                return c;
            }

            static string Describe(Type t) => t.FullName;
        }

        static string Unquote(string s)
        {
            s = s.Trim();
            if (s.Length >= 2 && s[0] == '"' && s[s.Length - 1] == '"') return s.Substring(1, s.Length - 2).Replace("\\\"", "\"");
            return s;
        }

        /// <summary>"prefabs/effects/Foo" and "RoR2/Base/Core/Main Camera.prefab" name "Foo" and "Main Camera".</summary>
        static string DefaultName(string key)
        {
            string last = key.Replace('\\', '/');
            int slash = last.LastIndexOf('/');
            if (slash >= 0) last = last.Substring(slash + 1);
            int dot = last.LastIndexOf('.');
            if (dot > 0 && key.Contains("/")) last = last.Substring(0, dot);
            return last;
        }

        /// <summary>A field or property, found by name on the type or its bases (any visibility).</summary>
        sealed class Member
        {
            FieldInfo fieldInfo;
            PropertyInfo property;
            public Type Type => fieldInfo?.FieldType ?? property.PropertyType;
            public bool CanWrite => fieldInfo != null ? !fieldInfo.IsInitOnly : property.GetSetMethod(true) != null;
            public object Get(object target) => fieldInfo != null ? fieldInfo.GetValue(target) : property.GetValue(target);
            public void Set(object target, object value)
            {
                if (fieldInfo != null) fieldInfo.SetValue(target, value);
                else property.SetValue(target, value);
            }

            const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            public static Member Find(Type type, string name)
            {
                for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                {
                    FieldInfo f = t.GetField(name, Flags);
                    if (f != null) return new Member { fieldInfo = f };
                    PropertyInfo p = t.GetProperty(name, Flags);
                    if (p != null && p.GetIndexParameters().Length == 0 && p.GetGetMethod(true) != null) return new Member { property = p };
                }
                return null;
            }
        }
    }
}
