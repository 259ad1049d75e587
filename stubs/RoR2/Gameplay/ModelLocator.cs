// Stand-in for Risk of Rain 2: written from this mod's calls, not the library itself.
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public class ModelLocator : MonoBehaviour
    {
        public Transform _modelTransform;
        public Transform modelTransform { get => _modelTransform; set => _modelTransform = value; }
        public Transform modelBaseTransform;
        public bool normalizeToFloor;
    }

    public enum VisibilityLevel { Invisible, Cloaked, Revealed, Visible }

    public class CharacterModel : MonoBehaviour
    {
        [System.Serializable]
        public struct RendererInfo
        {
            public Renderer renderer;
            public Material defaultMaterial;
            public UnityEngine.Rendering.ShadowCastingMode defaultShadowCastingMode;
            public bool ignoreOverlays;
        }
        public CharacterBody body;
        public RendererInfo[] baseRendererInfos = new RendererInfo[0];
        public ItemDisplayRuleSet itemDisplayRuleSet;
        public VisibilityLevel visibility = VisibilityLevel.Visible;
        public int invisibilityCount;
        internal readonly List<TemporaryOverlayInstance> temporaryOverlays = new List<TemporaryOverlayInstance>();
    }

    public class ChildLocator : MonoBehaviour
    {
        [System.Serializable]
        public struct NameTransformPair { public string name; public Transform transform; }
        public NameTransformPair[] transformPairs = new NameTransformPair[0];
        public bool createMissingChildren;
        public int FindChildIndex(string childName)
        {
            if (transformPairs == null) return -1;
            for (int i = 0; i < transformPairs.Length; i++) if (transformPairs[i].name == childName) return i;
            return -1;
        }
        public Transform FindChild(int childIndex) => transformPairs != null && childIndex >= 0 && childIndex < transformPairs.Length ? transformPairs[childIndex].transform : null;
        public Transform FindChild(string childName)
        {
            int i = FindChildIndex(childName);
            if (i >= 0 && transformPairs[i].transform) return transformPairs[i].transform;
            // With createMissingChildren set, an unknown name gets a new empty child added to
            // transformPairs; the game's ChildLocator just returns null for an unknown name.
            if (!createMissingChildren || string.IsNullOrEmpty(childName)) return null;
            var t = new GameObject(childName).transform;
            t.SetParent(transform, false);
            if (i >= 0) { transformPairs[i].transform = t; return t; }
            var list = new List<NameTransformPair>(transformPairs ?? new NameTransformPair[0]) { new NameTransformPair { name = childName, transform = t } };
            transformPairs = list.ToArray();
            return t;
        }
    }

    public class SfxLocator : MonoBehaviour
    {
        public string deathSound, jumpSound;
    }

    public struct CharacterCameraParamsData
    {
        public float minPitch, maxPitch, wallCushion, pivotVerticalOffset;
        public Vector3 idealLocalCameraPos;
    }

    public class CameraTargetParams : MonoBehaviour
    {
        public struct CameraParamsOverrideRequest { public CharacterCameraParamsData cameraParamsData; public float priority; }
        public struct CameraParamsOverrideHandle { internal int id; }
        public Transform cameraPivotTransform;
        readonly Dictionary<int, CameraParamsOverrideRequest> overrides = new Dictionary<int, CameraParamsOverrideRequest>();
        int nextId;
        /// <summary>
        /// Requests are only stored by id: transitionDuration is ignored and no camera reads them,
        /// whereas the game blends these parameters into the player camera.
        /// </summary>
        public CameraParamsOverrideHandle AddParamsOverride(CameraParamsOverrideRequest request, float transitionDuration = 0.2f)
        {
            int id = ++nextId; overrides[id] = request; return new CameraParamsOverrideHandle { id = id };
        }
        public CameraParamsOverrideHandle RemoveParamsOverride(CameraParamsOverrideHandle handle, float transitionDuration = 0.2f)
        {
            overrides.Remove(handle.id); return default;
        }
    }

    public class FootstepHandler : MonoBehaviour
    {
        public string baseFootstepString;
        public string lastFootstepChildName;
        public void Footstep(string childName, GameObject footstepEffect) => global::On.RoR2.FootstepHandler.Run(this, childName, footstepEffect, (s, c, e) => s.FootstepBody(c, e));
        void FootstepBody(string childName, GameObject footstepEffect)
        {
            var cl = GetComponent<ChildLocator>();
            Transform t = cl ? cl.FindChild(childName) : null;
            if (!t) return;
            lastFootstepChildName = childName;
            var body = GetComponentInParent<CharacterBody>();
            if (!string.IsNullOrEmpty(baseFootstepString)) Util.PlaySound(baseFootstepString, body ? body.gameObject : gameObject);
            if (footstepEffect) EffectManager.SimpleEffect(footstepEffect, t.position, Quaternion.identity, false);
        }
    }

    public class CharacterMaster : MonoBehaviour
    {
        public GameObject bodyPrefab;
        CharacterBody body;
        /// <summary>
        /// Only instantiates the prefab and links the master; the game's SpawnBody does further
        /// setup of the new body from its master.
        /// </summary>
        public CharacterBody SpawnBody(Vector3 position, Quaternion rotation)
        {
            if (!bodyPrefab) return null;
            var go = Object.Instantiate(bodyPrefab, position, rotation);
            body = go.GetComponent<CharacterBody>();
            if (body) body.master = this;
            return body;
        }
    }
}
