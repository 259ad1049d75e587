/*
 * Hides and reshows the two worn rings of a character mesh by pointing the skinned renderer at an
 * edited copy of the mesh whose triangle list leaves the hidden ring's triangles out. Ring
 * triangle lists are read once per mesh from an embedded binary file and cached statically, and a
 * file that failed is not read again. Release and Restore call Setup first, which finds the
 * renderer whose mesh has ring data; RebuildMesh then refills the edited copy from the untouched
 * original triangles. A released ring is rebuilt as a small standalone mesh that flies off as
 * physics debris, and ShadowRingFade owns and frees that mesh. LateUpdate puts rings back once
 * holds and timers allow, and Init must run before any flash can spawn.
 */
using ShadowTheHedgehog.Modules;
using RoR2;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace ShadowTheHedgehog.Components
{
    // Lets a ring be taken off and put on: releasing flashes, plays the ring
    // sound and drops a trailing copy of the ring mesh, while the worn ring is
    // cut out of an edited copy of the mesh until it is put back.
    // A ring data file per mesh tells which triangles are the two rings.
    // Added to a model by Get and found again there by whatever needs to know
    // whether a ring is gone.

    public class ShadowRings : MonoBehaviour
    {
        /// <summary>
        /// Side indices into the hidden array and the per-side arrays of the ring data; Drop throws
        /// Right toward the body's right and any other value toward its left.
        /// </summary>
        public const int Left = 0;
        public const int Right = 1;

        public const string releaseSound = "Play_shadow_ring_release";
        public const string landSound = "Play_shadow_ring_land";

        /// <summary>
        /// Keyed by the mesh asset, so all instances sharing a mesh read its file once; only
        /// successful loads are stored here.
        /// </summary>
        static readonly Dictionary<Mesh, RingData> ringData = new Dictionary<Mesh, RingData>();
        /// <summary>
        /// File names whose load threw; DataFor returns null for them without reading again, so a
        /// broken file logs its error once.
        /// </summary>
        static readonly HashSet<string> failedFiles = new HashSet<string>();

        /// <summary>
        /// Entries of rings are triangle numbers (triangle t is indices 3t to 3t+2 of the mesh's
        /// triangle list), whereas extensions hold raw vertex indices, three per triangle, which
        /// are appended to the mesh while that ring is hidden.
        /// </summary>
        class RingData
        {
            public int[][] rings;       // per side: the ring's triangle indices
            public int[][] extensions;  // the Inhibitor Ring extension triangles
        }

        /// <summary>
        /// Set by Setup to the cached RingData arrays themselves, shared by every instance using
        /// that mesh, so they must not be written to.
        /// </summary>
        int[][] ringTriangles;
        int[][] extensionTriangles;
        /// <summary>
        /// Null until Init runs, and Flash spawns nothing while it is.
        /// </summary>
        static GameObject flashPrefab;

        /// <summary>
        /// Returns the existing component or adds one, so repeated calls on the same model share
        /// one state; the result is null only for a missing transform.
        /// </summary>
        public static ShadowRings Get(Transform modelTransform)
        {
            if (!modelTransform) return null;
            var rings = modelTransform.GetComponent<ShadowRings>();
            if (!rings) rings = modelTransform.gameObject.AddComponent<ShadowRings>();
            return rings;
        }

        static RingData DataFor(Mesh mesh)
        {
            if (!mesh) return null;
            if (ringData.TryGetValue(mesh, out var cached)) return cached;

            // Only the two known meshes have data files; any other mesh yields null, so Setup goes
            // on to the next renderer.
            string file = mesh == ShadowModel.mesh ? "rings.bin"
                : mesh == ShadowModel.teriosMesh ? "teriosrings.bin"
                : null;
            if (file == null || failedFiles.Contains(file)) return null;

            try
            {
                using (var r = new BinaryReader(ShadowModel.Resource(file)))
                {
                    // Layout: four magic chars, then for each side an Int32 count followed by that
                    // many Int32 triangle numbers; SHR2 then adds, for each side, an Int32
                    // triangle count followed by three Int32 vertex indices per triangle. A short
                    // or malformed file throws and lands in the catch.
                    string magic = new string(r.ReadChars(4));
                    if (magic != "SHR1" && magic != "SHR2") throw new Exception("bad ring data");
                    // Extensions default to empty arrays so SHR1 data needs no null checks in
                    // RebuildMesh.
                    cached = new RingData { rings = new int[2][], extensions = new int[][] { Array.Empty<int>(), Array.Empty<int>() } };
                    for (int side = 0; side < 2; side++)
                    {
                        int count = r.ReadInt32();
                        cached.rings[side] = new int[count];
                        for (int i = 0; i < count; i++) cached.rings[side][i] = r.ReadInt32();
                    }
                    if (magic == "SHR2")
                    {
                        for (int side = 0; side < 2; side++)
                        {
                            // The stored count is in triangles; for example 10 triangles means 30
                            // indices to read.
                            int indexCount = r.ReadInt32() * 3;
                            cached.extensions[side] = new int[indexCount];
                            for (int i = 0; i < indexCount; i++) cached.extensions[side][i] = r.ReadInt32();
                        }
                    }
                }
                ringData[mesh] = cached;
                return cached;
            }
            catch (Exception e)
            {
                Log.Error("[Shadow] could not load the Inhibitor Ring data (" + file + "): " + e);
                failedFiles.Add(file);
                return null;
            }
        }

        // ----- per-instance state -----

        CharacterBody characterBody;
        /// <summary>
        /// The renderer whose sharedMesh had ring data; originalMesh is that mesh, and editedMesh
        /// is this instance's own copy, which it alone creates and destroys.
        /// </summary>
        SkinnedMeshRenderer bodyRenderer;
        Mesh originalMesh;
        Mesh editedMesh;
        /// <summary>
        /// RebuildMesh always filters this untouched list, never the edited copy's current
        /// triangles, so hiding is never applied twice.
        /// </summary>
        int[] originalTriangles;
        readonly bool[] hidden = new bool[2];

        // Other code holds a ring off while it is using the hand; while
        // anything holds it, the ring is not put back automatically.
        public int heldByStates;

        // The ring is not put back automatically before this time.
        public float keepOffUntil;

        /// <summary>
        /// Finds the character body and the ring-bearing renderer on demand and returns whether
        /// ring data is available. It rescans when the renderer is gone or now shows a mesh that is
        /// neither the original nor the edited copy, such as after a model swap.
        /// </summary>
        bool Setup()
        {
            if (!characterBody)
            {
                var model = GetComponent<CharacterModel>();
                characterBody = model ? model.body : GetComponentInParent<CharacterBody>();
            }
            if (!bodyRenderer || !bodyRenderer.sharedMesh || (bodyRenderer.sharedMesh != originalMesh && bodyRenderer.sharedMesh != editedMesh))
            {
                bodyRenderer = null;
                RingData data = null;
                foreach (var renderer in GetComponentsInChildren<SkinnedMeshRenderer>(true))
                {
                    data = DataFor(renderer.sharedMesh);
                    if (data != null) { bodyRenderer = renderer; break; }
                }
                if (!bodyRenderer) return false;
                // A different original mesh makes the old edited copy stale, so it is destroyed
                // and RebuildMesh makes a fresh one from the new mesh.
                if (bodyRenderer.sharedMesh != originalMesh && editedMesh)
                {
                    Destroy(editedMesh);
                    editedMesh = null;
                }
                originalMesh = bodyRenderer.sharedMesh;
                originalTriangles = originalMesh.triangles;
                ringTriangles = data.rings;
                extensionTriangles = data.extensions;
            }
            return ringTriangles != null;
        }

        // ----- API -----

        public bool IsHidden(int side) => hidden[side];

        public void Release(int side)
        {
            // An already hidden ring is ignored, so a repeated Release drops no second copy.
            if (hidden[side] || !Setup()) return;
            // The copy mesh made here is handed to Drop, whose fade component frees it along with
            // the debris.
            var center = RingCenter(side, out var ringMesh);
            hidden[side] = true;
            RebuildMesh();
            Flash(center);
            Util.PlaySound(releaseSound, gameObject);
            // No copy exists when the side has no triangles, and then only the flash and sound
            // play.
            if (ringMesh) Drop(ringMesh, center, side);
        }

        public void Restore(int side, bool flash = true)
        {
            if (!hidden[side]) return;
            // The flag is cleared before Setup so the ring counts as worn even when no renderer
            // can be found.
            hidden[side] = false;
            if (!Setup()) return;
            RebuildMesh();
            if (flash)
            {
                // The copy is built only to find the center and is freed at once.
                Flash(RingCenter(side, out var ringMesh));
                if (ringMesh) Destroy(ringMesh);
                Util.PlaySound(releaseSound, gameObject);
            }
        }

        public void RestoreAll(bool flash = true)
        {
            Restore(Left, flash);
            Restore(Right, flash);
        }

        void RebuildMesh()
        {
            if (!bodyRenderer || originalTriangles == null) return;
            // With both rings worn the renderer goes back to the original mesh; the edited copy is
            // kept for the next release.
            if (!hidden[Left] && !hidden[Right])
            {
                if (bodyRenderer.sharedMesh == editedMesh) bodyRenderer.sharedMesh = originalMesh;
                return;
            }
            if (!editedMesh)
            {
                editedMesh = Instantiate(originalMesh);
                editedMesh.name = originalMesh.name + "_NoRings";
            }
            // Triangle t is skipped if any hidden side lists it; for example with Left hidden and
            // its list {4, 5}, indices 12 through 17 of the original list are left out.
            var drop = new HashSet<int>();
            for (int s = 0; s < 2; s++)
                if (hidden[s]) drop.UnionWith(ringTriangles[s]);

            var kept = new List<int>(originalTriangles.Length);
            for (int t = 0; t < originalTriangles.Length / 3; t++)
            {
                if (drop.Contains(t))
                {
                    continue;
                }
                kept.Add(originalTriangles[t * 3]);
                kept.Add(originalTriangles[t * 3 + 1]);
                kept.Add(originalTriangles[t * 3 + 2]);
            }
            int vertexCount = originalMesh.vertexCount;
            for (int s = 0; s < 2; s++)
            {
                if (!hidden[s] || extensionTriangles == null) continue;
                // A side's extension triangles are added only when every index is below the mesh's
                // vertex count; otherwise that side gets none.
                if (Array.TrueForAll(extensionTriangles[s], index => index < vertexCount))
                    kept.AddRange(extensionTriangles[s]);
            }
            editedMesh.SetTriangles(kept, 0);
            // The renderer is switched only while it shows one of this component's two meshes, so
            // a mesh set by other code is left alone.
            if (bodyRenderer.sharedMesh == originalMesh || bodyRenderer.sharedMesh == editedMesh) bodyRenderer.sharedMesh = editedMesh;
        }

        // The ring's triangles, baked in the current pose, are lifted with their
        // vertices into a small mesh of their own, centred on where the ring
        // sits. The center comes back in world space.
        Vector3 RingCenter(int side, out Mesh copy)
        {
            copy = null;
            // Without setup data the component's own position is returned and no copy is made.
            if (!bodyRenderer || !originalMesh || ringTriangles == null) return transform.position;

            // baked from the original mesh, then the current one is put back
            var baked = new Mesh();
            var currentMesh = bodyRenderer.sharedMesh;
            bodyRenderer.sharedMesh = originalMesh;
            // useScale bakes the renderer's scale into the vertices, so only its position and
            // rotation are applied below to reach world space.
            bodyRenderer.BakeMesh(baked, useScale: true);
            bodyRenderer.sharedMesh = currentMesh;
            var verts = baked.vertices;
            var normals = baked.normals;
            var uvs = originalMesh.uv;
            var tris = ringTriangles[side];

            // gathered into a mesh of its own, sitting where the ring is
            var remap = new Dictionary<int, int>();
            var copyVerts = new List<Vector3>();
            var copyNormals = new List<Vector3>();
            var copyUvs = new List<Vector2>();
            var copyTris = new List<int>();
            var xf = bodyRenderer.transform;
            var sum = Vector3.zero;
            foreach (var t in tris)
                for (int c = 0; c < 3; c++)
                {
                    // Turns each triangle number into its three vertex indices; remap gives each
                    // vertex one slot in the copy, so a vertex shared by several triangles counts
                    // once in the center sum.
                    int i = originalTriangles[t * 3 + c];
                    if (!remap.TryGetValue(i, out int j))
                    {
                        j = copyVerts.Count;
                        remap[i] = j;
                        var p = xf.position + xf.rotation * verts[i];
                        copyVerts.Add(p);
                        copyNormals.Add(xf.rotation * normals[i]);
                        copyUvs.Add(uvs[i]);
                        sum += p;
                    }
                    copyTris.Add(j);
                }
            Destroy(baked);
            // A side with no triangles yields no copy.
            if (copyVerts.Count == 0) return transform.position;
            // The center is the mean of the distinct ring vertices, and subtracting it centres the
            // copy on its own origin; vertices at y = 1, 2 and 3 give a center at y = 2 and local
            // y of -1, 0 and 1.
            var center = sum / copyVerts.Count;
            for (int i = 0; i < copyVerts.Count; i++) copyVerts[i] -= center;
            copy = new Mesh();
            copy.name = "ShadowInhibitorRing";
            copy.SetVertices(copyVerts);
            copy.SetNormals(copyNormals);
            copy.SetUVs(0, copyUvs);
            copy.SetTriangles(copyTris, 0);
            copy.RecalculateBounds();
            return center;
        }

        void Drop(Mesh mesh, Vector3 center, int side)
        {
            // Placed at the center, so the recentred copy appears exactly where the ring sat.
            var ring = new GameObject("ShadowInhibitorRing")
            {
                layer = LayerIndex.debris.intVal,
                transform = { position = center }
            };
            ring.AddComponent<MeshFilter>().sharedMesh = mesh;
            // Shares the body renderer's material, so there is no material to free.
            ring.AddComponent<MeshRenderer>().sharedMaterial = bodyRenderer.sharedMaterial;
            // Each box side is at least 0.05 so a flat or tiny ring still collides.
            ring.AddComponent<BoxCollider>().size = Vector3.Max(mesh.bounds.size, Vector3.one * 0.05f);

            var rb = ring.AddComponent<Rigidbody>();
            rb.mass = 0.3f;
            rb.maxAngularVelocity = 40f;
            var spinSpace = characterBody ? characterBody.transform : transform;
            // For a Right ring the throw is 6 to 8 along the body's right, 5.5 to 7 up and 1.5 to
            // 3 backward; a Left ring mirrors the sideways part.
            var away = side == Right ? spinSpace.right : -spinSpace.right;
            rb.velocity = away * UnityEngine.Random.Range(6f, 8f)
                        + Vector3.up * UnityEngine.Random.Range(5.5f, 7f)
                        - spinSpace.forward * UnityEngine.Random.Range(1.5f, 3f);
            rb.angularVelocity = UnityEngine.Random.insideUnitSphere * 18f;

            var fade = ring.AddComponent<ShadowRingFade>();
            fade.meshToDestroy = mesh;
            AddTrail(ring, mesh.bounds.size.magnitude);
            // The object is removed after four seconds, and ShadowRingFade then frees the mesh.
            Destroy(ring, 4f);
        }

        static void AddTrail(GameObject ring, float ringSize)
        {
            // the spear trail material, shared
            var material = ChaosSpearVisuals.yellowBeamMaterial;
            if (!material) return;
            var trail = ring.AddComponent<TrailRenderer>();
            trail.sharedMaterial = material;
            trail.time = 0.3f;
            trail.minVertexDistance = 0.03f;
            // Width follows ring size: a size of 0.3 gives 0.18, while a size of 1 gives 0.6,
            // clamped to 0.25.
            trail.widthMultiplier = Mathf.Clamp(ringSize * 0.6f, 0.05f, 0.25f);
            trail.widthCurve = AnimationCurve.Linear(0f, 1f, 1f, 0f);
            var gradient = new Gradient();
            // Along its length the trail narrows to nothing and fades from 0.45 alpha to clear.
            gradient.SetKeys(
                new[] { new GradientColorKey(ChaosSpearVisuals.yellowCore, 0f), new GradientColorKey(ChaosSpearVisuals.yellow, 1f) },
                new[] { new GradientAlphaKey(0.45f, 0f), new GradientAlphaKey(0f, 1f) });
            trail.colorGradient = gradient;
            trail.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            trail.receiveShadows = false;
            trail.numCapVertices = 2;
        }

        void Flash(Vector3 position)
        {
            var effect = FlashPrefab();
            // Spawned locally only, so each client that runs Release or Restore shows its own
            // flash.
            if (effect) EffectManager.SpawnEffect(effect, new EffectData { origin = position }, false);
        }

        // Built once (Init) and shared
        public static GameObject FlashPrefab() => flashPrefab;
        /// <summary>
        /// Repeated calls keep the first prefab.
        /// </summary>
        public static void Init() { if (!flashPrefab) flashPrefab = ChaosBulletVisuals.CreateRingFlash("ShadowInhibitorRingFlash"); }

        // A ring that is off is put back once nothing holds it off, its time
        // is up and the body is not Uninhibited
        void LateUpdate()
        {
            if (!(hidden[Left] || hidden[Right])) return;
            // Holds and the timer each block restoring; keepOffUntil is compared with Time.time,
            // so setting it to Time.time + 2 keeps the ring off for two seconds.
            if (heldByStates > 0 || Time.time < keepOffUntil) return;
            // Setup runs here only to find the body for the buff check.
            if (!characterBody) Setup();
            if (characterBody && characterBody.HasBuff(Buffs.uninhibitedBuff)) return;
            RestoreAll(true);
        }

        void OnDestroy()
        {
            // The original mesh is put back before the edited copy is destroyed so the renderer is
            // not left pointing at a destroyed mesh.
            if (bodyRenderer && bodyRenderer.sharedMesh == editedMesh && originalMesh) bodyRenderer.sharedMesh = originalMesh;
            if (editedMesh) Destroy(editedMesh);
        }
    }

    // plays the ring's landing sound when it first hits something and stops
    // its trail; the ring's mesh goes with the ring
    public class ShadowRingFade : MonoBehaviour
    {
        /// <summary>
        /// Set by Drop to the ring's copy mesh, which this component owns.
        /// </summary>
        public Mesh meshToDestroy;
        bool landed;

        void OnCollisionEnter(Collision collision)
        {
            // Only the first contact plays the landing sound and stops the trail; later bounces do
            // nothing.
            if (landed) return;
            landed = true;
            Util.PlaySound(ShadowRings.landSound, gameObject);
            var trail = GetComponent<TrailRenderer>();
            if (trail) trail.emitting = false;
        }

        void OnDestroy()
        {
            if (meshToDestroy) Destroy(meshToDestroy);
        }
    }

}
