/*
 * Builds the character's prefabs from a clone of the game's Commando body and the bundle's models.
 * CreateBodyPrefab makes the body, and SetupCharacterModel and SetupHurtBoxes work on the model it
 * placed in the ModelLocator, so they must run after it. BuildRendererInfos is shared with
 * CreateDisplayPrefab, which copies the body model's renderer setup onto the character-select
 * model and so needs SetupCharacterModel to have run first. Missing game or bundle assets are
 * logged and give null.
 */
using System.Collections.Generic;
using R2API;
using RoR2;
using ShadowTheHedgehog.Components;
using ShadowTheHedgehog.Modules.Characters;
using UnityEngine;
using UnityEngine.Rendering;

namespace ShadowTheHedgehog.Modules
{
    public static class Prefabs
    {
        // A clone of the game's Commando body, renamed, with the bundle model in place of Commando's.
        public static GameObject CreateBodyPrefab(string bodyName, string modelName, BodyInfo bodyInfo)
        {
            // The Commando body supplies the survivor components, and its model is swapped out
            // below.
            GameObject vanillaBody = LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterBodies/CommandoBody");
            GameObject modelSource = Assets.mainAssetBundle ? Assets.mainAssetBundle.LoadAsset<GameObject>(modelName) : null;
            if (!vanillaBody || !modelSource)
            {
                // The message names the missing part: CommandoBody when the game prefab fails to
                // load, otherwise the bundle model.
                Log.Error("Could not create the body " + bodyName + ": " + (vanillaBody ? "model " + modelName : "CommandoBody") + " is missing");
                return null;
            }
            GameObject newBody = PrefabAPI.InstantiateClone(vanillaBody, bodyName);

            CharacterBody body = newBody.GetComponent<CharacterBody>();
            body.baseNameToken = bodyInfo.bodyNameToken;
            body.subtitleNameToken = bodyInfo.subtitleNameToken;
            body.portraitIcon = bodyInfo.characterPortrait;
            body.bodyColor = bodyInfo.bodyColor;
            body.defaultCrosshairPrefab = bodyInfo.crosshair;
            body.preferredPodPrefab = bodyInfo.podPrefab;
            body.baseMaxHealth = bodyInfo.maxHealth;
            // Level growth is derived from the base values: a maxHealth of 100 gives 30 per level,
            // and a healthRegen of 1 gives 0.2 per level.
            body.levelMaxHealth = bodyInfo.maxHealth * 0.3f;
            body.baseRegen = bodyInfo.healthRegen;
            body.levelRegen = bodyInfo.healthRegen * 0.2f;
            body.baseArmor = bodyInfo.armor;
            body.baseJumpCount = bodyInfo.jumpCount;

            ModelLocator modelLocator = newBody.GetComponent<ModelLocator>();
            Transform oldModel = modelLocator.modelTransform;
            // The new model takes the old model's parent so it sits where Commando's model did.
            // With no old model, it goes directly under the body.
            Transform modelParent = oldModel ? oldModel.parent : newBody.transform;
            // DestroyImmediate removes the old model from the prefab at once; Destroy would wait
            // until the end of the frame. The ModelLocator keeps pointing at it until it is
            // reassigned below.
            if (oldModel) Object.DestroyImmediate(oldModel.gameObject);
            GameObject model = Object.Instantiate(modelSource, modelParent);
            // Instantiate adds "(Clone)" to the name, so the plain model name is restored here.
            model.name = modelName;
            model.transform.localPosition = Vector3.zero;
            model.transform.localRotation = Quaternion.identity;
            modelLocator.modelTransform = model.transform;
            CharacterDirection direction = newBody.GetComponent<CharacterDirection>();
            // This is null if the bundle model has no Animator on its root.
            if (direction) direction.modelAnimator = model.GetComponent<Animator>();
            // The model's animation events play footsteps through a FootstepHandler on the model root.
            if (!model.GetComponent<FootstepHandler>()) model.AddComponent<FootstepHandler>().baseFootstepString = "Play_player_footstep";

            if (!newBody.GetComponent<SfxLocator>()) newBody.AddComponent<SfxLocator>();
            return newBody;
        }

        // The CharacterModel of the body's model, its renderers set up from the renderer infos.
        public static CharacterModel SetupCharacterModel(GameObject prefab, CustomRendererInfo[] customInfos)
        {
            Transform model = prefab.GetComponent<ModelLocator>().modelTransform;
            CharacterModel characterModel = model.GetComponent<CharacterModel>();
            // An existing CharacterModel on the bundle model is reused, and only its body and
            // renderer infos are replaced.
            if (!characterModel) characterModel = model.gameObject.AddComponent<CharacterModel>();
            characterModel.body = prefab.GetComponent<CharacterBody>();
            characterModel.baseRendererInfos = BuildRendererInfos(model.GetComponent<ChildLocator>(), customInfos);
            return characterModel;
        }

