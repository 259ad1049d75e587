/*
 * Checks that loading the plugin registers Shadow across the game's catalogs: survivor and body
 * prefab, components and state machines, skill families with their locked variants, unlockables,
 * skins, buffs, a projectile, entity states, network messages and method hooks. The one test reads
 * these catalogs after the base Game constructor has loaded the plugin. Hooked inspects hook
 * registrations through reflection instead of triggering them.
 */
using System.Linq;
using System.Reflection;
using EntityStates;
using RoR2;
using RoR2.Skills;
using ShadowTheHedgehog;
using ShadowTheHedgehog.Components;
using ShadowTheHedgehog.Modules;
using ShadowTheHedgehog.SkillStates;
using UnityEngine;
using Xunit;

public class LoadTests : Game
{
    // A hook event keeps its handlers in a private field: the event's own, or the hook class's list.
    static bool Hooked(System.Type type, string eventName)
    {
        // First tries a static, non-public field named after the event, then one named hooks.
        // GetValue(null) works because both fields are static.
        object handlers = (type.GetField(eventName, BindingFlags.Static | BindingFlags.NonPublic) ?? type.GetField("hooks", BindingFlags.Static | BindingFlags.NonPublic)).GetValue(null);
        // A collection counts as hooked when it holds any entry; any other value, such as a
        // delegate, counts when it is not null.
        return handlers is System.Collections.ICollection list ? list.Count > 0 : handlers != null;
    }

    [Fact]
    public void PluginLoadFillsTheGameCatalogs()
    {
        // Single fails on no match or on several; survivors without a body prefab are skipped.
        SurvivorDef survivor = SurvivorCatalog.allSurvivorDefs.Single(s => s.bodyPrefab && s.bodyPrefab.name == "ShadowTheHedgehog");
        Assert.Equal("GALDERIO_SHADOW_THE_HEDGEHOG_BODY_NAME", survivor.displayNameToken);
        Assert.False(string.IsNullOrEmpty(Language.GetString(survivor.displayNameToken)));

        GameObject prefab = BodyCatalog.FindBodyPrefab("ShadowTheHedgehog");
        Assert.Same(survivor.bodyPrefab, prefab);
        CharacterBody body = prefab.GetComponent<CharacterBody>();
        // Base health, regen and jump count are compared together as one tuple.
        Assert.Equal((110f, 1f, 2), (body.baseMaxHealth, body.baseRegen, body.baseJumpCount));
        foreach (System.Type component in new[] { typeof(PowerBoostLogic), typeof(HomingTracker), typeof(ChaosModeController), typeof(SuperSkillReplacer), typeof(ShadowGunController), typeof(UninhibitedController), typeof(MetalSonicAnimation) })
            Assert.NotNull(prefab.GetComponent(component));
        Assert.Equal(typeof(SonicEntityState), EntityStateMachine.FindByCustomName(prefab, "Body").mainStateType.stateType);
        Assert.NotNull(EntityStateMachine.FindByCustomName(prefab, "ShadowGun"));
        Assert.Equal(typeof(ShadowDeath), prefab.GetComponent<CharacterDeathBehavior>().deathState.stateType);

        SkillLocator skills = prefab.GetComponent<SkillLocator>();
        // Each variant becomes its skill name, plus "@" and the unlockable's name when locked. One
        // array then pins the order, the names and which variants need an unlock.
        string[] Variants(GenericSkill slot) => slot.skillFamily.variants.Select(v => v.skillDef.skillName + (v.unlockableDef ? "@" + v.unlockableDef.cachedName : "")).ToArray();
        Assert.Equal(new[] { "GALDERIO_SHADOW_THE_HEDGEHOG_BODY_PRIMARY_MELEE_NAME" }, Variants(skills.primary));
        Assert.Equal(new[] { "GALDERIO_SHADOW_THE_HEDGEHOG_BODY_SECONDARY_SHADOW_BOOM_NAME", "GALDERIO_SHADOW_THE_HEDGEHOG_BODY_SECONDARY_LOCKED_AND_LOADED_NAME@ShadowSkills.Parry" }, Variants(skills.secondary));
        Assert.Equal(new[] { "GALDERIO_SHADOW_THE_HEDGEHOG_BODY_UTILITY_BOOST_NAME" }, Variants(skills.utility));
        Assert.Equal(new[] { "GALDERIO_SHADOW_THE_HEDGEHOG_BODY_SPECIAL_GRAND_SLAM_NAME", "GALDERIO_SHADOW_THE_HEDGEHOG_BODY_SPECIAL_UNINHIBITED_NAME@ShadowSkills.Uninhibited" }, Variants(skills.special));
        Assert.Contains(prefab.GetComponents<GenericSkill>(), s => s.skillFamily.defaultSkillDef.skillName == "DS_GAMING_HEDGEHOG_UTILS_MOMENTUM_PASSIVE_NAME");
        // Every primary variant must be the very object the skill catalog holds at its index.
        Assert.All(skills.primary.skillFamily.variants, v => Assert.Same(v.skillDef, SkillCatalog.GetSkillDef(v.skillDef.skillIndex)));

        // The list is filtered to names the catalog knows, so equality with the full list means
        // all five are registered.
        Assert.Equal(new[] { "ShadowSkills.Parry", "ShadowSkills.Uninhibited", "Skins.Shadow.Alt1", "Skins.Shadow.Alt2", "Skins.Shadow.Alt3" },
            new[] { "ShadowSkills.Parry", "ShadowSkills.Uninhibited", "Skins.Shadow.Alt1", "Skins.Shadow.Alt2", "Skins.Shadow.Alt3" }.Where(n => UnlockableCatalog.GetUnlockableDef(n)).ToArray());
        Assert.Equal(4, body.GetComponent<ModelLocator>().modelTransform.GetComponent<ModelSkinController>().skins.Length);

        // Sixteen buff definitions must carry either prefix.
        Assert.Equal(16, BuffCatalog.allBuffDefs.Count(b => b.name.StartsWith("bdShadow") || b.name.StartsWith("bdSuperShadow")));
        Assert.True(BuffCatalog.FindBuffIndex("bdShadowChaosMode") != BuffIndex.None);
        Assert.True(ProjectileCatalog.FindProjectileIndex("ShadowBoomProjectile") >= 0);
        Assert.Contains(typeof(ChaosBlast), EntityStateCatalog.stateTypes);
        Assert.Contains(typeof(ShadowTrickMessage), R2API.Networking.NetworkingAPI.messageTypes);
        Assert.Contains(typeof(ShadowGunShotMessage), R2API.Networking.NetworkingAPI.messageTypes);

        Assert.True(Hooked(typeof(On.RoR2.HealthComponent), "TakeDamage"));
        Assert.True(Hooked(typeof(On.RoR2.FootstepHandler), "Footstep_string_GameObject"));
        Assert.True(Hooked(typeof(On.RoR2.UserProfile), "OnLogin"));
        Assert.True(Hooked(typeof(On.RoR2.GenericSkill), "ExecuteIfReady"));
        Assert.True(Hooked(typeof(On.RoR2.UI.SkillIcon), "LateUpdate"));
        Assert.True(Hooked(typeof(R2API.RecalculateStatsAPI), "GetStatCoefficients"));
    }
}
