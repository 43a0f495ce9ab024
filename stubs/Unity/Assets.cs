// Stand-in for UnityEngine's AssetBundle and Addressables (not the real engine): reads the placeholder text bundle of the team contract.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using StandIn;

namespace UnityEngine
{
    public partial class AssetBundle : Object
    {
        readonly Dictionary<string, Object> assets = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        static Dictionary<string, Type> types;

        /// <summary>
        /// Reads a line-based text file of entries instead of a binary bundle as Unity does; as in
        /// Unity, a missing file logs an error and gives null.
        /// </summary>
        public static AssetBundle LoadFromFile(string path)
        {
            if (!File.Exists(path)) { Debug.LogError("Unable to open archive file: " + path); return null; }
            var b = new AssetBundle { objName = Path.GetFileName(path) };
            GameObject prefab = null;
            int n = 0;
            foreach (var raw in File.ReadAllLines(path))
            {
                n++;
                var line = raw.Split('#')[0].Trim();
                if (line.Length == 0) continue;
                var parts = line.Split(new[] { '|' }, 2);
                var head = parts[0].Trim().Split(new[] { ' ', '\t' }, 2, StringSplitOptions.RemoveEmptyEntries);
                string kind = head[0], name = head.Length > 1 ? head[1].Trim() : "";
                var rest = parts.Length > 1 ? parts[1].Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries) : new string[0];
                switch (kind)
                {
                    case "material":
                        var m = new Material(Shader.Find("Standard")) { name = name };
                        foreach (var p in rest) m.Declare(p);
                        b.assets[name] = m; break;
                    case "texture": b.assets[name] = new Texture2D(1, 1) { name = name }; break;
                    case "sprite": b.assets[name] = Sprite.Blank(name); break;
                    case "prefab":
                        prefab = new GameObject(name);
                        Engine.MarkPrefab(prefab);
                        b.assets[name] = prefab;
                        AddAll(prefab, rest, path, n);
                        break;
                    case "child":
                        if (prefab == null) { Debug.LogWarning($"{path}:{n}: child before prefab"); break; }
                        Transform t = prefab.transform;
                        foreach (var seg in name.Split('/'))
                        {
                            var next = t.Find(seg);
                            if (next == null) { next = new GameObject(seg).transform; next.SetParent(t, false); }
                            t = next;
                        }
                        AddAll(t.gameObject, rest, path, n);
                        var loc = prefab.GetComponent(Lookup("ChildLocator") ?? typeof(Transform));
                        loc?.GetType().GetMethod("Add", new[] { typeof(string), typeof(Transform) })?.Invoke(loc, new object[] { t.name, t });
                        break;
                    case "layers":
                        var an = prefab ? prefab.GetComponentInChildren<Animator>(true) : null;
                        if (an) an.layerNames = name.Split(';').Select(s => s.Trim()).ToArray();
                        break;
                    default: Debug.LogWarning($"{path}:{n}: unknown entry '{kind}'"); break;
                }
            }
            return b;
        }

        static Type Lookup(string name)
        {
            if (types == null)
            {
                types = new Dictionary<string, Type>();
                foreach (var t in typeof(Engine).Assembly.GetTypes().Where(t => typeof(Component).IsAssignableFrom(t)).OrderBy(t => t.Namespace == "UnityEngine" ? 0 : 1))
                {
                    if (!types.ContainsKey(t.Name)) types[t.Name] = t;
                    types[t.FullName] = t;
                }
            }
            return types.TryGetValue(name, out var r) ? r : null;
        }

        static void AddAll(GameObject g, string[] words, string path, int n)
        {
            foreach (var w in words)
            {
                if (w.StartsWith("pos=")) g.transform.localPosition = Vec(w.Substring(4));
                else if (w.StartsWith("scale=")) g.transform.localScale = Vec(w.Substring(6));
                else
                {
                    var t = Lookup(w);
                    if (t == null) Debug.LogWarning($"{path}:{n}: unknown component '{w}'");
                    else if (g.GetComponent(t) == null) g.AddComponent(t);
                }
            }
        }

        static Vector3 Vec(string s)
        {
            var f = s.Split(',').Select(x => float.Parse(x, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
            return new Vector3(f[0], f.Length > 1 ? f[1] : f[0], f.Length > 2 ? f[2] : f[0]);
        }

        public T LoadAsset<T>(string name) where T : Object => LoadAsset(name, typeof(T)) as T;
        public Object LoadAsset(string name, Type type)
        {
            if (name == null) return null;
            if (!assets.TryGetValue(name, out var a)) assets.TryGetValue(Path.GetFileNameWithoutExtension(name), out a);
            if (a is GameObject g && typeof(Component).IsAssignableFrom(type)) return g.GetComponent(type);
            return a != null && type.IsInstanceOfType(a) ? a : null;
        }
        /// <summary>
        /// Gives the names as they were declared in the file, whereas Unity returns lowercase asset
        /// paths.
        /// </summary>
        public string[] GetAllAssetNames() => assets.Keys.ToArray();
        public bool Contains(string name) => assets.ContainsKey(name) || assets.ContainsKey(Path.GetFileNameWithoutExtension(name));
    }
}

namespace UnityEngine.AddressableAssets
{
    public static partial class Addressables
    {
    }
}
