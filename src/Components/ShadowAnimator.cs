/*
 * Replaces the pose of an Animator driven by Sonic's controller with Shadow's own clips, which are
 * read once from a binary resource into static tables shared by every instance. Each LateUpdate
 * walks the Animator's layers from top to bottom and looks up each playing clip name in a mapping
 * table. It samples the matched Shadow clips, sums them into one weighted pose and lerps the bones
 * from the Animator's pose toward it. On top of that, a "forced" clip started through Play fades
 * in over everything and fades out when one of its stop conditions fires; death, landing, the menu
 * idle and idle tricks feed these paths. Mirroring, undoing of bone scaling, footstep sounds and a
 * lean with the ground slope run around that blend, and nothing runs until Start has set ready.
 */
using R2API.Networking;
using R2API.Networking.Interfaces;
using RoR2;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

namespace ShadowTheHedgehog.Components
{
    // Shadow reuses Sonic's animator controller. shadowanims.bin holds Shadow's own clips, and any
    // state whose Sonic clip has a mapping plays Shadow's clip instead, blended over the pose the
    // Animator produced with the weight the state gives it.
    public class ShadowAnimator : MonoBehaviour
    {
        // --- data ---
        static Dictionary<string, Clip> clips;
        /// <summary>
        /// Bone order from the data file; every per-bone array in this class is indexed by position
        /// in this list.
        /// </summary>
        static string[] boneNames;
        /// <summary>
        /// Index into boneNames of the one bone whose translation the clips carry per frame; every
        /// other bone is driven by rotation only.
        /// </summary>
        static int hipIndex;
        /// <summary>
        /// Latched after a failed load so LoadData returns at once on later calls instead of
        /// retrying the resource every time.
        /// </summary>
        static bool dataFailed;

        /// <summary>
        /// Frame-major storage: the rotation of bone i at frame f sits at rot[f * boneCount + i],
        /// as Sample reads it.
        /// </summary>
        class Clip
        {
            public string name;
            public int frames;
            public float fps;
            public bool loop;
            public Quaternion[] rot; // frames * boneNames.Length
            /// <summary>
            /// One hip offset per frame, added to the hip bone's rest position in BuildPose.
            /// </summary>
            public Vector3[] hips;
            /// <summary>
            /// The last frame marks the end, so 31 frames at 30 fps give 1 second; a one-frame clip
            /// has length 0.
            /// </summary>
            public float Length => (frames - 1) / fps;
        }

        /// <summary>
        /// Says how one Sonic clip is replaced: which Shadow clip, how its time is derived, and
        /// optional footstep, squash and hit-timing data.
        /// </summary>
        class Mapping
        {
            public string clip;
            public float speed;
            public bool forceLoop;
            /// <summary>
            /// Bone names that take over the scale growth in ApplyScales while this mapping is the
            /// heaviest one that lists squash bones.
            /// </summary>
            public string[] squash;
            /// <summary>
            /// When set, clip time is the state's normalized time times the Sonic clip's length
            /// (scaled by speed), not a fraction of the Shadow clip's own length.
            /// </summary>
            public bool realTime;
            /// <summary>
            /// Phase marks in 0..1 of the Shadow clip at which the right and left step sounds fire;
            /// only mappings with stepR are considered for steps.
            /// </summary>
            public float[] stepR;
            public float[] stepL;
            /// <summary>
            /// Hit timing remap; it only applies when hitIn is above zero, so the default of -1
            /// turns it off.
            /// </summary>
            public float hitOut;
            public float hitIn = -1f;

            public Mapping(string clip, float speed = 1f, bool forceLoop = false, params string[] squash)
            {
                this.clip = clip;
                this.speed = speed;
                this.forceLoop = forceLoop;
                this.squash = squash;
            }

            /// <summary>
            /// Real-time mappings always loop, because forceLoop is passed as true.
            /// </summary>
            public static Mapping RealTime(string clip, float speed)
            {
                return new Mapping(clip, speed, true) { realTime = true };
            }
        }

        /// <summary>
        /// Reads the "SHA2" layout: clip and bone counts, length-prefixed bone names, the hip
        /// index, then per clip a name, frame count, fps, loop flag, frames*bones quaternions
        /// (x,y,z,w) and one hip vector per frame.
        /// </summary>
        static void LoadData()
        {
            // Loads at most once: a filled table or a recorded failure both return at once.
            if (clips != null || dataFailed) return;
            try
            {
                // The table is assigned before reading, so the catch below must reset it to null
                // or a half-read set would count as loaded.
                clips = new Dictionary<string, Clip>();
                using (Stream s = ShadowTheHedgehog.Modules.ShadowModel.Resource("shadowanims.bin"))
                using (BinaryReader r = new BinaryReader(s))
                {
                    string magic = new string(r.ReadChars(4));
                    if (magic != "SHA2") throw new System.Exception("bad animation data " + magic);
                    int clipCount = r.ReadInt32();
                    int boneCount = r.ReadInt32();
                    boneNames = new string[boneCount];
                    for (int i = 0; i < boneCount; i++)
                        boneNames[i] = new string(r.ReadChars(r.ReadInt32()));
                    hipIndex = r.ReadInt32();
                    for (int c = 0; c < clipCount; c++)
                    {
                        Clip clip = new Clip();
                        clip.name = new string(r.ReadChars(r.ReadInt32()));
                        clip.frames = r.ReadInt32();
                        clip.fps = r.ReadSingle();
                        clip.loop = r.ReadInt32() != 0;
                        // Sized from the header's bone count, which is what boneNames.Length
                        // reports to Sample later.
                        clip.rot = new Quaternion[clip.frames * boneCount];
                        for (int i = 0; i < clip.rot.Length; i++)
                        {
                            float x = r.ReadSingle(), y = r.ReadSingle(), z = r.ReadSingle(), w = r.ReadSingle();
                            clip.rot[i] = new Quaternion(x, y, z, w);
                        }
                        clip.hips = new Vector3[clip.frames];
                        for (int f = 0; f < clip.frames; f++)
                            clip.hips[f] = new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
                        // A repeated clip name overwrites the earlier entry.
                        clips[clip.name] = clip;
                    }
                }
                Log.Info("[Shadow] animations loaded: " + clips.Count);
            }
            catch (System.Exception e)
            {
                Log.Error("[Shadow] could not load Shadow's animations, using Sonic's: " + e);
                // Null clips plus dataFailed make Start disable the component and Play ignore
                // every call, leaving Sonic's animation in place.
                clips = null;
                dataFailed = true;
            }
        }

        /// <summary>
        /// Speed multipliers applied to the state's normalized time for the sprint and boost
        /// mappings.
        /// </summary>
        public const float sprintSpeed = 0.55f;
        public const float boostSpeed = 0.7f;
        public const float boostPoseSpeed = 0.8f;

