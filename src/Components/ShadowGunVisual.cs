/*
 * Loads every gun's mesh, muzzle point and ejection point, plus a palette texture, from one binary
 * resource into static arrays that all instances share, and attaches one gun at a time to the body
 * rig's left-hand bone. The gun's material is copied from the body material and rebuilt when that
 * material changes. Show registers a muzzle transform in the model's ChildLocator. Hide destroys
 * the gun, dissolves it in super form, or throws it as physics debris, either at once or after
 * ShadowGunAim's toss animation ends in ReleaseToss. Each LateUpdate keeps material, visibility
 * and the super-form aura and overlay in step.
 */
using System;
using System.IO;
using R2API;
using RoR2;
using ShadowTheHedgehog.Modules;
using UnityEngine;
using UnityEngine.Rendering;

namespace ShadowTheHedgehog.Components
{
    // Holds Shadow's current gun in his left hand.
    public class ShadowGunVisual : MonoBehaviour
    {
        /// <summary>
        /// Other code that looks up this child name gets the held gun's muzzle transform, or null
        /// after Hide clears it.
        /// </summary>
        public const string muzzleChildName = "ShadowGunMuzzle";
        /// <summary>
        /// Stays null until a load succeeds and is set back to null after a failure, which is what
        /// GunMesh and Show check before indexing.
        /// </summary>
        static Mesh[] meshes;       // [gun index] gun + muzzle armature
        static Vector3[] muzzles;   // [gun index] muzzle tip, local
        static Vector3[] ejects;    // [gun index] ejection port, local
        /// <summary>
        /// Built lazily by CasingMaterial; RefreshMaterial clears both so they are rebuilt from the
        /// new gun material.
        /// </summary>
        static Material casingBrass;
        static Material casingShell;
        /// <summary>
        /// Makes the casing log line appear once per process, not once per shot.
        /// </summary>
        static bool loggedCasing;
        static Texture2D palette;
        /// <summary>
        /// Set once the resource fails to load, so LoadData becomes a no-op for the rest of the
        /// session.
        /// </summary>
        static bool loadFailed;

