// Stand-in for Risk of Rain 2: written from this mod's calls, not the library itself.
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace RoR2
{
    public static class LegacyResourcesAPI
    {
        static readonly Dictionary<(Type, string), Object> cache = new Dictionary<(Type, string), Object>();

        /// <summary>
        /// A path with no vanilla prefab here gets a new blank placeholder named after the text
        /// after its last slash, so this stub never returns null for an unknown path, unlike a real
        /// asset lookup.
        /// </summary>
        public static T Load<T>(string path) where T : Object
        {
            if (!cache.TryGetValue((typeof(T), path), out var o) || !o)
            {
                o = typeof(T) == typeof(GameObject) ? VanillaPrefabs.Create(path) : null;
                if (!o) o = StandInPlaceholders.Create(typeof(T), path.Substring(path.LastIndexOf('/') + 1));
                cache[(typeof(T), path)] = o;
            }
            return o as T;
        }
    }

    static class StandInPlaceholders
    {
        internal static Sprite BlankSprite(string name)
        {
            var s = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f));
            s.name = name;
            return s;
        }

        internal static Object Create(Type t, string name)
        {
            Object o;
            if (t == typeof(GameObject))
            {
                var go = new GameObject(name);
                go.transform.SetParent(EngineLoop.AssetRoot.transform, false);
                return go;
            }
            if (typeof(ScriptableObject).IsAssignableFrom(t)) o = ScriptableObject.CreateInstance(t);
            else if (t == typeof(Sprite)) return BlankSprite(name);
            else if (t == typeof(Texture) || t == typeof(Texture2D)) o = new Texture2D(1, 1);
            else if (t == typeof(Material)) o = new Material(Shader.Find("Standard"));
            else o = (Object)Activator.CreateInstance(t, true);
            o.name = name;
            if (o is BuffDef b) b.iconSprite = BlankSprite(name);
            return o;
        }
    }
}