        // Sonic clip name -> Shadow clip, speed multiplier, loop the Shadow clip regardless.
        static readonly Dictionary<string, Mapping> clipMap = new Dictionary<string, Mapping>
        {
            { "Armature|Idle", new Mapping("Shadow_Idle", 1f) },
            { "Armature|IdleExtra", new Mapping("Shadow_IdleExtra", 1f) },
            { "Armature|Sprint", new Mapping("Shadow_Sprint", sprintSpeed)
                { stepR = new[] { 0.175f }, stepL = new[] { 0.675f } } },
            { "Armature|Boost", new Mapping("Shadow_Boost", boostSpeed)
                { stepR = new[] { 0.17f }, stepL = new[] { 0.68f } } },
            { "Armature|Brake", Mapping.RealTime("Shadow_Sprint", 0.48000002f) },
            { "Armature|BrakeReverse", Mapping.RealTime("Shadow_Sprint", 0.48000002f) },
            { "Armature|BoostIdle", Mapping.RealTime("Shadow_BoostIdle", 1f) },
            { "Armature|BoostIdleEnter", Mapping.RealTime("Shadow_BoostIdle", 1f) },
            { "Armature|BoostIdleSuper", Mapping.RealTime("Shadow_BoostIdle", 1f) },
            { "Armature|BoostIdleEnterSuper", Mapping.RealTime("Shadow_BoostIdle", 1f) },
            { "Armature|Death", new Mapping("Shadow_Death", 1f) },
            { "Armature|Descend", Mapping.RealTime("Shadow_Fall", 1f) },
            { "Armature|Punch",      new Mapping("Shadow_Punch1", 1f, false, "Foot_R") { hitIn = 0.3125f, hitOut = 0.1f } },
            { "Armature|Kick",       new Mapping("Shadow_Punch3", 1f, false, "Foot_L") { hitIn = 0.3125f, hitOut = 0.1f } },
            { "Armature|FinalKick",  new Mapping("Shadow_Punch2", 1f, false, "Hand_L", "Hand_R") { hitIn = 0.6875f, hitOut = 0.425f } },
        };

        // Main menu idle.
        const string menuClip = "Armature|Menu";
        /// <summary>
        /// The start clip plays once on the menu, then the loop clip follows from where it ends,
        /// timed by menuTime.
        /// </summary>
        const string menuStart = "Shadow_MenuStart";
        const string menuLoop = "Shadow_MenuLoop";
        /// <summary>
        /// Subtracted from the sampled hip height while the menu clip plays.
        /// </summary>
        const float menuGroundOffset = 0.035f;

        // --- rig ---
        Animator animator;
        /// <summary>
        /// The skinned mesh whose bones are driven; its transform is the space the rest pose and
        /// clip data are expressed in.
        /// </summary>
        SkinnedMeshRenderer smr;
        CharacterBody body;
        bool ready;
        /// <summary>
        /// Bone transforms by boneNames index; entries stay null when the mesh has no bone of that
        /// name and are skipped everywhere.
        /// </summary>
        Transform[] bones;
        /// <summary>
        /// Nearest ancestor that is also in boneNames, or -1 for roots.
        /// </summary>
        int[] parent;
        /// <summary>
        /// Bone indices sorted so every parent comes before its children, as BuildPose needs.
        /// </summary>
        int[] order;
        /// <summary>
        /// Rest rotation, scale and position of each bone in mesh space, taken from the inverse
        /// bind poses.
        /// </summary>
        Quaternion[] restRot;
        Vector3[] restScale;
        Vector3[] restPos;
        /// <summary>
        /// Rest position of each bone in its listed parent's space.
        /// </summary>
        Vector3[] restLocalPos;
        /// <summary>
        /// The Animator's pose for this frame in world space, captured before anything is
        /// overwritten.
        /// </summary>
        Vector3[] capPos;
        Quaternion[] capRot;
        /// <summary>
        /// Running weighted sum of bone rotations as raw 4-vectors, normalized into quaternions in
        /// ApplyPose.
        /// </summary>
        Vector4[] accRot;
        Vector3 accHip;
        /// <summary>
        /// World-space pose built from the blended mapped clips.
        /// </summary>
        Quaternion[] mapRot;
        Vector3[] mapPos;
        /// <summary>
        /// World-space pose built from the forced clip.
        /// </summary>
        Quaternion[] forRot;
        Vector3[] forPos;
        /// <summary>
        /// Output of Sample; ApplyPose also reuses it to hold the normalized blended rotations.
        /// </summary>
        Quaternion[] sampleRot;
        Vector3 sampleHip;

        // --- forced clip ---
        Clip forced;
        /// <summary>
        /// Forced clip settings: loop it, hold the last frame, stop when move input appears.
        /// </summary>
        bool forcedLoop;
        bool forcedHold;
        bool forcedStopOnMove;
        /// <summary>
        /// Seconds into the forced clip, advanced by deltaTime times forcedSpeed.
        /// </summary>
        float forcedTime;
        float forcedHoldTimer;
        bool forcedStopOnGround;
        bool forcedStopOnAction;
        /// <summary>
        /// Set once the body has been seen in its main state, so the action stop cannot fire before
        /// that.
        /// </summary>
        bool forcedSawMain;
        float forcedSpeed = 1f;
        /// <summary>
        /// Blend weight of the forced clip from 0 to 1, raised by fadeIn and lowered by fadeOut.
        /// </summary>
        float forcedWeight;
        /// <summary>
        /// Once set, the forced clip only fades out; at zero weight it is cleared.
        /// </summary>
        bool forcedStopping;
        /// <summary>
        /// Seconds airborne so far, used to decide whether touching down plays a landing.
        /// </summary>
        float airTime;
        bool wasGrounded = true;
        /// <summary>
        /// Cached "Body" state machine, looked up on demand by InMainState.
        /// </summary>
        EntityStateMachine bodyMachine;

        // --- idle trick ---
        public static readonly string[] tricks = {
            "Shadow_Trick1", "Shadow_Trick2", "Shadow_Trick3", "Shadow_Trick4",
            "Shadow_Trick5", "Shadow_Trick6", "Shadow_Trick7", "Shadow_Trick8",
        };

        /// <summary>
        /// With networking active and a NetworkIdentity present, the chosen index is sent to
        /// clients as a message and nothing is played here; otherwise the trick plays locally at
        /// once.
        /// </summary>
        public static void PlayRandomTrick(CharacterBody body)
        {
            if (!body) return;
            // Integer Random.Range excludes the maximum, so the index is 0 to 7.
            int trick = Random.Range(0, tricks.Length);
            NetworkIdentity net = body.GetComponent<NetworkIdentity>();
            if (net && (NetworkServer.active || NetworkClient.active))
            {
                new ShadowTrickMessage(net.netId, trick).Send(NetworkDestination.Clients);
                return;
            }
            if (body.modelLocator) PlayTrick(body.modelLocator.modelTransform, trick);
        }

        /// <summary>
        /// Out-of-range indices and models without a ShadowAnimator are ignored.
        /// </summary>
        public static void PlayTrick(Transform modelTransform, int trick)
        {
            ShadowAnimator anim = Find(modelTransform);
            if (anim && trick >= 0 && trick < tricks.Length)
            {
                // A one-shot that always restarts; the stop flags set next must follow Play, which
                // clears them.
                anim.Play(tricks[trick], false, false, false, 1f, true);
                anim.forcedStopOnGround = true;
                anim.forcedStopOnAction = true;
                // The action stop waits until the main state has been seen again.
                anim.forcedSawMain = false;
            }
        }

        /// <summary>
        /// Used for the kick instead of the table entry while kickAlt is set and this clip was
        /// loaded.
        /// </summary>
        static readonly Mapping kickAltMap = new Mapping("Shadow_Kick2", 1f, false, "Foot_L")
            { hitIn = 0.3125f, hitOut = 0.15f };
        bool kickAlt;

        // --- death ---
        bool deathActive;
        /// <summary>
        /// Death state: whether it began on the ground, whether an airborne death has landed, time
        /// since death and the time of landing.
        /// </summary>
        bool deathStartedGrounded;
        bool deathLanded;
        float deathTime;
        float deathLandTime;

