// Stand-in for Unity (UnityEngine.AssetBundle): written from this mod's calls, not the library itself.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        readonly Dictionary<(Type, string), Object> assets = new Dictionary<(Type, string), Object>();

        /// <summary>
        /// The stream's contents are ignored and an empty bundle comes back, unlike Unity, which
        /// parses the stream into a bundle.
        /// </summary>
        public static AssetBundle LoadFromStream(Stream stream) => stream != null && stream.CanRead ? new AssetBundle() : null;

        public T LoadAsset<T>(string name) where T : Object => (T)LoadAsset(name, typeof(T));

        public Object LoadAsset(string name, Type type)
        {
            if (assets.TryGetValue((type, name), out var o) && o) return o;
            // A name the bundle lacks gets a generated placeholder here, unlike Unity, which
            // returns null.
            o = RoR2.StandInPlaceholders.Create(type, name);
            if (o is GameObject go)
            {
                go.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = name };
                go.AddComponent<MeshRenderer>();
                go.AddComponent<Animator>();
                go.AddComponent<RoR2.ChildLocator>().createMissingChildren = true;
                go.AddComponent<PlaceholderModelShape>();
            }
            return assets[(type, name)] = o;
        }

        internal class PlaceholderModelShape : MonoBehaviour
        {
            void Awake()
            {
                foreach (var p in GetComponent<RoR2.ChildLocator>().transformPairs) if (p.transform) ShapePlaceholderChild(p.transform);
            }
        }

        internal static void ShapePlaceholderChild(Transform t)
        {
            if (!t.name.EndsWith("Hitbox")) return;
            bool ball = t.name.Contains("Ball");
            t.localPosition = ball ? new Vector3(0f, 1f, 0f) : new Vector3(0f, 1f, 1.5f);
            t.localScale = ball ? Vector3.one * (t.name.StartsWith("Large") ? 5f : 3f) : new Vector3(3f, 3f, 3.5f);
        }

        // A blank placeholder has no sub-assets beyond itself.
        public T[] LoadAssetWithSubAssets<T>(string name) where T : Object => new[] { LoadAsset<T>(name) };
    }
}
