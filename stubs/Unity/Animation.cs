// Stand-in for UnityEngine: written from this mod's calls, not the library itself.
using System.Collections.Generic;
namespace UnityEngine
{
    public class AnimationClip : Object { public float length = 1; }
    public class RuntimeAnimatorController : Object { public AnimationClip[] animationClips = new AnimationClip[0]; }
    public class Avatar : Object { }
    public enum AnimatorUpdateMode { Normal, AnimatePhysics, UnscaledTime }
    public enum AnimatorCullingMode { AlwaysAnimate, CullUpdateTransforms, CullCompletely }
    public struct AnimatorClipInfo { public AnimationClip clip; public float weight; }
    public struct AnimatorStateInfo
    {
        internal string stateName;
        public int fullPathHash, shortNameHash;
        public float normalizedTime, length, speed;
    }
    public struct AnimatorTransitionInfo { public float normalizedTime; }

    public class Animator : Behaviour
    {
        public RuntimeAnimatorController runtimeAnimatorController;
        public Avatar avatar;
        public float speed = 1;
        public AnimatorUpdateMode updateMode;
        public AnimatorCullingMode cullingMode;
        readonly Dictionary<int, object> parameters = new Dictionary<int, object>();
        readonly List<string> layers = new List<string> { "Base Layer" };
        readonly Dictionary<int, (string name, int hash, float start, float time)> states = new Dictionary<int, (string, int, float, float)>();
        public static int StringToHash(string s) { unchecked { int h = (int)2166136261; foreach (char c in s) h = (h ^ c) * 16777619; return h; } }
        T Get<T>(int id) => parameters.TryGetValue(id, out var v) && v is T t ? t : default;
        public void SetFloat(string n, float v) => parameters[StringToHash(n)] = v;
        public void SetFloat(int id, float v) => parameters[id] = v;
        /// <summary>
        /// The damping overload sets the value at once and ignores dampTime and deltaTime, while
        /// Unity moves the parameter toward it over time.
        /// </summary>
        public void SetFloat(string n, float v, float dampTime, float deltaTime) => SetFloat(n, v);
        public void SetBool(string n, bool v) => parameters[StringToHash(n)] = v;
        public void SetBool(int id, bool v) => parameters[id] = v;
        public bool GetBool(string n) => Get<bool>(StringToHash(n));
        public bool GetBool(int id) => Get<bool>(id);
        public int layerCount => layers.Count;
        /// <summary>
        /// An unknown name adds a new layer and returns its index, where Unity returns -1.
        /// </summary>
        public int GetLayerIndex(string n) { int i = layers.IndexOf(n); if (i < 0) { layers.Add(n); i = layers.Count - 1; } return i; }
        public float GetLayerWeight(int l) => l == 0 ? 1 : 0;
        void Record(string n, int hash, int layer, float t) { if (layer < 0) layer = 0; while (layer >= layers.Count) layers.Add("Layer " + layers.Count); states[layer] = (n, hash, t, Time.time); }
        public void Play(string n, int layer = -1, float normalizedTime = 0) => Record(n, StringToHash(n), layer, normalizedTime);
        public void Play(int hash, int layer = -1, float normalizedTime = 0) => Record(null, hash, layer, normalizedTime);
        /// <summary>
        /// Switches at once from the start, ignoring d and fixedTime, unlike Unity, which blends
        /// over d seconds.
        /// </summary>
        public void CrossFadeInFixedTime(string n, float d, int layer = -1, float fixedTime = 0) => Record(n, StringToHash(n), layer, 0);
        AnimationClip ClipFor(string n)
        {
            if (runtimeAnimatorController == null || n == null) return null;
            foreach (var c in runtimeAnimatorController.animationClips) if (c && (c.name == n || c.name.EndsWith("|" + n))) return c;
            return null;
        }
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer)
        {
            if (!states.TryGetValue(layer, out var s)) return default;
            var clip = ClipFor(s.name); float len = clip ? clip.length : 1;
            return new AnimatorStateInfo { stateName = s.name, fullPathHash = s.hash, shortNameHash = s.hash, length = len, speed = speed, normalizedTime = s.start + (Time.time - s.time) * speed / len };
        }
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layer) => default;
        public AnimatorTransitionInfo GetAnimatorTransitionInfo(int layer) => default;
        /// <summary>
        /// No transition is ever reported, unlike Unity during a cross-fade.
        /// </summary>
        public bool IsInTransition(int layer) => false;
        public void GetCurrentAnimatorClipInfo(int layer, List<AnimatorClipInfo> l)
        {
            l.Clear();
            var c = states.TryGetValue(layer, out var s) ? ClipFor(s.name) : null;
            if (c) l.Add(new AnimatorClipInfo { clip = c, weight = 1 });
        }
        public void GetNextAnimatorClipInfo(int layer, List<AnimatorClipInfo> l) => l.Clear();
        /// <summary>
        /// Does nothing here, while Unity's Animator.Update advances the animator by dt.
        /// </summary>
        public void Update(float dt) { }
    }
}