        // Clips that lean the hips with the slope of the ground beneath.
        static readonly HashSet<string> groundHugClips = new HashSet<string>
        {
            "Shadow_Uninhibit", "Shadow_Reinhibit", "Shadow_DeathLand", "Shadow_GetUp",
            "Shadow_InjuryLoop", "Shadow_BoostIdle", "Shadow_Death",
        };
        /// <summary>
        /// groundHugMapped sums this frame's weights of mapped ground-hug clips; groundHugWeight is
        /// its smoothed value used for the lean.
        /// </summary>
        float groundHugMapped, groundHugWeight;
        /// <summary>
        /// Smoothed slope rotation, eased toward the current ground normal each frame.
        /// </summary>
        Quaternion groundTilt = Quaternion.identity;

        // A new state on layer 1 stops the forced clip, except these.
        static readonly int[] companionStates = {
            Animator.StringToHash("ParryEnter"),
            Animator.StringToHash("ParryHold"),
            Animator.StringToHash("ParryRelease"),
            Animator.StringToHash("BufferEmpty"),
        };
        /// <summary>
        /// Layer 1 state hash recorded when the forced clip started or last saw a change;
        /// forcedHashKnown false means record it next frame.
        /// </summary>
        int forcedLayerHash;
        bool forcedHashKnown;

        // --- menu and mirror ---
        float menuTime;
        /// <summary>
        /// Requested mirror state; mirrorWeight eases toward it over 0.1 seconds.
        /// </summary>
        bool mirror;
        float mirrorWeight;
        /// <summary>
        /// For each bone the index of its opposite-side bone, or itself.
        /// </summary>
        int[] partner;
        Quaternion[] mirRot;
        Vector3[] mirPos;
        Quaternion[] mirDelta;
        /// <summary>
        /// Mesh-space pose of the chain currently being built, read by children in BuildPose;
        /// shared by both BuildPose calls in a frame.
        /// </summary>
        Quaternion[] mapScratchRot;
        Vector3[] mapScratchPos;
        /// <summary>
        /// Set when any layer plays the menu clip this frame; drives menuTime.
        /// </summary>
        bool menuActive;

        // --- footsteps ---
        float stepWeight;
        /// <summary>
        /// Footstep source: the heaviest stepped mapping this frame, its phase in 0..1 and the
        /// Sonic clip it came from.
        /// </summary>
        Mapping stepMap;
        float stepPhase;
        string stepClip, lastStepClip;
        string lastSonicClip;
        /// <summary>
        /// A value of -1 means no previous phase is known, so no crossing is tested.
        /// </summary>
        float lastStepPhase = -1f;
        /// <summary>
        /// Time.time of the last frame on which steps were driven here.
        /// </summary>
        public float lastOwnStepTime = -10f;

        // --- squash bones ---
        float squashWeight;
        /// <summary>
        /// Squash bones of the heaviest squashing mapping this frame.
        /// </summary>
        string[] squashBones;
        /// <summary>
        /// Local scales as they were at Start, treated as the unscaled pose.
        /// </summary>
        Vector3[] restLocalScale;
        /// <summary>
        /// Local scales the Animator produced this frame.
        /// </summary>
        Vector3[] capScale;

        // --- debug ---
        float debugTimer;
        /// <summary>
        /// Hip rotation at the previous debug log, to report whether it changed.
        /// </summary>
        Quaternion debugLastHips;

        // --- blending ---
        const float ownFadeTime = 0.15f;
        /// <summary>
        /// Counts down from ownFadeTime while the output blends from a frozen snapshot to the new
        /// pose.
        /// </summary>
        float fadeTimer;
        /// <summary>
        /// Final local pose of the last frame; StartOwnFade copies it into snapRot and snapPos as
        /// the fade origin.
        /// </summary>
        Quaternion[] lastLocalRot;
        Quaternion[] snapRot;
        Vector3[] lastLocalPos;
        Vector3[] snapPos;
        bool hasLast;
        /// <summary>
        /// Reused for every clip-info query to avoid allocating a list each call.
        /// </summary>
        readonly List<AnimatorClipInfo> clipInfos = new List<AnimatorClipInfo>();
        /// <summary>
        /// Forced weight rises by dt/fadeIn and falls by dt/fadeOut each frame, so a full fade in
        /// takes 0.08 s and a full fade out 0.15 s.
        /// </summary>
        float fadeIn = 0.08f;
        float fadeOut = 0.15f;

        void Start()
        {
            LoadData();
            // Without clip data the component turns itself off and the Animator's pose is left
            // alone.
            if (clips == null)
            {
                enabled = false;
                return;
            }
            animator = GetComponent<Animator>();
            CharacterModel model = GetComponentInParent<CharacterModel>();
            body = model ? model.body : null;
            foreach (SkinnedMeshRenderer r in GetComponentsInChildren<SkinnedMeshRenderer>(true))
            {
                // Takes the first skinned mesh whose bones include "Hips" and whose bind pose
                // count matches its bone count, since the bind poses are indexed by the same slot
                // as the bones.
                if (r.bones == null || r.bones.Length == 0 || !r.sharedMesh || r.sharedMesh.bindposes.Length != r.bones.Length) continue;
                if (System.Array.Exists(r.bones, b => b && b.name == "Hips"))
                {
                    smr = r;
                    break;
                }
            }
            Log.Info("[Shadow anim] start on " + name
                + " animator=" + (animator
                    ? animator.enabled + " controller=" + (animator.runtimeAnimatorController ? animator.runtimeAnimatorController.name : "NONE")
                        + " avatar=" + (animator.avatar ? animator.avatar.name : "NONE")
                        + " cull=" + animator.cullingMode + " update=" + animator.updateMode
                    : "MISSING")
                + " smr=" + (smr
                    ? smr.name + " mesh=" + (smr.sharedMesh ? smr.sharedMesh.name : "null") + " bones=" + smr.bones.Length
                    : "MISSING"));
            // Both an Animator and a mesh are required; otherwise ready stays false and LateUpdate
            // never runs.
            if (!animator || !smr)
            {
                enabled = false;
                return;
            }

            int n = boneNames.Length;
            bones = new Transform[n];
            parent = new int[n];
            restRot = new Quaternion[n];
            restScale = new Vector3[n];
            restPos = new Vector3[n];
            restLocalPos = new Vector3[n];
            Matrix4x4[] rest = new Matrix4x4[n];
            Matrix4x4[] bind = smr.sharedMesh.bindposes;
            Dictionary<Transform, int> index = new Dictionary<Transform, int>();
            for (int i = 0; i < n; i++)
            {
                string boneName = boneNames[i];
                // Matches data bones to mesh bones by name; bones the mesh lacks stay null.
                int k = System.Array.FindIndex(smr.bones, b => b && b.name == boneName);
                if (k < 0) continue;
                bones[i] = smr.bones[k];
                index[bones[i]] = i;
                // The inverse of a bind pose is the bone's rest transform in mesh space.
                rest[i] = bind[k].inverse;
                restRot[i] = rest[i].rotation;
                restScale[i] = rest[i].lossyScale;
                // Column 3 of the matrix is its translation.
                restPos[i] = rest[i].GetColumn(3);
            }
            for (int i = 0; i < n; i++)
            {
                parent[i] = -1;
                if (!bones[i]) continue;
                // Walks up the transform tree past bones absent from the data to the nearest
                // listed ancestor.
                for (Transform t = bones[i].parent; t; t = t.parent)
                {
                    if (index.TryGetValue(t, out int p))
                    {
                        parent[i] = p;
                        break;
                    }
                }
                if (parent[i] >= 0)
                    restLocalPos[i] = (rest[parent[i]].inverse * rest[i]).GetColumn(3);
            }

            // Parents before children.
            List<int> list = new List<int>();
            bool[] added = new bool[n];
            System.Action<int> add = null;
            // Recursive insert: a bone's parent chain is added before the bone, and added[] stops
            // repeats.
            add = i =>
            {
                if (added[i]) return;
                if (parent[i] >= 0) add(parent[i]);
                added[i] = true;
                list.Add(i);
            };
            // Missing bones are never placed in order, so loops over order touch only real bones.
            for (int i = 0; i < n; i++)
                if (bones[i]) add(i);
            order = list.ToArray();

            capPos = new Vector3[n];
            capRot = new Quaternion[n];
            capScale = new Vector3[n];
            restLocalScale = new Vector3[n];
            for (int i = 0; i < n; i++)
                restLocalScale[i] = bones[i] ? bones[i].localScale : Vector3.one;
            accRot = new Vector4[n];
            mapRot = new Quaternion[n];
            mapPos = new Vector3[n];
            forRot = new Quaternion[n];
            forPos = new Vector3[n];
            sampleRot = new Quaternion[n];
            mirRot = new Quaternion[n];
            mirPos = new Vector3[n];
            mirDelta = new Quaternion[n];

            // Left/right partner of each bone, itself where there is none.
            partner = new int[n];
            // Pairs by suffix, so "Arm_L" pairs with "Arm_R" and the reverse.
            for (int i = 0; i < n; i++)
            {
                string boneName = boneNames[i];
                string other = boneName;
                if (boneName.EndsWith("_L")) other = boneName.Substring(0, boneName.Length - 2) + "_R";
                else if (boneName.EndsWith("_R")) other = boneName.Substring(0, boneName.Length - 2) + "_L";
                partner[i] = System.Array.IndexOf(boneNames, other);
                // Bones without a present partner mirror onto themselves.
                if (partner[i] < 0 || !bones[partner[i]]) partner[i] = i;
            }
            // Only now may LateUpdate drive the rig.
            ready = true;
        }

