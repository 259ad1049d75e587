// Stand-in for Risk of Rain 2: written from this mod's calls, not the library itself.
using UnityEngine;

namespace RoR2
{
    public class Indicator
    {
        public readonly GameObject owner;
        public GameObject visualizerPrefab;
        public GameObject visualizerInstance { get; private set; }
        public bool hasVisualizer => visualizerInstance;
        Transform _target;
        bool _active;
        public Indicator(GameObject owner, GameObject visualizerPrefab) { this.owner = owner; this.visualizerPrefab = visualizerPrefab; }
        public Transform targetTransform
        {
            get => _target;
            set { _target = value; Sync(); }
        }
        public bool active
        {
            get => _active;
            set { _active = value; Sync(); }
        }
        void Sync()
        {
            if (_active && !visualizerInstance && visualizerPrefab) visualizerInstance = Object.Instantiate(visualizerPrefab);
            else if (!_active && visualizerInstance) { Object.Destroy(visualizerInstance); visualizerInstance = null; }
            if (visualizerInstance)
            {
                visualizerInstance.SetActive(_target);
                // The visualizer is moved only when active or targetTransform is set, so it does
                // not follow a moving target as the game's indicators do.
                if (_target) visualizerInstance.transform.position = _target.position;
            }
        }
    }

    public class BurnEffectController : MonoBehaviour
    {
        public class EffectParams
        {
            public Material overlayMaterial;
            public GameObject fireEffectPrefab;
            public string startSound, stopSound;
        }
        /// <summary>
        /// The fire prefab is an empty placeholder object, and no overlay material is set or
        /// applied, unlike the game's burn effect.
        /// </summary>
        public static EffectParams normalEffect = new EffectParams { fireEffectPrefab = Placeholder("FireEffect"), startSound = "Play_item_proc_igniteOnKill_Loop", stopSound = "Stop_item_proc_igniteOnKill_Loop" };
        static GameObject Placeholder(string name) { var go = new GameObject(name); go.transform.SetParent(EngineLoop.AssetRoot.transform, false); return go; }
        public EffectParams effectType = normalEffect;
        public GameObject target;
        GameObject fire;
        void Start()
        {
            if (effectType == null) return;
            if (!string.IsNullOrEmpty(effectType.startSound)) Util.PlaySound(effectType.startSound, gameObject);
            if (effectType.fireEffectPrefab && target) fire = Instantiate(effectType.fireEffectPrefab, target.transform.position, Quaternion.identity, target.transform);
        }
        void OnDestroy()
        {
            if (fire) Destroy(fire);
            if (effectType != null && !string.IsNullOrEmpty(effectType.stopSound)) Util.PlaySound(effectType.stopSound, gameObject);
        }
    }
}
