// Stand-in for Risk of Rain 2: written from this mod's calls, not the library itself.
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public class EffectData
    {
        public Vector3 origin, start;
        public Quaternion rotation = Quaternion.identity;
        public float scale = 1f;
        public Color32 color = Color.white;
        public GameObject rootObject;
        public short modelChildIndex = -1;
        public EffectData Clone() => (EffectData)MemberwiseClone();
        public Transform ResolveChildLocatorTransformReference()
        {
            if (!rootObject) return null;
            var ml = rootObject.GetComponent<ModelLocator>();
            var cl = ml && ml.modelTransform ? ml.modelTransform.GetComponent<ChildLocator>() : rootObject.GetComponent<ChildLocator>();
            var t = cl ? cl.FindChild(modelChildIndex) : null;
            return t ? t : rootObject.transform;
        }
    }

    public class EffectComponent : MonoBehaviour
    {
        public EffectData effectData;
        public bool applyScale, parentToReferencedTransform = true, positionAtReferencedTransform = true, disregardZScale;
        public string soundName;
        void Start()
        {
            if (!string.IsNullOrEmpty(soundName)) Util.PlaySound(soundName, gameObject);
        }
    }

    public class DestroyOnTimer : MonoBehaviour
    {
        public float duration;
        float age;
        void FixedUpdate() { age += Time.fixedDeltaTime; if (age >= duration) Destroy(gameObject); }
    }

    public class EffectManagerHelper : MonoBehaviour { }

    public class VFXAttributes : MonoBehaviour
    {
        public enum VFXPriority { Low, Medium, Always }
        public enum VFXIntensity { Low, Medium, High }
        public VFXPriority vfxPriority;
        public VFXIntensity vfxIntensity;
        public bool DoNotPool;
    }

    public static class EffectManager
    {
        public static readonly List<GameObject> spawnedEffects = new List<GameObject>();
        /// <summary>
        /// transmit is ignored in this stub, so each effect is created locally with Instantiate and
        /// is neither pooled nor sent to clients, whereas the game's EffectManager sends
        /// transmitted effects over the network.
        /// </summary>
        public static void SpawnEffect(GameObject effectPrefab, EffectData effectData, bool transmit)
        {
            if (!effectPrefab || effectData == null) return;
            var go = Object.Instantiate(effectPrefab, effectData.origin, effectData.rotation);
            var ec = go.GetComponent<EffectComponent>();
            if (ec)
            {
                ec.effectData = effectData.Clone();
                if (ec.applyScale) go.transform.localScale = new Vector3(effectData.scale, effectData.scale, ec.disregardZScale ? go.transform.localScale.z : effectData.scale);
                if (effectData.rootObject && ec.parentToReferencedTransform) go.transform.SetParent(effectData.rootObject.transform, true);
            }
            spawnedEffects.RemoveAll(e => !e);
            spawnedEffects.Add(go);
        }
        public static void SimpleEffect(GameObject effectPrefab, Vector3 position, Quaternion rotation, bool transmit)
            => SpawnEffect(effectPrefab, new EffectData { origin = position, rotation = rotation }, transmit);
        public static void SimpleMuzzleFlash(GameObject effectPrefab, GameObject obj, string muzzleName, bool transmit)
        {
            if (!obj) return;
            var ml = obj.GetComponent<ModelLocator>();
            var cl = ml && ml.modelTransform ? ml.modelTransform.GetComponent<ChildLocator>() : null;
            Transform t = cl ? cl.FindChild(muzzleName) : null;
            int idx = cl ? cl.FindChildIndex(muzzleName) : -1;
            var data = new EffectData { origin = t ? t.position : obj.transform.position, rotation = t ? t.rotation : obj.transform.rotation, rootObject = obj, modelChildIndex = (short)idx };
            SpawnEffect(effectPrefab, data, transmit);
        }
    }

    public class TemporaryVisualEffect : MonoBehaviour
    {
        public enum VisualState { Enter, Exit }
        public VisualState visualState;
        public float radius = 1f;
        public Transform parentTransform;
        public HealthComponent healthComponent;
        void Update()
        {
            if (parentTransform) transform.position = parentTransform.position;
            if (visualState == VisualState.Exit || healthComponent && !healthComponent.alive || !parentTransform) Destroy(gameObject);
        }
    }

    public class TemporaryOverlayInstance
    {
        public Material originalMaterial;
        public CharacterModel inspectorCharacterModel;
        public bool destroyComponentOnEnd, destroyObjectOnEnd, animateShaderAlpha, transmit = true;
        public float duration = 1f;
        public AnimationCurve alphaCurve;
        public GameObject assignedGameObject;
        public bool isActive { get; private set; }
        /// <summary>
        /// No overlay material is drawn or faded in this stub, and only the list bookkeeping and
        /// timed ending take place, whereas in the game the overlay material is rendered on the
        /// character model with alphaCurve driving its alpha.
        /// </summary>
        public void Start()
        {
            isActive = true;
            if (inspectorCharacterModel && !inspectorCharacterModel.temporaryOverlays.Contains(this)) inspectorCharacterModel.temporaryOverlays.Add(this);
            if (animateShaderAlpha && duration > 0f) TemporaryOverlayManager.Timed(this, duration);
        }
        public void Destroy()
        {
            isActive = false;
            if (inspectorCharacterModel) inspectorCharacterModel.temporaryOverlays.Remove(this);
            if (destroyObjectOnEnd && assignedGameObject) Object.Destroy(assignedGameObject);
        }
    }

    public class TemporaryOverlayManager : MonoBehaviour
    {
        static TemporaryOverlayManager runner;
        readonly List<(TemporaryOverlayInstance overlay, float end)> timed = new List<(TemporaryOverlayInstance, float)>();
        public static TemporaryOverlayInstance AddOverlay(GameObject assignedObject) => new TemporaryOverlayInstance { assignedGameObject = assignedObject };
        internal static void Timed(TemporaryOverlayInstance o, float duration)
        {
            if (!runner) { var go = new GameObject("TemporaryOverlayManager"); Object.DontDestroyOnLoad(go); runner = go.AddComponent<TemporaryOverlayManager>(); }
            runner.timed.Add((o, Time.time + duration));
        }
        void Update()
        {
            for (int i = timed.Count - 1; i >= 0; i--)
                if (Time.time >= timed[i].end) { var o = timed[i].overlay; timed.RemoveAt(i); if (o.destroyComponentOnEnd || o.destroyObjectOnEnd) o.Destroy(); }
        }
    }

    public class ShakeEmitter : MonoBehaviour
    {
        public Wave wave;
        public float duration, radius;
        public bool scaleShakeRadiusWithLocalScale, amplitudeTimeDecay = true;
        /// <summary>
        /// The emitter in this stub only stores its values and is destroyed after the duration, so
        /// no camera ever shakes, unlike the game's ShakeEmitter.
        /// </summary>
        public static ShakeEmitter CreateSimpleShakeEmitter(Vector3 position, Wave wave, float duration, float radius, bool amplitudeTimeDecay)
        {
            var go = new GameObject("ShakeEmitter");
            go.transform.position = position;
            var s = go.AddComponent<ShakeEmitter>();
            s.wave = wave; s.duration = duration; s.radius = radius; s.amplitudeTimeDecay = amplitudeTimeDecay;
            Object.Destroy(go, duration);
            return s;
        }
    }

    [System.Serializable]
    public struct Wave { public float amplitude, frequency, cycleOffset; }
}