        /// <summary>
        /// Returns the first ShadowAnimator on the model or its children, or null.
        /// </summary>
        public static ShadowAnimator Find(Transform modelTransform)
        {
            if (!modelTransform) return null;
            return modelTransform.GetComponentInChildren<ShadowAnimator>();
        }

        public static void Play(Transform modelTransform, string clipName, bool loop, bool stopOnMove = false, bool holdAtEnd = false, float speed = 1f, bool restart = false)
        {
            ShadowAnimator anim = Find(modelTransform);
            if (anim) anim.Play(clipName, loop, stopOnMove, holdAtEnd, speed, restart);
        }
        public static void Stop(Transform modelTransform)
        {
            ShadowAnimator anim = Find(modelTransform);
            if (anim) anim.Stop();
        }

        /// <summary>
        /// Starts a forced clip, loading data on demand; an unknown name does nothing.
        /// </summary>
        public void Play(string clipName, bool loop, bool stopOnMove = false, bool holdAtEnd = false, float speed = 1f, bool restart = false)
        {
            LoadData();
            if (clips == null || !clips.TryGetValue(clipName, out Clip c)) return;
            // Hold and speed apply whether the clip restarts or continues.
            forcedHold = holdAtEnd; forcedSpeed = speed;
            // Both flags are cleared on every call, so a caller wanting them sets them after, as
            // PlayTrick does.
            forcedStopOnGround = forcedStopOnAction = false;
            if (forced == c && !forcedStopping)
            {
                // Looping clips ride state transitions; only restart deliberately.
                forcedLoop = loop; forcedStopOnMove = stopOnMove;
                // Same clip still playing: the loop and move flags update and time resets only
                // when asked.
                if (restart) { forcedTime = 0f; forcedHoldTimer = 0f; }
                return;
            }
            // A fresh start fades in from zero.
            if (forced == null) forcedWeight = 0f;
            // else: replaced mid-play: weight carries, so a land over a skid doesn't pop
            forced = c; forcedLoop = loop;
            forcedStopOnMove = stopOnMove;
            forcedTime = 0f; forcedStopping = false;
            // Makes UpdateForced record the layer 1 state again before it watches for a change.
            forcedHashKnown = false;          forcedHoldTimer = 0f;
        }

        // Swaps the clip of a playing forced pose without a restart.
        public static void SwapClip(Transform modelTransform, string clipName)
        {
            // Only a live, not stopping, forced clip is swapped; time and weight are kept, and an
            // unknown or identical clip is ignored.
            ShadowAnimator anim = Find(modelTransform);
            if (anim && anim.forced != null && !anim.forcedStopping
                && clips != null && clips.TryGetValue(clipName, out Clip c) && c != anim.forced)
            {
                anim.forced = c;
                anim.forcedHashKnown = false;
            }
        }

        /// <summary>
        /// Begins the fade out; the clip stays in use until its weight reaches zero.
        /// </summary>
        public void Stop() { if (forced != null) forcedStopping = true; }

        public static void SetKickVariant(Transform modelTransform, bool alt)
        {
            ShadowAnimator anim = Find(modelTransform);
            if (anim) anim.kickAlt = alt;
        }

        /// <summary>
        /// A missing body counts as grounded. The ray starts 0.3 above the feet and reaches 0.6, so
        /// ground up to 0.3 below the feet counts.
        /// </summary>
        public static bool IsGroundedForDeath(
            RoR2.CharacterBody body)
        {
            if (!body) return true;
            if (body.characterMotor && body.characterMotor.isGrounded) return true;
            return Physics.Raycast(
                body.footPosition + Vector3.up * 0.3f, Vector3.down, 0.6f,
                RoR2.LayerIndex.world.mask, QueryTriggerInteraction.Ignore);
        }
        void UpdateDeath()
        {
            // A living or missing body clears the death state, so a revived body starts over on
            // its next death.
            if (!body || !body.healthComponent || body.healthComponent.alive)
            {
                deathActive = false;
                return;
            }
            if (!deathActive)
            {
                // First dead frame: records whether the body is grounded and returns, so time
                // starts counting next frame.
                deathActive = true;
                deathTime = 0f;
                deathLanded = false;
                deathLandTime = 0f;
                deathStartedGrounded = IsGroundedForDeath(body);
                return;
            }
            deathTime += Time.deltaTime;
            // An airborne death lands when ground is found or after 4 seconds in the air,
            // whichever comes first.
            if (!deathStartedGrounded && !deathLanded)
                if (IsGroundedForDeath(body) || deathTime > 4f)
                {
                    deathLanded = true;
                    deathLandTime = deathTime;
                }
        }
        bool SampleDeath()
        {
            // Airborne deaths loop the falling clip until landing, then play the landing clip from
            // the moment of touchdown.
            if (deathActive && !deathStartedGrounded)
            {
                if (!deathLanded)
                {
                    if (!clips.TryGetValue("Shadow_DeathFall", out Clip f)) return false;
                    Sample(f, deathTime, true);
                    return true;
                }
                if (!clips.TryGetValue("Shadow_DeathLand", out Clip l)) return false;
                Sample(l, deathTime - deathLandTime, false);
                return true;
            }
            if (!clips.TryGetValue("Shadow_Death", out Clip c)) return false;
            // When the death clip plays while the body is alive, the first frame is held.
            Sample(c, deathActive ? deathTime : 0f, false);
            return true;
        }

