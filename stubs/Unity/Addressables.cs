// Stand-in for UnityEngine.AddressableAssets: written from this mod's calls, not the library itself.
using System;
using System.Collections.Generic;
using UnityEngine.ResourceManagement.AsyncOperations;
namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public struct AsyncOperationHandle<T>
    {
        public T Result { get; internal set; }
        public T WaitForCompletion() => Result;
    }
}
namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        static readonly Dictionary<(string, Type), Object> cache = new Dictionary<(string, Type), Object>();
        /// <summary>
        /// No asset is read: each key gets a placeholder built at once, so the handle is already
        /// complete, unlike Unity Addressables, which loads the real asset asynchronously.
        /// </summary>
        public static AsyncOperationHandle<T> LoadAssetAsync<T>(object key) where T : Object => new AsyncOperationHandle<T> { Result = (T)Load(key as string ?? key?.ToString(), typeof(T)) };

        static Object Load(string key, Type t)
        {
            if (string.IsNullOrEmpty(key)) throw new ArgumentException("invalid key");
            if (cache.TryGetValue((key, t), out var o) && o) return o;
            return cache[(key, t)] = Placeholder(key, t);
        }

        internal static Object Placeholder(string key, Type t)
        {
            string n = key.Substring(key.LastIndexOf('/') + 1);
            int dot = n.LastIndexOf('.'); if (dot > 0) n = n.Substring(0, dot);
            if (t == typeof(GameObject))
            {
                var vp = Type.GetType("RoR2.VanillaPrefabs")?.GetMethod("Create", new[] { typeof(string) });
                if (vp?.Invoke(null, new object[] { key }) is GameObject v && v) return v;
                var g = new GameObject(n);
                g.transform.SetParent(EngineLoop.AssetRoot.transform, false);
                return g;
            }
            Object o;
            if (typeof(ScriptableObject).IsAssignableFrom(t)) o = ScriptableObject.CreateInstance(t);
            else if (t == typeof(Material)) o = new Material(Shader.Find("Standard"));
            else if (t == typeof(Texture) || t == typeof(Texture2D)) o = new Texture2D(4, 4);
            else if (t == typeof(Sprite)) o = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));
            else if (t == typeof(Shader)) return Shader.Find(n);
            else o = (Object)Activator.CreateInstance(t, true);
            o.name = n;
            return o;
        }
    }
}