        /// <summary>
        /// The format is a four-character tag, a gun count, one more int32, then for each gun a
        /// vertex count, a triangle count, positions, normals, UVs, indices and a muzzle point,
        /// plus an ejection point in SHG2. A truncated stream throws inside the loop and lands in
        /// the catch below.
        /// </summary>
        static void LoadData()
        {
            if (meshes != null || loadFailed) return;  // data stays in memory and is shared by every Shadow model
            try
            {
                palette = ShadowModel.LoadTexture("texGuns.png");
                if (palette) palette.filterMode = FilterMode.Point;  // keep the hand-painted pixels crisp
                using (Stream stream = ShadowModel.Resource("guns.bin"))
                using (BinaryReader reader = new BinaryReader(stream))
                {
                    string magic = new string(reader.ReadChars(4));
                    if (magic != "SHG1" && magic != "SHG2") throw new Exception("bad gun data");
                    // Only SHG2 stores an ejection point per gun, so the per-gun record is three
                    // floats longer than in SHG1.
                    bool v2 = magic == "SHG2";
                    int count = reader.ReadInt32();
                    reader.ReadInt32();  // unused header value
                    meshes = new Mesh[count];
                    muzzles = new Vector3[count];
                    ejects = new Vector3[count];
                    for (int g = 0; g < count; g++)
                    {
                        int vertCount = reader.ReadInt32();
                        int triCount = reader.ReadInt32();
                        Vector3[] vertices = new Vector3[vertCount];
                        Vector3[] normals = new Vector3[vertCount];
                        Vector2[] uv = new Vector2[vertCount];
                        // Each triangle is three indices, so a triCount of 2 reads 6 ints.
                        int[] tris = new int[triCount * 3];
                        for (int i = 0; i < vertCount; i++) vertices[i] = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
                        for (int i = 0; i < vertCount; i++) normals[i] = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
                        for (int i = 0; i < vertCount; i++) uv[i] = new Vector2(reader.ReadSingle(), reader.ReadSingle());
                        for (int i = 0; i < tris.Length; i++) tris[i] = reader.ReadInt32();
                        muzzles[g] = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
                        // Example for SHG1 data: a muzzle at (0, 0.1, 0.5) puts the ejection point
                        // at (0, 0.03, 0.15).
                        ejects[g] = v2 ? new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle()) : muzzles[g] * 0.3f;  // no port in data yet
                        Mesh mesh = new Mesh();
                        mesh.name = "ShadowGun" + g;
                        // A 16-bit index buffer can address at most 65535 vertices. The format has
                        // to be switched before the triangles are assigned below.
                        if (vertCount > 65000) mesh.indexFormat = IndexFormat.UInt32;
                        mesh.vertices = vertices;
                        mesh.normals = normals;
                        mesh.uv = uv;
                        mesh.triangles = tris;
                        // Launch later sizes the thrown gun's box collider from these bounds.
                        mesh.RecalculateBounds();
                        meshes[g] = mesh;
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error("[Shadow] could not load gun models: " + e);
                // Throws away meshes built before the error, so no caller ever sees a partly
                // loaded set.
                meshes = null;
                loadFailed = true;  // don't retry every frame
            }
        }

        // Mesh index of the emptied bazooka, swapped in when it is tossed away.
        const int emptyBazookaMesh = 5;

        Material materialSource;  // body material the gun material was copied from; rebuilt when it changes

        /// <summary>
        /// Loads on demand. Returns null after a failed load or for an index outside the loaded
        /// range.
        /// </summary>
        public static Mesh GunMesh(int gun) { LoadData(); return meshes == null || gun < 0 || gun >= meshes.Length ? null : meshes[gun]; }
        /// <summary>
        /// Does not trigger loading, so it returns zero until GunMesh, Show or GunMaterial has
        /// loaded the data. EjectLocal below behaves the same way.
        /// </summary>
        public static Vector3 MuzzleLocal(int gun) { return muzzles == null || gun < 0 || gun >= muzzles.Length ? Vector3.zero : muzzles[gun]; }
        public static Vector3 EjectLocal(int gun) { return ejects == null || gun < 0 || gun >= ejects.Length ? Vector3.zero : ejects[gun]; }
        /// <summary>
        /// Runs the rig lookup and material sync first. The result is still null if no body
        /// renderer with a material was found.
        /// </summary>
        public Material GunMaterial() { LoadData(); Setup(); RefreshMaterial(); return material; }

        /// <summary>
        /// Abs drops a negative sign on a mirrored rig. Returns 1 while no hand bone is known.
        /// </summary>
        public float HandScale => hand ? Mathf.Abs(hand.lossyScale.x) : 1f;

        /// <summary>
        /// Reuses the component already on the model, or adds one. Returns null only for a missing
        /// transform.
        /// </summary>
        public static ShadowGunVisual Get(Transform modelTransform)
        {
            if (!modelTransform) return null;
            ShadowGunVisual visual = modelTransform.GetComponent<ShadowGunVisual>();
            if (!visual) visual = modelTransform.gameObject.AddComponent<ShadowGunVisual>();
            return visual;
        }

        /// <summary>
        /// Left-hand bone. Setup treats a non-null value as finished, so everything it looks up is
        /// retried until this is found.
        /// </summary>
        Transform hand;
        GameObject current;
        /// <summary>
        /// -1 whenever no gun is held. Hide resets it before a tossed gun leaves.
        /// </summary>
        int currentGun = -1;
        Material material;
        ChildLocator childLocator;
        CharacterModel characterModel;
        SkinnedMeshRenderer bodyRenderer;
        MeshRenderer gunRenderer;
        ShadowGunAim aim;
        GameObject tossing;  // gun held back while the toss animation plays

        /// <summary>
        /// Picks the body renderer whose bones include both "Hips" and "Hand_L" and whose bindposes
        /// match its bones. An active renderer wins over an inactive one.
        /// </summary>
        void Setup()
        {
            if (hand) return;  // keep reattempting until the body's rig is actually there
            childLocator = GetComponent<ChildLocator>();

            SkinnedMeshRenderer fallback = null;  // main body mesh
            foreach (SkinnedMeshRenderer smr in GetComponentsInChildren<SkinnedMeshRenderer>(true))
            {
                // A renderer whose bindpose count differs from its bone count cannot place the
                // hand correctly, so it is skipped.
                if (smr.bones == null || !smr.sharedMesh || smr.sharedMesh.bindposes.Length != smr.bones.Length) continue;
                if (!Array.Exists(smr.bones, (Transform b) => b && b.name == "Hips")) continue;
                Transform candidate = Array.Find(smr.bones, (Transform b) => b && b.name == "Hand_L");
                if (!candidate) continue;
                // The first match is kept, and a later match replaces it only if its object is
                // active. The search stops at the first one that is both active and enabled.
                if (!fallback || smr.gameObject.activeInHierarchy)  // prefer an active renderer
                {
                    fallback = smr;
                    hand = candidate;
                    if (smr.gameObject.activeInHierarchy && smr.enabled) break;
                }
            }
            // Without a qualifying renderer, any transform named Hand_L is used, while
            // bodyRenderer falls back to the first skinned renderer found.
            if (!hand)
            {
                foreach (Transform t in GetComponentsInChildren<Transform>(true))
                    if (t.name == "Hand_L") { hand = t; break; }
            }
            if (!fallback) fallback = GetComponentInChildren<SkinnedMeshRenderer>();
            bodyRenderer = fallback;
            characterModel = GetComponent<CharacterModel>();
            // The aim helper receives the chosen body renderer and a back-reference, so it can
            // call ReleaseToss when its toss animation lets go.
            aim = ShadowGunAim.Setup(transform, fallback);
            if (aim) aim.visual = this;
            RefreshMaterial();
        }

        // The gun gets its own copy of the body's material, textured with the gun palette.
        void RefreshMaterial()
        {
            // Called every LateUpdate, but compares by reference, so a new gun material is built
            // only when the body's shared material is swapped, for example by a skin recolour.
            Material bodyMaterial = bodyRenderer ? bodyRenderer.sharedMaterial : null;
            if (!bodyMaterial || bodyMaterial == materialSource) return;
            materialSource = bodyMaterial;
            material = new Material(bodyMaterial);
            material.name = "matShadowGun";
            if (palette)
            {
                material.mainTexture = palette;
                if (material.HasProperty("_EmTex")) material.SetTexture("_EmTex", null);  // the skin's glow map would paint over the hand-drawn detail
            }
            // A white tint leaves the palette colours as painted, whatever tint the body material
            // carried.
            material.color = Color.white;
            if (gunRenderer) gunRenderer.sharedMaterial = material;
            // The casing materials were copied from the old gun material, so they are rebuilt on
            // the next casing.
            casingBrass = null;
            casingShell = null;
        }

        /// <summary>
        /// A pending toss is launched first, and any held gun is destroyed before the index check.
        /// Show(-1) therefore just empties the hand.
        /// </summary>
        public void Show(int gunIndex)
        {
            LoadData();
            // Example: the pending gun flies 4 m/s up and 2 m/s backward relative to the model,
            // with a random spin of up to 8 rad/s.
            if (tossing) ReleaseToss(transform.up * 4f - transform.forward * 2f, UnityEngine.Random.insideUnitSphere * 8f);
            Hide(false);
            if (meshes == null || gunIndex < 0 || gunIndex >= meshes.Length) return;
            Setup();
            if (!hand) return;
            currentGun = gunIndex;
            if (aim) aim.muzzleLocal = muzzles[gunIndex];
            current = new GameObject("ShadowGun");
            current.layer = hand.gameObject.layer;
            // With identity local values the gun mesh sits in the hand bone's own space, so the
            // mesh data is expected to be authored relative to that bone.
            current.transform.SetParent(hand, false);
            current.transform.localPosition = Vector3.zero;
            current.transform.localRotation = Quaternion.identity;
            current.transform.localScale = Vector3.one;
            Log.Info("[Shadow] gun " + gunIndex + " on " + hand.name + " (parent " + (hand.parent ? hand.parent.name : "none") + ") lossyScale " + hand.lossyScale + " model lossyScale " + transform.lossyScale);
            current.AddComponent<MeshFilter>().sharedMesh = meshes[gunIndex];
            MeshRenderer renderer = current.AddComponent<MeshRenderer>();
            renderer.sharedMaterial = material;
            renderer.shadowCastingMode = ShadowCastingMode.On;
            gunRenderer = renderer;
            // Applies the current visibility at once, so a gun drawn while Shadow is hidden does
            // not flash for a frame.
            UpdateVisibility();
            Transform muzzle = new GameObject(muzzleChildName).transform;
            muzzle.SetParent(current.transform, false);
            muzzle.localPosition = muzzles[gunIndex];
            SetMuzzle(muzzle);
        }

        public void Hide(bool toss)
        {
            // Runs before the early return, so the ChildLocator entry is cleared even when no gun
            // is held.
            SetMuzzle(null);  // stale anchors would paint a tracer from wherever the model last was
            if (!current) return;
            GameObject gun = current;
            current = null;
            gunRenderer = null;

            RemoveAura();
            if (!toss) { Destroy(gun); return; }  // no toss: the gun simply goes away
            // Super form replaces the throw with a dissolve. The effect is spawned only while
            // Shadow is visible, but the gun is destroyed either way.
            if (ShadowIsSuper() && currentGun >= 0 && meshes != null && ChaosBulletVisuals.Ready)
            {
                // in super form the gun dissolves instead of being tossed
                if (ShadowVisible()) ChaosBulletVisuals.SpawnDissolve(meshes[currentGun], gun.transform, Guns.superDissolveFlash);
                currentGun = -1;
                Destroy(gun);
                return;
            }
            // A tossed bazooka shows mesh index 5, but only if the loaded data has that many
            // meshes.
            if (currentGun == Guns.Bazooka && meshes != null && meshes.Length > emptyBazookaMesh)
            {
                MeshFilter filter = gun.GetComponent<MeshFilter>();
                if (filter) filter.sharedMesh = meshes[emptyBazookaMesh];  // the spent bazooka
            }
            currentGun = -1;
            // Let the aim component play the toss animation; otherwise throw the gun right away.
            if (aim && aim.isActiveAndEnabled && aim.PlayToss()) tossing = gun;
            else Launch(gun, transform.up * 4f - transform.forward * 2f - transform.right * 2f, UnityEngine.Random.insideUnitSphere * 8f);
        }

        public void ReleaseToss(Vector3 velocity, Vector3 spin)
        {
            // Clearing tossing before Launch keeps a second call from launching the same gun
            // twice.
            if (!tossing) return;
            GameObject gun = tossing;
            tossing = null;
            Launch(gun, velocity, spin);
        }

        void Launch(GameObject gun, Vector3 velocity, Vector3 spin)
        {
            // Keeps the world pose while unparenting, so the gun starts from where the hand left
            // it.
            gun.transform.SetParent(null, true);
            MeshRenderer mr = gun.GetComponent<MeshRenderer>();
            // UpdateVisibility may have disabled the renderer while the gun was waiting in
            // tossing.
            if (mr) mr.enabled = true;
            gun.layer = LayerIndex.debris.intVal;
            MeshFilter mf = gun.GetComponent<MeshFilter>();
            // The collider uses the mesh's local bounds, matching the gun's shape. Every launched
            // gun destroys itself after 2.5 seconds.
            BoxCollider col = gun.AddComponent<BoxCollider>();
            if (mf && mf.sharedMesh)
            {
                col.center = mf.sharedMesh.bounds.center;
                col.size = mf.sharedMesh.bounds.size;
            }
            Rigidbody rb = gun.AddComponent<Rigidbody>();
            rb.mass = 1f;
            rb.maxAngularVelocity = 30f;
            rb.velocity = velocity;
            rb.angularVelocity = spin;
            Destroy(gun, 2.5f);
        }

        // World points for effects; false when there's no gun out.
        public bool GetGunPoints(out Vector3 eject, out Vector3 muzzle)
        {
            eject = muzzle = Vector3.zero;
            // Needs a held gun. ejects is null only if nothing was ever loaded.
            if (!current || currentGun < 0 || ejects == null) return false;
            eject = current.transform.TransformPoint(ejects[currentGun]);
            muzzle = current.transform.TransformPoint(muzzles[currentGun]);
            return true;
        }

        public bool ShadowIsSuper()
        {
            // The form component is cached after the first successful lookup. The body comes from
            // the CharacterModel, or from a parent when there is none.
            if (!form)
            {
                CharacterBody b = characterModel ? characterModel.body : GetComponentInParent<CharacterBody>();
                form = b ? b.GetComponent<HedgehogUtils.Forms.FormComponent>() : null;
            }
            return form && form.activeForm == HedgehogUtils.Forms.SuperForm.SuperFormDef.superFormDef;
        }

        // A case kicked out to the side as the weapon cycles, flying away and destroying itself.
        public void EjectCasing()
        {
            // Exits early while hidden, so invisible Shadow ejects nothing.
            if (currentGun < 0 || currentGun == Guns.Bazooka || !ShadowVisible()) return;  // bazooka is a missile, not a case
            if (!GetGunPoints(out Vector3 eject, out Vector3 muzzle)) return;
            // forward runs from the port to the muzzle. side is perpendicular to it and to the
            // gun's local forward axis, and is flipped when it points toward the body centre.
            Vector3 forward = (muzzle - eject).normalized;
            Vector3 side = Vector3.Cross(current.transform.forward, forward).normalized;
            if (Vector3.Dot(side, eject - (bodyRenderer ? bodyRenderer.bounds.center : transform.position)) < 0f) side = -side;  // outward, away from the body
            float scale = hand ? hand.lossyScale.x : 1f;
            bool shell = currentGun == Guns.Shotgun;
            // Example: a rifle at hand scale 1 gives size 0.16 and length 0.056, so the cylinder
            // scale is (0.056, 0.08, 0.056). Unity's cylinder primitive is 2 units tall, so the
            // case is 0.16 long and 0.056 wide.
            float size = scale * (currentGun == Guns.Pistol ? 0.13f : currentGun == Guns.Shotgun ? 0.2f : currentGun == Guns.Rifle ? 0.16f : 0.22f);
            float length = size * (shell ? 0.45f : 0.35f);
            GameObject casing = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
            casing.name = "ShadowGunCasing";
            casing.layer = LayerIndex.debris.intVal;
            casing.transform.position = eject + side * length;  // own-length clearance from the port
            // LookRotation aims the case's local z sideways and its local y roughly along the
            // barrel, so the cylinder's long axis lies along the gun.
            casing.transform.rotation = Quaternion.LookRotation(side, forward);
            casing.transform.localScale = new Vector3(length, size * 0.5f, length);
            Renderer renderer = casing.GetComponent<MeshRenderer>();
            renderer.sharedMaterial = CasingMaterial(shell);
            renderer.shadowCastingMode = ShadowCastingMode.Off;
            Rigidbody rb = casing.AddComponent<Rigidbody>();
            rb.mass = 0.05f;
            // Example: the case flies 2.5 to 3.5 sideways, 3 to 4 up and 0.5 back, times max(0.5,
            // scale), so a hand scale of 0.2 still uses 0.5.
            rb.velocity = (side * UnityEngine.Random.Range(2.5f, 3.5f) + Vector3.up * UnityEngine.Random.Range(3f, 4f) - forward * 0.5f) * Mathf.Max(0.5f, scale);
            rb.angularVelocity = UnityEngine.Random.insideUnitSphere * 15f;
            Destroy(casing, 2.5f);
            if (!loggedCasing)
            {
                loggedCasing = true;
                Log.Info("[Shadow] gun casing ejected at " + casing.transform.position + " size " + size + " (hand scale " + scale + ")");
            }
        }

        Material CasingMaterial(bool shell)
        {
            // One material per casing kind, red for shotgun shells and brass for the rest, each
            // coloured by a 1x1 texture.
            if (shell ? casingShell : casingBrass) return shell ? casingShell : casingBrass;
            // flat-coloured copy of the gun material
            Texture2D texture = new Texture2D(1, 1);
            texture.SetPixel(0, 0, shell ? new Color(0.7f, 0.08f, 0.06f) : new Color(0.85f, 0.65f, 0.2f));
            texture.Apply();
            // Before any gun material exists, a plain Standard-shader material is used.
            Material material = this.material ? new Material(this.material) : new Material(Shader.Find("Standard"));
            material.mainTexture = texture;
            material.color = Color.white;
            if (shell) casingShell = material; else casingBrass = material;
            return material;
        }

        bool ShadowVisible()
        {
            // Treats Shadow as hidden when the model has any invisibility count, is at the
            // Invisible level, or its body renderer is disabled or inactive.
            if (characterModel && (characterModel.invisibilityCount > 0 || characterModel.visibility == VisibilityLevel.Invisible)) return false;
            if (bodyRenderer && (!bodyRenderer.enabled || !bodyRenderer.gameObject.activeInHierarchy)) return false;
            return true;
        }

        void UpdateVisibility()
        {
            // A gun waiting in tossing is still parented to the hand, so it follows Shadow's
            // visibility like the held gun.
            if (tossing)
            {
                MeshRenderer tossRenderer = tossing.GetComponent<MeshRenderer>();
                if (tossRenderer) tossRenderer.enabled = ShadowVisible();
            }
            if (gunRenderer) gunRenderer.enabled = ShadowVisible();
        }

        void LateUpdate()
        {
            RefreshMaterial();  // after the game has recoloured the body this frame, not before
            UpdateVisibility();
            UpdateSuperLook();
        }

        void UpdateSuperLook()
        {
            // The aura and overlay need a held gun and an active super form.
            bool super = gunRenderer && currentGun >= 0 && ShadowIsSuper();
            // one glow around the held gun while in super form
            if (super && !aura && meshes != null) aura = ChaosBulletVisuals.CreateHeldAura(current.transform, meshes[currentGun]);
            else if (!super && aura) RemoveAura();
            // The aura can only exist here while super is true, which needs gunRenderer, so it
            // shows and hides with the gun.
            if (aura) aura.SetActive(gunRenderer.enabled);

            // In super form the gun also gets the form's overlay material.
            if (gunRenderer)
            {
                Material overlay = HedgehogUtils.Assets.superFormOverlay;
                bool want = super && overlay;
                // More than one shared material means the overlay is applied. Arrays are replaced
                // only when that state changes, not every frame.
                bool dressed = gunRenderer.sharedMaterials.Length > 1;
                if (want != dressed) gunRenderer.sharedMaterials = want ? new Material[] { material, overlay } : new Material[] { material };
            }
        }

        void RemoveAura()
        {
            if (aura) Destroy(aura);
            aura = null;
        }

        GameObject aura;
        HedgehogUtils.Forms.FormComponent form;

        /// <summary>
        /// Overwrites the transform of an existing muzzle entry, or appends one. Passing null
        /// leaves the entry in place with no transform.
        /// </summary>
        void SetMuzzle(Transform muzzle)
        {
            if (!childLocator) childLocator = GetComponent<ChildLocator>();
            if (!childLocator) return;
            // A null pair array counts as empty, so the first call appends the entry.
            ChildLocator.NameTransformPair[] pairs = childLocator.transformPairs ?? new ChildLocator.NameTransformPair[0];
            for (int i = 0; i < pairs.Length; i++)
            {
                if (pairs[i].name == muzzleChildName) { pairs[i].transform = muzzle; return; }
            }
            // Array.Resize makes a new array, which is why it is assigned back to the ChildLocator
            // below.
            Array.Resize(ref pairs, pairs.Length + 1);
            pairs[pairs.Length - 1] = new ChildLocator.NameTransformPair { name = muzzleChildName, transform = muzzle };
            childLocator.transformPairs = pairs;
        }

        /// <summary>
        /// Guns already launched are unparented and destroy themselves on their own timer, so only
        /// the held gun and a pending toss need cleanup here.
        /// </summary>
        void OnDestroy()
        {
            Hide(false);
            if (tossing) Destroy(tossing);
        }
    }
}