        bool TryMap(string sonicClip, out Mapping mapping)
        {
            // The alternate kick is used only while kickAlt is set and its clip exists; all other
            // names go through the table.
            if (kickAlt && sonicClip == "Armature|Kick" && clips.ContainsKey(kickAltMap.clip))
            {
                mapping = kickAltMap;
                return true;
            }
            return clipMap.TryGetValue(sonicClip, out mapping);
        }

        public static void SetMirror(Transform modelTransform, bool on)
        {
            ShadowAnimator anim = Find(modelTransform);
            if (anim) anim.mirror = on;
        }

        void Sample(Clip c, float time, bool loop)
        {
            // Looping wraps time over frames-1 spans. Example: 31 frames at 30 fps and time 1.25
            // give f 37.5, wrapped to 7.5, so frames 7 and 8 blend at 0.5. Non-looping time
            // clamps, so time 2 gives frame 30 on both sides.
            int n = boneNames.Length;
            float f = time * c.fps;
            int a, b;
            float t;
            if (loop && c.frames > 1)
            {
                float span = c.frames - 1;
                f %= span;
                // The remainder keeps the sign of time, so negative times are moved back into
                // range.
                if (f < 0) f += span;
                a = Mathf.FloorToInt(f);
                b = a + 1;
                t = f - a;
                if (b >= c.frames) b = c.frames - 1;
            }
            else
            {
                f = Mathf.Clamp(f, 0f, c.frames - 1);
                a = Mathf.FloorToInt(f);
                b = Mathf.Min(a + 1, c.frames - 1);
                t = f - a;
            }
            for (int i = 0; i < n; i++)
                sampleRot[i] = Quaternion.Slerp(c.rot[a * n + i], c.rot[b * n + i], t);
            sampleHip = Vector3.Lerp(c.hips[a], c.hips[b], t);
        }

        void Accumulate(float w)
        {
            // q and -q are the same rotation, so each sample is flipped into the sum's hemisphere.
            // Example: sum (0,0,0,0.5) and q (0,0,0,-1) at weight 0.5 add -0.5*q to reach
            // (0,0,0,1) instead of cancelling to zero.
            for (int i = 0; i < accRot.Length; i++)
            {
                Quaternion q = sampleRot[i];
                Vector4 acc = accRot[i];
                float s = acc.x * q.x + acc.y * q.y + acc.z * q.z + acc.w * q.w < 0f ? -Mathf.Abs(w) : Mathf.Abs(w);
                accRot[i] = acc + new Vector4(q.x, q.y, q.z, q.w) * s;
            }
            // Hip offsets are summed with the same weights; ApplyPose divides by the total mapped
            // weight to average them.
            accHip += sampleHip * Mathf.Abs(w);
        }

        // Bone poses in world space, parent to child, from per-bone deltas over the rest pose.
        void BuildPose(Quaternion[] deltas, Vector3 hip, Quaternion[] outRot, Vector3[] outPos)
        {
            // Works in the mesh's space and converts each bone to world space at the end; order
            // guarantees the parent's scratch entry is filled first.
            Transform root = smr.transform;
            Quaternion rootRot = root.rotation;
            Matrix4x4 toWorld = root.localToWorldMatrix;
            for (int o = 0; o < order.Length; o++)
            {
                int i = order[o];
                // Clip rotations are deltas applied on top of the rest rotation.
                Quaternion rot = deltas[i] * restRot[i];
                Vector3 pos;
                if (parent[i] < 0)
                {
                    // Roots stay at their rest position.
                    pos = restPos[i];
                }
                else
                {
                    // Child positions come from the mapped parent, not the live hierarchy, or
                    // one hop of lag sits between a changed ancestor pose and the chain below.
                    int p = parent[i];
                    // The parent's rest scale stretches the child's offset as the bind pose did.
                    pos = mapScratchPos[p] + mapScratchRot[p] * Vector3.Scale(restScale[p], restLocalPos[i]);
                }
                if (i == hipIndex)
                {
                    // The hip ignores its parent chain: rest position plus the clip's hip offset.
                    pos = restPos[i] + hip;
                }
                mapScratchRot[i] = rot;
                mapScratchPos[i] = pos;
                outRot[i] = rootRot * rot;
                outPos[i] = toWorld.MultiplyPoint3x4(pos);
            }
        }

        float StateClipWeights(int layer, bool next, float scale, ref float mapped, out bool hasClips)
        {
            // Samples and accumulates every mapped clip of one state with its weight times scale,
            // and returns the sum of the state's raw clip weights, which LayerContribution uses as
            // coverage.
            hasClips = false;
            clipInfos.Clear();
            if (next)
                animator.GetNextAnimatorClipInfo(layer, clipInfos);
            else
                animator.GetCurrentAnimatorClipInfo(layer, clipInfos);
            // No clips reports zero with hasClips false, so this state covers nothing.
            if (clipInfos.Count == 0) return 0f;
            hasClips = true;
            AnimatorStateInfo state = next ? animator.GetNextAnimatorStateInfo(layer) : animator.GetCurrentAnimatorStateInfo(layer);
            float total = 0f;
            for (int i = 0; i < clipInfos.Count; i++)
            {
                AnimatorClipInfo ci = clipInfos[i];
                float w = ci.weight * scale;
                total += ci.weight;
                // Weights too small to matter are skipped but still counted in the total.
                if (w <= 0.0001f || !ci.clip) continue;
                if (ci.clip.name == menuClip)
                {
                    menuActive = true;
                    if (!clips.TryGetValue(menuStart, out Clip start) || !clips.TryGetValue(menuLoop, out Clip cycle)) continue;
                    // Plays the start clip, then the loop clip timed from the end of the start
                    // clip.
                    if (menuTime < start.Length) Sample(start, menuTime, false);
                    else Sample(cycle, menuTime - start.Length, true);
                    sampleHip.y -= menuGroundOffset;
                    Accumulate(w);
                    mapped += w;
                    continue;
                }
                // Death is sampled from its own state machine; if its clip is missing it falls
                // through to the table entry.
                if (ci.clip.name == "Armature|Death" && SampleDeath())
                {
                    Accumulate(w);
                    mapped += w;
                    groundHugMapped += w;
                    continue;
                }
                if (!TryMap(ci.clip.name, out Mapping map) || !clips.TryGetValue(map.clip, out Clip c))
                {
                    continue;
                }
                bool loop = c.loop || map.forceLoop;
                // Normalized state time counts whole plays, so after 2.5 plays t is 2.5 times
                // speed.
                float t = state.normalizedTime * map.speed;
                // Hits: the state's hitIn point lands on the clip's hitOut point.
                if (map.hitIn > 0f && !loop)
                {
                    // Two linear pieces. With hitIn 0.3125 and hitOut 0.1, state time 0.15625 maps
                    // to 0.05, 0.3125 to 0.1, and 0.65625 to 0.1 + 0.34375*0.9/0.6875 = 0.55.
                    float n = Mathf.Clamp01(t);
                    t = n < map.hitIn
                        ? n * (map.hitOut / map.hitIn)
                        : map.hitOut + (n - map.hitIn) * (1f - map.hitOut) / (1f - map.hitIn);
                }
                // Loops keep only the fraction of t; one-shots clamp to the clip, then scale to
                // seconds.
                float f = loop ? (t - Mathf.Floor(t)) * c.Length : Mathf.Clamp01(t) * c.Length;
                // Real-time mappings discard the above and use seconds in the Sonic clip instead.
                if (map.realTime) f = state.normalizedTime * ci.clip.length * map.speed;
                Sample(c, f, loop);
                Accumulate(w);
                mapped += w;
                if (groundHugClips.Contains(map.clip))
                {
                    groundHugMapped += w;
                }
                // The heaviest stepped mapping this frame decides the footsteps.
                if (map.stepR != null && w > stepWeight)
                {
                    // Phase is the clip position in 0..1; a zero-length clip gives 0.
                    stepWeight = w; stepMap = map; stepPhase = c.Length > 0 ? f / c.Length : 0; stepClip = ci.clip.name;
                }
                if (map.squash != null && map.squash.Length > 0 && w > squashWeight)
                {
                    // Likewise the heaviest squashing mapping chooses the squash bones.
                    squashWeight = w; squashBones = map.squash;
                }
            }
            return total;
        }