        // The first renderer info is the character's skinned body, which always draws ShadowModel.mesh.
        private static CharacterModel.RendererInfo[] BuildRendererInfos(ChildLocator childLocator, CustomRendererInfo[] customInfos)
        {
            List<CharacterModel.RendererInfo> rendererInfos = new List<CharacterModel.RendererInfo>();
            for (int i = 0; i < customInfos.Length; i++)
            {
                // Each info names a ChildLocator entry. A missing locator or child skips that info
                // with an error, so the returned array can be shorter than the input.
                Transform child = childLocator ? childLocator.FindChild(customInfos[i].childName) : null;
                if (!child)
                {
                    Log.Error("No child " + customInfos[i].childName + " on the model for its renderer");
                    continue;
                }
                Renderer renderer = child.GetComponent<Renderer>();
                // The mesh goes only to the renderer of the first input info. If that info's child
                // is missing, no renderer gets the mesh.
                if (i == 0)
                {
                    SkinnedMeshRenderer skinned = renderer as SkinnedMeshRenderer;
                    // A child with no renderer gets a new SkinnedMeshRenderer, which then draws
                    // ShadowModel.mesh. An existing renderer that is not skinned keeps its own
                    // mesh.
                    if (!renderer) renderer = skinned = child.gameObject.AddComponent<SkinnedMeshRenderer>();
                    if (skinned) skinned.sharedMesh = ShadowModel.mesh;
                }
                if (!renderer)
                {
                    Log.Error("No renderer on " + customInfos[i].childName);
                    continue;
                }
                Material material = customInfos[i].material;
                // An explicit material wins. Otherwise the renderer's own material is converted to
                // the standard shader, unless dontHotpoo is set or the renderer has no material.
                if (!material) material = customInfos[i].dontHotpoo || !renderer.sharedMaterial ? renderer.sharedMaterial : Materials.ConvertToHopoo(renderer.sharedMaterial);
                renderer.sharedMaterial = material;
                rendererInfos.Add(new CharacterModel.RendererInfo
                {
                    renderer = renderer,
                    defaultMaterial = material,
                    defaultShadowCastingMode = ShadowCastingMode.On,
                    ignoreOverlays = customInfos[i].ignoreOverlays,
                });
            }
            return rendererInfos.ToArray();
        }

        // One main hurtbox (also the bullseye) on the model child "MainHurtbox", in a HurtBoxGroup on the model.
        public static void SetupHurtBoxes(GameObject prefab)
        {
            Transform model = prefab.GetComponent<ModelLocator>().modelTransform;
            ChildLocator childLocator = model.GetComponent<ChildLocator>();
            // An existing "MainHurtbox" child is reused; otherwise an empty one is created under
            // the model.
            Transform hurtBoxTransform = childLocator ? childLocator.FindChild("MainHurtbox") : null;
            if (!hurtBoxTransform)
            {
                hurtBoxTransform = new GameObject("MainHurtbox").transform;
                hurtBoxTransform.SetParent(model, false);
            }
            // The hurtbox is placed 1 unit above its parent in both cases, which overrides any
            // position a bundle child had.
            hurtBoxTransform.localPosition = new Vector3(0f, 1f, 0f);
            hurtBoxTransform.gameObject.layer = LayerIndex.entityPrecise.intVal;

            HurtBoxGroup hurtBoxGroup = model.GetComponent<HurtBoxGroup>();
            if (!hurtBoxGroup) hurtBoxGroup = model.gameObject.AddComponent<HurtBoxGroup>();
            HurtBox mainHurtBox = hurtBoxTransform.gameObject.AddComponent<HurtBox>();
            mainHurtBox.healthComponent = prefab.GetComponent<HealthComponent>();
            mainHurtBox.isBullseye = true;
            mainHurtBox.hurtBoxGroup = hurtBoxGroup;
            mainHurtBox.indexInGroup = 0;
            // The group is replaced with just this box, which drops any hurtboxes the bundle model
            // listed.
            hurtBoxGroup.hurtBoxes = new HurtBox[] { mainHurtBox };
            hurtBoxGroup.mainHurtBox = mainHurtBox;
            // The count of 1 matches the single bullseye box above.
            hurtBoxGroup.bullseyeCount = 1;
        }

        // The character-select model: the bundle's display model dressed like the body's renderers.
        public static GameObject CreateDisplayPrefab(string displayModelName, GameObject prefab, BodyInfo bodyInfo, string newName)
        {
            GameObject source = Assets.mainAssetBundle ? Assets.mainAssetBundle.LoadAsset<GameObject>(displayModelName) : null;
            if (!source)
            {
                Log.Error("Could not load the display model " + displayModelName);
                return null;
            }
            GameObject display = PrefabAPI.InstantiateClone(source, newName, false);
            // This reads the body model's finished renderer infos, so SetupCharacterModel must
            // have run on prefab first.
            CharacterModel bodyModel = prefab.GetComponent<ModelLocator>().modelTransform.GetComponent<CharacterModel>();
            CharacterModel displayModel = display.GetComponent<CharacterModel>();
            if (!displayModel) displayModel = display.AddComponent<CharacterModel>();

            List<CustomRendererInfo> infos = new List<CustomRendererInfo>();
            foreach (CharacterModel.RendererInfo info in bodyModel.baseRendererInfos)
                infos.Add(new CustomRendererInfo { childName = info.renderer.gameObject.name, material = info.defaultMaterial, ignoreOverlays = info.ignoreOverlays });
            // Going through the same path gives the display's first renderer the same mesh as the
            // body's.
            displayModel.baseRendererInfos = BuildRendererInfos(display.GetComponent<ChildLocator>(), infos.ToArray());

            display.AddComponent<ShadowAnimator>();
            return display;
        }

        // A HitBox on the transform, in a new HitBoxGroup of that name on the model.
        public static void SetupHitbox(GameObject prefab, Transform hitboxTransform, string hitboxName)
        {
            if (!hitboxTransform)
            {
                Log.Error("No transform for the hitbox group " + hitboxName);
                return;
            }
            // The group goes on the object passed in, and each call adds another group, so a name
            // used twice gives two groups.
            HitBoxGroup hitBoxGroup = prefab.AddComponent<HitBoxGroup>();
            HitBox hitBox = hitboxTransform.gameObject.AddComponent<HitBox>();
            hitboxTransform.gameObject.layer = LayerIndex.projectile.intVal;
            hitBoxGroup.hitBoxes = new HitBox[] { hitBox };
            hitBoxGroup.groupName = hitboxName;
        }
    }
}
