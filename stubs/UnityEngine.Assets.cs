// Stands in for Unity's asset side: serialized fields (what Instantiate copies), asset files (ScriptableObjects and
// prefabs read from JSON under AssetFiles.Root, shared with the Addressables stand-in) and Resources.Load.
#pragma warning disable SYSLIB0050 // FieldInfo.IsNotSerialized is just what Unity reads
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    // Unity's serialization rules as reflection helpers.
    internal static class Serial
    {
        static readonly Assembly Engine = typeof(Object).Assembly;
        static readonly Dictionary<Type, FieldInfo[]> fields = new();

        internal static bool IsEngineType(Type t) => t.Assembly == Engine;

        internal static object New(Type t)
        {
            try { return Activator.CreateInstance(t, true); }
            catch (MissingMethodException) { return RuntimeHelpers.GetUninitializedObject(t); }
        }

        // Fields a game type serializes: public or [SerializeField]/[SerializeReference], not [NonSerialized]/readonly.
        internal static bool UnitySerialized(FieldInfo f) =>
            !f.IsStatic && !f.IsInitOnly && !f.IsNotSerialized &&
            (f.IsPublic || f.IsDefined(typeof(SerializeField), true) || f.IsDefined(typeof(SerializeReference), true));

        // Fields copied by Instantiate: Unity's rule for game types; for engine stand-in types all but [NonSerialized].
        internal static FieldInfo[] Fields(Type type)
        {
            if (fields.TryGetValue(type, out var fs)) return fs;
            var list = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (IsEngineType(t) ? !f.IsNotSerialized && !f.IsInitOnly : UnitySerialized(f)) list.Add(f);
            return fields[type] = list.ToArray();
        }

        internal static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            foreach (var f in Fields(from.GetType()))
                if (TryCopy(f.GetValue(from), map, 0, out var v)) f.SetValue(to, v);
        }

        internal static bool PlainSerializable(Type t) => t.IsClass && !t.IsAbstract && !IsEngineType(t) && !typeof(Object).IsAssignableFrom(t)
            && t.IsDefined(typeof(SerializableAttribute), false) && !(t.Namespace ?? "").StartsWith("System");

        // Unity never leaves a serialized string, array, list or plain [Serializable] object null.
        internal static void InitDefaults(object o, int depth = 0)
        {
            if (depth > 7) return;
            foreach (var f in Fields(o.GetType()))
            {
                var t = f.FieldType;
                if (IsEngineType(f.DeclaringType) || f.GetValue(o) != null) continue;
                object v = t == typeof(string) ? "" : t.IsArray ? Array.CreateInstance(t.GetElementType(), 0)
                    : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? Activator.CreateInstance(t)
                    : PlainSerializable(t) && !f.IsDefined(typeof(SerializeReference), true) ? New(t) : null;
                if (v == null) continue;
                f.SetValue(o, v);
                if (PlainSerializable(t)) InitDefaults(v, depth + 1);
            }
        }

        // Deep copy of serialized data; references to objects of the copied hierarchy are redirected to their copies.
        // Data Unity would not serialize is left as the fresh instance made it.
        static bool TryCopy(object v, Dictionary<Object, Object> map, int depth, out object result)
        {
            result = v;
            // A struct is copied as a whole, so a list or array inside a serializable struct stays
            // shared with the original, and an Object reference inside it is not redirected to its
            // copy; Unity serializes the struct's fields and gives the clone its own data.
            if (v is null || v is string || v.GetType().IsValueType) return true;
            if (v is Object o) { if (map.TryGetValue(o, out var m)) result = m; return true; }
            if (depth > 10) return false;
            var t = v.GetType();
            if (v is Array a)
            {
                var copy = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) copy.SetValue(TryCopy(a.GetValue(i), map, depth + 1, out var e) ? e : a.GetValue(i), i);
                result = copy;
                return true;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var src = (IList)v;
                var copy = (IList)Activator.CreateInstance(t, src.Count);
                foreach (var item in src) copy.Add(TryCopy(item, map, depth + 1, out var e) ? e : item);
                result = copy;
                return true;
            }
            // Each reference is copied on its own, so two fields sharing one [SerializeReference]
            // object end up with two separate copies; Unity keeps such a shared reference shared
            // within the copied object.
            if (PlainSerializable(t))
            {
                var copy = MemberwiseCloneOf(v);
                foreach (var f in Fields(t))
                    if (TryCopy(f.GetValue(v), map, depth + 1, out var fv)) f.SetValue(copy, fv);
                result = copy;
                return true;
            }
            return false;
        }

        static readonly MethodInfo memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
        static object MemberwiseCloneOf(object v) => memberwiseClone.Invoke(v, null);

        internal static Type ResolveType(string name) =>
            Type.GetType(name) ?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name.Split(',')[0].Trim())).FirstOrDefault(t => t != null)
            ?? throw new JsonSerializationException("Unknown type " + name);
    }

    // JSON members: Unity's serialized fields for game types; the stand-in types keep Newtonsoft's own rules.
    sealed class UnityContractResolver : DefaultContractResolver
    {
        static readonly Type[] Core = { typeof(Object), typeof(GameObject), typeof(Component), typeof(MonoBehaviour), typeof(Transform), typeof(ScriptableObject) };

        protected override List<MemberInfo> GetSerializableMembers(Type type)
        {
            var members = base.GetSerializableMembers(type).Where(m => Serial.IsEngineType(m.DeclaringType) && !Core.Contains(m.DeclaringType)).ToList();
            // Any field that UnitySerialized accepts is read whatever its type, so a Dictionary
            // field in the JSON is filled; Unity does not serialize Dictionary fields and would
            // leave it as constructed.
            for (var t = type; t != null && !Serial.IsEngineType(t) && t != typeof(object); t = t.BaseType)
                members.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Where(Serial.UnitySerialized));
            return members;
        }

        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            var p = base.CreateProperty(member, memberSerialization);
            if (member is FieldInfo f && !f.IsInitOnly) p.Writable = p.Readable = true;
            return p;
        }

        protected override JsonObjectContract CreateObjectContract(Type t)
        {
            var c = base.CreateObjectContract(t);
            if (Serial.IsEngineType(t)) return c;
            if (c.DefaultCreator == null && t.IsClass && !t.IsAbstract) { c.DefaultCreator = () => Serial.New(t); c.DefaultCreatorNonPublic = false; }
            c.OnDeserializedCallbacks.Add((o, _) => Serial.InitDefaults(o));
            return c;
        }
    }

    // A UnityEngine.Object field holds a string key (another asset file; for art types a blank placeholder of that
    // name; inside a prefab "/" or "/Child/Path" for an object of that prefab) or, for a ScriptableObject, the object inline.
    sealed class ObjectRefConverter : JsonConverter
    {
        public override bool CanConvert(Type t) => typeof(Object).IsAssignableFrom(t);
        public override bool CanWrite => false;
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => throw new NotSupportedException();

        public override object ReadJson(JsonReader reader, Type type, object existing, JsonSerializer serializer)
        {
            var tok = JToken.Load(reader);
            if (tok.Type == JTokenType.String) return AssetFiles.Reference((string)tok, type);
            if (tok is not JObject jo) return null;
            var o = (Object)Serial.New(jo["$type"] != null ? Serial.ResolveType((string)jo["$type"]) : type);
            jo.Remove("$type");
            serializer.Populate(jo.CreateReader(), o);
            return o;
        }
    }

    public static class AssetFiles
    {
        public static string Root = Path.Combine(AppContext.BaseDirectory, "Data");
        static readonly Dictionary<string, Object> cache = new();
        internal static readonly JsonSerializer Json = JsonSerializer.Create(new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto,
            ContractResolver = new UnityContractResolver(),
            Converters = { new ObjectRefConverter() },
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
        });

        // Reads <Root>/<key>.json once; a prefab comes back as its root GameObject (or that root's component T).
        public static T Load<T>(string key) where T : Object => Load(key, typeof(T)) as T;

        internal static Object Load(string key, Type type)
        {
            bool prefab = type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type);
            if (!cache.TryGetValue(key, out var o) || !o)
            {
                var path = Path.Combine(Root, key + ".json");
                if (!File.Exists(path)) return null;
                var j = JObject.Parse(File.ReadAllText(path));
                if (prefab)
                {
                    var fields = new List<(JObject, Component)>();
                    var go = BuildPrefab(j, null, key, fields);
                    var outer = building;
                    building = go;
                    try { foreach (var (cj, c) in fields) Json.Populate(cj.CreateReader(), c); }
                    finally { building = outer; }
                    SceneFill.FillReferences(go);
                    o = go;
                }
                else
                {
                    o = (Object)Serial.New(j["$type"] != null ? Serial.ResolveType((string)j["$type"]) : type);
                    o.name = Path.GetFileName(key);
                    cache[key] = o;
                    j.Remove("$type");
                    Json.Populate(j.CreateReader(), o);
                }
            }
            return o is GameObject g && type != typeof(GameObject) && typeof(Component).IsAssignableFrom(type) ? g.GetComponent(type) : o;
        }

        static GameObject building;   // the prefab whose fields are being read ("/path" references point into it)

        static GameObject BuildPrefab(JObject j, Transform parent, string key, List<(JObject, Component)> fields)
        {
            var go = new GameObject((string)j["name"] ?? Path.GetFileName(key ?? "GameObject"), parent is null, null);
            if (key != null) cache[key] = go;
            go.transform.Reparent(parent);
            go.activeSelfRaw = (bool?)j["active"] ?? true;
            go.tag = (string)j["tag"] ?? "Untagged";
            foreach (JObject cj in j["components"] ?? new JArray())
            {
                var type = Serial.ResolveType((string)cj["$type"]);
                cj.Remove("$type");
                var c = typeof(Transform).IsAssignableFrom(type) ? (go.transform.GetType() == type ? go.transform : go.AddComponent(type)) : go.GetComponent(type) ?? go.AddComponent(type);
                fields.Add((cj, c));
            }
            foreach (JObject cj in j["children"] ?? new JArray()) BuildPrefab(cj, go.transform, null, fields);
            return go;
        }

        internal static Object Reference(string key, Type type)
        {
            if (key.StartsWith("/") && building)
            {
                var t = key == "/" ? building.transform : building.transform.Find(key.Substring(1));
                return t is null ? null : type == typeof(GameObject) ? t.gameObject : typeof(Component).IsAssignableFrom(type) ? t.gameObject.GetComponent(type) : null;
            }
            if (typeof(ScriptableObject).IsAssignableFrom(type) || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
                return Load(key, type);
            if (type.IsAbstract) return null;
            var cacheKey = type.FullName + ":" + key;
            if (!cache.TryGetValue(cacheKey, out var art) || !art)
            {
                art = (Object)Serial.New(type);
                art.name = key;
                cache[cacheKey] = art;
            }
            return art;
        }

        internal static void Clear()
        {
            foreach (var o in cache.Values) EngineLoop.DestroyNow(o);
            cache.Clear();
        }
    }

    public static class Resources
    {
        public static T Load<T>(string path) where T : Object => AssetFiles.Load<T>("Resources/" + path);
    }

    public static class SceneFill
    {
        // Gives every serialized GameObject/Component field of the hierarchy's game components that is still null a
        // new child object (named after the field) holding that component, or for a behaviour type one found among the
        // parents (in a prefab a game behaviour found nowhere there stays null). Lists and arrays stay as they are.
        public static void FillReferences(GameObject root) => Fill(root, 0, root.asset);

        static void Fill(GameObject root, int depth, bool prefab)
        {
            if (depth > 3) return;
            foreach (var c in root.GetComponentsInChildren<Component>(true))
                foreach (var f in Serial.Fields(c.GetType()))
                {
                    var t = f.FieldType;
                    if (Serial.IsEngineType(f.DeclaringType) || t.IsAbstract || !(t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t))) continue;
                    if (f.GetValue(c) is Object current && current) continue;
                    // A behaviour above in the hierarchy is the one meant (a back-reference); else a new child.
                    var above = typeof(MonoBehaviour).IsAssignableFrom(t) ? c.transform.parent?.gameObject.FindInParents(t) : null;
                    if (above != null) { f.SetValue(c, above); continue; }
                    if (prefab && typeof(MonoBehaviour).IsAssignableFrom(t) && !Serial.IsEngineType(t)) continue;   // set at run time
                    // Unity leaves an unassigned object reference null and never creates objects
                    // for it. Here the new child stays inactive while it and its own fields are
                    // filled, and is activated only afterwards, with such generated children going
                    // at most four levels deep.
                    var child = new GameObject(f.Name) { activeSelfRaw = false };
                    child.transform.Reparent(c.transform);
                    object value = t == typeof(GameObject) ? child : t == typeof(Transform) ? child.transform : child.GetComponent(t) ?? child.AddComponent(t);
                    f.SetValue(c, value);
                    Fill(child, depth + 1, prefab);
                    child.SetActive(true);
                }
        }
    }
}