        void UpdateSteps()
        {
            // Steps play only while a stepped clip holds at least half the weight; otherwise
            // history is dropped, so a later return starts fresh.
            if (stepMap == null || stepWeight < 0.5f)
            {
                lastStepClip = null; lastStepPhase = -1f;
                return;
            }
            // Recorded on every frame steps are driven here, even when no mark is crossed.
            lastOwnStepTime = Time.time;
            if (stepClip == lastStepClip && lastStepPhase >= 0f) // clip switches: no strays
            {
                StepCheck(stepMap.stepR, "Play_Shadow_skate_R");
                StepCheck(stepMap.stepL, "Play_shadow_skate_L");
            }
            lastStepClip = stepClip;
            lastStepPhase = stepPhase;
        }
        void StepCheck(float[] marks, string sound)
        {
            // A mark fires when the phase passed it since last frame. When the phase wrapped,
            // either side of the wrap counts: last 0.9, now 0.2, mark 0.175 fires because 0.175 is
            // at or below 0.2.
            foreach (float m in marks)
            {
                bool hit;
                if (stepPhase < lastStepPhase) hit = m > lastStepPhase || m <= stepPhase;
                else hit = m > lastStepPhase && m <= stepPhase;
                if (!hit) continue;
                // The body is fetched lazily if Start had none.
                if (!body) body = GetComponentInParent<RoR2.CharacterModel>()?.body;
                // Sounds play only while the motor reports the body grounded.
                if (body && body.characterMotor && body.characterMotor.isGrounded)
                    RoR2.Util.PlaySound(sound, body.gameObject);
            }
        }

        // How much of the layer the mapped states cover: the current state's share, and the
        // next state's by the transition's progress.
        float LayerContribution(int layer, float layerScale, ref float mapped, out float coverage)
        {
            // Example: 25% through a transition with both states holding clips of total weight 1,
            // coverage is 0.75 + 0.25 = 1; if the next state has no clips it is 0.75.
            coverage = 0f;
            float progress = 0f;
            bool inTransition = animator.IsInTransition(layer);
            if (inTransition)
            {
                progress = Mathf.Clamp01(animator.GetAnimatorTransitionInfo(layer).normalizedTime);
            }
            // The outgoing state's samples are scaled by what is left of the transition and the
            // incoming state's by its progress.
            float fromW = StateClipWeights(layer, false, layerScale * (1f - progress), ref mapped, out bool fromClips);
            float toW = inTransition ? StateClipWeights(layer, true, layerScale * progress, ref mapped, out _) : 0f;
            coverage = (fromClips ? (1f - progress) * Mathf.Min(1f, fromW) : 0f)
                + (inTransition && toW > 0f ? progress * Mathf.Min(1f, toW) : 0f);
            return coverage;
        }

        void DebugLog(float mapped)
        {
            // Logs at most once every 2 seconds.
            debugTimer += Time.deltaTime;
            if (debugTimer < 2f) return;
            debugTimer = 0f;
            string log = "[Shadow anim] " + name + " ctrl=" + (animator.runtimeAnimatorController ? animator.runtimeAnimatorController.name : "NONE")
                + " enabled=" + animator.enabled + " layers=" + animator.layerCount;
            for (int l = 0; l < animator.layerCount; l++)
            {
                clipInfos.Clear();
                animator.GetCurrentAnimatorClipInfo(l, clipInfos);
                // The base layer's weight is shown as 1, as ApplyPose treats it.
                log += " | L" + l + " w=" + (l == 0 ? 1f : animator.GetLayerWeight(l)).ToString("0.00") + ":";
                foreach (AnimatorClipInfo ci in clipInfos)
                    log += " " + (ci.clip ? ci.clip.name : "?") + "(" + ci.weight.ToString("0.00") + ")";
            }
            Transform root = bones[hipIndex];
            log += " | mapped=" + mapped.ToString("0.00") + " forced=" + forcedWeight.ToString("0.00") + (forced != null ? forced.name : "");
            if (root)
            {
                log += " hipsLocalRot=" + root.localRotation.eulerAngles.ToString() + " changed=" + (Quaternion.Angle(root.localRotation, debugLastHips) > 0.01f);
                debugLastHips = root.localRotation;
            }
            log += " smrMesh=" + (smr.sharedMesh ? smr.sharedMesh.name : "null") + " visible=" + smr.isVisible;
            Log.Info(log);
        }

        bool HasMappedClip(int layer, bool next)
        {
            clipInfos.Clear();
            if (next)
                animator.GetNextAnimatorClipInfo(layer, clipInfos);
            else
                animator.GetCurrentAnimatorClipInfo(layer, clipInfos);
            for (int i = 0; i < clipInfos.Count; i++)
            {
                AnimatorClipInfo ci = clipInfos[i];
                if (ci.clip && ci.weight > 0.05f && clipMap.ContainsKey(ci.clip.name)) return true;
            }
            return false;
        }

        // A transition between a mapped and an unmapped state is skipped; our own fade covers it.
        void SkipMixedTransitions()
        {
            // For each layer in a transition where exactly one side plays a mapped clip, the
            // Animator jumps straight to the next state at its current time.
            for (int l = 0; l < animator.layerCount; l++)
            {
                if (!animator.IsInTransition(l) || HasMappedClip(l, false) == HasMappedClip(l, true)) continue;
                AnimatorStateInfo next = animator.GetNextAnimatorStateInfo(l);
                animator.Play(next.fullPathHash, l, next.normalizedTime);
                // Re-evaluates the Animator at once so the pose captured later this frame is the
                // post-jump one.
                animator.Update(0f);
                StartOwnFade();
            }
        }

        void StartOwnFade()
        {
            // With no earlier frame there is nothing to fade from.
            if (!hasLast) return;
            for (int i = 0; i < lastLocalRot.Length; i++)
            {
                snapRot[i] = lastLocalRot[i];
                snapPos[i] = lastLocalPos[i];
            }
            // Fades from the last shown pose over ownFadeTime.
            fadeTimer = ownFadeTime;
        }

        void LateUpdate()
        {
            // LateUpdate runs after the Animator has written its pose, which ApplyPose captures
            // and overrides.
            if (!ready || !smr || !animator || !animator.isActiveAndEnabled) return;
            int n = boneNames.Length;
            if (lastLocalRot == null)
            {
                lastLocalRot = new Quaternion[n];
                snapRot = new Quaternion[n];
                lastLocalPos = new Vector3[n];
                snapPos = new Vector3[n];
            }
            // Must run before ApplyPose so the captured pose already reflects the skipped
            // transitions.
            SkipMixedTransitions();
            ApplyPose();
            UpdateSteps();
            if (fadeTimer > 0f)
            {
                fadeTimer -= Time.deltaTime;
                // Smoothstep of elapsed fade: with 0.075 s of 0.15 left, t is 0.5 and stays 0.5.
                float t = 1f - Mathf.Clamp01(fadeTimer / ownFadeTime);
                t = t * t * (3f - 2f * t);
                for (int o = 0; o < order.Length; o++)
                {
                    int i = order[o];
                    // Blends in local space from the frozen snapshot toward the pose just applied.
                    bones[i].localRotation = Quaternion.Slerp(snapRot[i], bones[i].localRotation, t);
                    bones[i].localPosition = Vector3.Lerp(snapPos[i], bones[i].localPosition, t);
                }
            }
            // Stored before the ground lean is added, so the next fade starts from the unleaned
            // pose.
            for (int i = 0; i < n; i++)
                if (bones[i])
                {
                    lastLocalRot[i] = bones[i].localRotation;
                    lastLocalPos[i] = bones[i].localPosition;
                }
            hasLast = true;
            // Applied last, after the fade, on top of the final pose.
            LeanWithGround();
        }

        // Ground-hugging clips tilt the hips with the slope under the model.
        void LeanWithGround()
        {
            // Mapped ground-hug share is reduced by the forced clip's weight, which adds its own
            // weight if the forced clip hugs the ground.
            float target = Mathf.Clamp01(groundHugMapped) * (1f - forcedWeight);
            if (forced != null && groundHugClips.Contains(forced.name)) target += forcedWeight;
            float dt = Time.deltaTime;
            // Changes at most 4 per second, so it takes 0.25 s to go from 0 to 1.
            groundHugWeight = Mathf.MoveTowards(groundHugWeight, Mathf.Clamp01(target), dt * 4f);
            if (groundHugWeight <= 0.001f || hipIndex < 0 || hipIndex >= bones.Length || !bones[hipIndex])
            {
                groundTilt = Quaternion.identity;
                return;
            }
            Vector3 origin = transform.position;
            Quaternion tilt = Quaternion.identity;
            // The ray starts 0.6 above the model and reaches 1.0 below it; slopes of 45 degrees or
            // more are ignored and count as flat.
            if (Physics.Raycast(origin + Vector3.up * 0.6f, Vector3.down, out RaycastHit hit, 1.6f,
                    RoR2.LayerIndex.world.mask, QueryTriggerInteraction.Ignore)
                && Vector3.Angle(hit.normal, Vector3.up) < 45f)
                tilt = Quaternion.FromToRotation(Vector3.up, hit.normal);
            // Framerate-independent smoothing: at 60 fps each frame closes about 15% of the gap.
            groundTilt = Quaternion.Slerp(groundTilt, tilt, 1f - Mathf.Exp(-10f * dt));
            Quaternion lean = Quaternion.Slerp(Quaternion.identity, groundTilt, groundHugWeight);
            Transform hips = bones[hipIndex];
            // Rotates the hips about the model's origin so the whole body tilts with the slope.
            hips.position = origin + lean * (hips.position - origin);
            hips.rotation = lean * hips.rotation;
        }

        void ApplyPose()
        {
            // Order per frame: reset sums, gather mapped clips from the layers, advance the forced
            // clip, capture the Animator's pose, optionally mirror it, then lerp it toward the
            // mapped pose and then the forced pose.
            int n = boneNames.Length;
            if (mapScratchRot == null)
            {
                mapScratchRot = new Quaternion[n];
                mapScratchPos = new Vector3[n];
            }
            // All per-frame sums and winners are cleared before the layers refill them.
            for (int i = 0; i < n; i++) accRot[i] = Vector4.zero;
            accHip = Vector3.zero;
            float mapped = 0f;
            groundHugMapped = 0f;
            menuActive = false;
            squashWeight = 0f;
            squashBones = null;
            stepWeight = 0f;
            stepMap = null;
            UpdateDeath();

            // Top layer first: whatever a layer covers is hidden from the layers below it.
            int layerCount = animator.layerCount;
            float remaining = 1f;
            // Example: a top layer at weight 0.5 whose states fully cover it leaves 0.5 for the
            // layers below, whose sampled weights are scaled by that.
            for (int l = layerCount - 1; l >= 0 && remaining > 0.001f; l--)
            {
                // The base layer's weight is taken as 1.
                float layerWeight = l == 0 ? 1f : animator.GetLayerWeight(l);
                if (layerWeight <= 0.001f) continue;
                LayerContribution(l, layerWeight * remaining, ref mapped, out float coverage);
                remaining *= 1f - Mathf.Clamp01(coverage * layerWeight);
            }
            // The menu clock only runs while the menu clip plays and restarts from zero when it
            // stops.
            if (menuActive) menuTime += Time.deltaTime;
            else menuTime = 0f;
            UpdateForced();

            // Full swap takes 0.1 s in either direction.
            mirrorWeight = Mathf.MoveTowards(mirrorWeight, mirror ? 1f : 0f, Time.deltaTime / 0.1f);
            // With nothing to apply, the Animator's pose is left untouched this frame.
            if (mapped <= 0.001f && forcedWeight <= 0.001f && mirrorWeight <= 0.001f) return;
            for (int i = 0; i < n; i++)
                if (bones[i]) { capPos[i] = bones[i].position; capRot[i] = bones[i].rotation; capScale[i] = bones[i].localScale; }
            if (mirrorWeight > 0.001f)
            {
                // Left and right bones swap their rotations, reflected, and the hips move to
                // the other side.
                Quaternion inv = Quaternion.Inverse(smr.transform.rotation);
                for (int i = 0; i < n; i++)
                    if (!bones[i]) mirDelta[i] = Quaternion.identity;
                    else mirRot[i] = inv * capRot[i] * Quaternion.Inverse(restRot[i]);
                for (int i = 0; i < n; i++)
                {
                    Quaternion r = mirRot[partner[i]];
                    // Takes the partner's rotation and reflects it across the model's X plane by
                    // negating y and z.
                    mirDelta[i] = new Quaternion(r.x, -r.y, -r.z, r.w);
                }
                // Hip offset from rest in mesh space, mirrored on X.
                Vector3 offset = smr.transform.InverseTransformPoint(capPos[hipIndex]) - restPos[hipIndex];
                offset.x = -offset.x;
                BuildPose(mirDelta, offset, mirRot, mirPos);
                for (int i = 0; i < n; i++)
                    if (bones[i])
                    {
                        // Mirroring blends into the captured pose, so the mapped and forced blends
                        // below build on the mirrored result.
                        capPos[i] = Vector3.Lerp(capPos[i], mirPos[i], mirrorWeight);
                        capRot[i] = Quaternion.Slerp(capRot[i], mirRot[i], mirrorWeight);
                    }
            }
            // mapped can exceed 1 when several layers each contribute; the blend weight is capped
            // at 1.
            float mapWeight = Mathf.Clamp01(mapped);
            // Scales follow whichever of the mapped and forced blends is stronger.
            ApplyScales(Mathf.Max(mapWeight, forced != null ? forcedWeight : 0f));
            if (mapped > 0.001f)
            {
                // sampleRot is reused to hold the normalized sums; the forced Sample below
                // overwrites it only after BuildPose has read it.
                Quaternion[] dq = sampleRot;
                for (int i = 0; i < n; i++)
                {
                    Vector4 acc = accRot[i];
                    float len = Mathf.Sqrt(acc.x * acc.x + acc.y * acc.y + acc.z * acc.z + acc.w * acc.w);
                    // Bones with no accumulated rotation get the identity delta, which is their
                    // rest rotation.
                    dq[i] = len > 1e-06f ? new Quaternion(acc.x / len, acc.y / len, acc.z / len, acc.w / len) : Quaternion.identity;
                }
                // Dividing by the total weight turns the weighted hip sum into an average.
                BuildPose(dq, accHip / mapped, mapRot, mapPos);
            }
            if (forcedWeight > 0.001f && forced != null)
            {
                // The forced clip is sampled on its own clock, not the Animator's.
                Sample(forced, forcedTime, forcedLoop);
                BuildPose(sampleRot, sampleHip, forRot, forPos);
            }
            // The forced pose is blended after the mapped one, so at full forced weight it fully
            // wins.
            for (int o = 0; o < order.Length; o++)
            {
                int i = order[o];
                Vector3 pos = capPos[i];
                Quaternion rot = capRot[i];
                if (mapped > 0.001f)
                {
                    pos = Vector3.Lerp(pos, mapPos[i], mapWeight);
                    rot = Quaternion.Slerp(rot, mapRot[i], mapWeight);
                }
                if (forcedWeight > 0.001f && forced != null)
                {
                    pos = Vector3.Lerp(pos, forPos[i], forcedWeight);
                    rot = Quaternion.Slerp(rot, forRot[i], forcedWeight);
                }
                bones[i].SetPositionAndRotation(pos, rot);
            }
        }

        // Sonic's bone scaling is undone where our clips play; the squash bones of the
        // playing mapping take on the growth instead.
        void ApplyScales(float w)
        {
            // Example: the largest captured-to-rest scale ratio 1.5 gives growth 1 + 0.5*0.7 =
            // 1.35; growth is capped at 2 and never drops below 1.
            if (w <= 0.001f) return;
            float growth = 1f;
            for (int i = 0; i < bones.Length; i++)
            {
                if (!bones[i]) continue;
                Vector3 rest = restLocalScale[i];
                Vector3 cap = capScale[i];
                float ratio = Mathf.Max(cap.x / Mathf.Max(rest.x, 1e-05f), cap.y / Mathf.Max(rest.y, 1e-05f), cap.z / Mathf.Max(rest.z, 1e-05f));
                if (ratio > growth) growth = ratio;
            }
            growth = Mathf.Min(1f + (growth - 1f) * 0.7f, 2f);
            for (int o = 0; o < order.Length; o++)
            {
                int i = order[o];
                // Scales move from the Animator's toward the rest scales by the blend weight.
                bones[i].localScale = Vector3.Lerp(capScale[i], restLocalScale[i], w);
            }
            // Squashing needs chosen bones, weight and growth above 1.
            if (squashBones == null || squashWeight <= 0.001f || growth <= 1.001f) return;
            float scale = Mathf.Lerp(1f, growth, Mathf.Clamp01(squashWeight));
            foreach (string boneName in squashBones)
            {
                int i = System.Array.IndexOf(boneNames, boneName);
                // Squash bones take the full rest scale times the growth, blended in by the squash
                // mapping's weight.
                if (i >= 0 && bones[i]) bones[i].localScale = restLocalScale[i] * scale;
            }
        }

        bool InMainState()
        {
            // Looks up the "Body" state machine once it is needed and a body exists.
            if (!bodyMachine && body)
                bodyMachine = EntityStateMachine.FindByCustomName(body.gameObject, "Body");
            // True for the main state or any subclass of it.
            return bodyMachine && bodyMachine.state is EntityStates.GenericCharacterMain;
        }

        void UpdateLanding()
        {
            // Without a motor nothing is tracked.
            if (!body || !body.characterMotor)
            {
                return;
            }
            if (!body.characterMotor.isGrounded)
            {
                airTime += Time.deltaTime;
                wasGrounded = false;
                return;
            }
            if (!wasGrounded)
            {
                // A landing plays only after more than 0.35 s in the air, with no forced clip or
                // one already stopping or set to stop on ground, in the main state, not sprinting
                // and with move input below 0.2.
                if (airTime > 0.35f && (forced == null || forcedStopping || forcedStopOnGround)
                    && InMainState() && !body.isSprinting
                    && body.inputBank && body.inputBank.moveVector.sqrMagnitude < 0.04f)
                    Play("Shadow_Land", false, stopOnMove: true, restart: true);
                else if (forced != null && forcedStopOnGround) forcedStopping = true;
            }

            wasGrounded = true;
            airTime = 0f;
        }

        void UpdateForced()
        {
            // Runs before the forced clip advances, so a landing started here begins this frame.
            UpdateLanding();
            if (forced == null)
            {
                forcedWeight = 0f;
                return;
            }
            float dt = Time.deltaTime;
            // Time advances even while fading out.
            forcedTime += dt * forcedSpeed;
            if (animator.layerCount > 1)
            {
                // A new layer 1 state stops the forced clip, unless it has no clips or is one of
                // the companion states.
                AnimatorStateInfo l1 = animator.GetCurrentAnimatorStateInfo(1);
                if (!forcedHashKnown)
                {
                    forcedLayerHash = l1.fullPathHash;
                    forcedHashKnown = true;
                }
                else if (l1.fullPathHash != forcedLayerHash)
                {
                    clipInfos.Clear();
                    animator.GetCurrentAnimatorClipInfo(1, clipInfos);
                    if (clipInfos.Count > 0 && System.Array.IndexOf(companionStates, l1.shortNameHash) < 0)
                        forcedStopping = true;
                    forcedLayerHash = l1.fullPathHash;
                }
            }
            // One-shots end at the clip's length.
            if (!forcedLoop && !forcedHold && forcedTime >= forced.Length) forcedStopping = true;
            if (forcedHold)
            {
                forcedHoldTimer += dt;
                // A held last frame lasts at most 8 seconds past the clip's length.
                if (forcedHoldTimer >= forced.Length + 8f) forcedStopping = true;
            }
            // Ground contact is ignored for the first 0.1 s of clip time.
            if (forcedStopOnGround && body && body.characterMotor && body.characterMotor.isGrounded && forcedTime > 0.1f)
                forcedStopping = true;
            if (forcedStopOnAction && body)
            {
                // Leaving the main state or pressing any skill or jump ends it.
                if (InMainState()) forcedSawMain = true;
                else if (forcedSawMain) forcedStopping = true;
                // Any new press of a skill or jump counts once the main state has been seen.
                InputBankTest input = body.inputBank;
                if (forcedSawMain && input
                    && (input.skill1.justPressed || input.skill2.justPressed || input.skill3.justPressed
                        || input.skill4.justPressed || input.jump.justPressed))
                    forcedStopping = true;
            }
            // Move input above 0.2 in length stops it.
            if (forcedStopOnMove && body && body.inputBank && body.inputBank.moveVector.sqrMagnitude > 0.04f)
                forcedStopping = true;
            // Death ends any forced clip.
            if (body && body.healthComponent && !body.healthComponent.alive)
                forcedStopping = true;
            if (forcedStopping)
            {
                // At zero weight the forced clip is cleared along with the stopping flag.
                forcedWeight -= dt / fadeOut;
                if (forcedWeight <= 0f) { forcedWeight = 0f; forced = null; forcedStopping = false; }
            }
            else forcedWeight = Mathf.Min(1f, forcedWeight + dt / fadeIn);
        }
    }
}
