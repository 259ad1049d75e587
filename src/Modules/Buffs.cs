/*
 * Creates the mod's buff and debuff definitions at load time and keeps each one in a static field
 * for other code to read. RegisterBuffs must run before any of those fields is used, because each
 * stays null until it is assigned there. Every definition goes through AddNewBuff, which builds
 * the BuffDef and passes it to Content.AddBuffDef. Icons come from vanilla legacy BuffDefs, from
 * the mod's asset bundle, or from LegacyIcon's lookup with a fallback. AddStackRefreshAll applies
 * a registered stackable buff as timed stacks that share one refreshed timer.
 */
using R2API;
using RoR2;
using ShadowTheHedgehog.Components;
using UnityEngine;

namespace ShadowTheHedgehog.Modules
{
    public static class Buffs
    {
        internal static BuffDef boostBuff;
        internal static BuffDef superBoostBuff;
        internal static BuffDef ballBuff;
        internal static BuffDef sonicBoomDebuff;
        internal static BuffDef crossSlashDebuff;
        internal static BuffDef chaosSpearDebuff;

        internal static BuffDef chaosControlBuff;
        internal static BuffDef chaosModeBuff;
        internal static BuffDef chaosBlastBuff;
        internal static BuffDef timeStopDebuff;

        internal static BuffDef gunHasteBuff;
        internal static BuffDef gunShredDebuff;
        internal static BuffDef chaosMarkDebuff;

        internal static BuffDef uninhibitedBuff;
        internal static BuffDef uninhibitedDrainBuff;
        internal static BuffDef uninhibitedExhaustedBuff;

        internal static void RegisterBuffs()
        {
            boostBuff = AddNewBuff("bdShadowBoost", LegacyResourcesAPI.Load<BuffDef>("BuffDefs/CloakSpeed").iconSprite, ShadowColors.boost, false, false);
            superBoostBuff = AddNewBuff("bdSuperShadowBoost", LegacyResourcesAPI.Load<BuffDef>("BuffDefs/CloakSpeed").iconSprite, new Color(1f, 0.9f, 0f), false, false);

            ballBuff = AddNewBuff("bdShadowBallArmor", Assets.mainAssetBundle.LoadAsset<Sprite>("texBallBuffIcon"), ShadowColors.boost, false, false);

            // This is the only buff registered with isHidden true, which needs the six-argument
            // overload; every other call uses the five-argument form, which passes false.
            chaosControlBuff = AddNewBuff("bdShadowChaosControl", LegacyResourcesAPI.Load<BuffDef>("BuffDefs/HiddenInvincibility").iconSprite, ShadowColors.boost, false, false, true);
            chaosModeBuff = AddNewBuff("bdShadowChaosMode", LegacyResourcesAPI.Load<BuffDef>("BuffDefs/CloakSpeed").iconSprite, ShadowColors.powerBoost, false, false);
            chaosBlastBuff = AddNewBuff("bdShadowChaosBlast", LegacyResourcesAPI.Load<BuffDef>("BuffDefs/ArmorBoost").iconSprite, ShadowColors.powerBoost, false, false);
            timeStopDebuff = AddNewBuff("bdShadowTimeStop", LegacyResourcesAPI.Load<BuffDef>("BuffDefs/Slow80").iconSprite, new Color(0.75f, 0.85f, 1f), false, true);

            // This debuff and sonicBoomDebuff load the same bundle sprite and differ only in name
            // and colour; both stack and both count as debuffs.
            chaosSpearDebuff = AddNewBuff("bdShadowChaosSpearDebuff", Assets.mainAssetBundle.LoadAsset<Sprite>("texSonicBoomDebuffIcon"), new Color(1f, 0.25f, 0.2f), true, true);
            sonicBoomDebuff = AddNewBuff("bdShadowShadowBoomDebuff", Assets.mainAssetBundle.LoadAsset<Sprite>("texSonicBoomDebuffIcon"), new Color(1f, 1f, 1f), true, true);
            gunHasteBuff = AddNewBuff("bdShadowGunHaste", LegacyIcon("BuffDefs/AttackSpeedOnCrit", "BuffDefs/CloakSpeed"), new Color(1f, 0.75f, 0.2f), true, false);
            gunShredDebuff = AddNewBuff("bdShadowGunShred", LegacyIcon("BuffDefs/Pulverized", "BuffDefs/Weak"), new Color(0.85f, 0.5f, 0.2f), true, true);
            // Uses the sprite from ShadowModel.Icon when it is non-null; otherwise LegacyIcon
            // tries the DeathMark BuffDef and then Weak.
            chaosMarkDebuff = AddNewBuff("bdShadowChaosMark", ShadowModel.Icon("texChaosMarkIcon") ?? LegacyIcon("BuffDefs/DeathMark", "BuffDefs/Weak"), new Color(0.95f, 0.1f, 0.12f), true, true);
            crossSlashDebuff = AddNewBuff("bdShadowCrossSlashDebuff", Assets.mainAssetBundle.LoadAsset<Sprite>("texCrossSlashDebuffIcon"), new Color(1f, 1f, 1f), true, true);
            uninhibitedBuff = AddNewBuff("bdShadowUninhibited", LegacyResourcesAPI.Load<BuffDef>("BuffDefs/CloakSpeed").iconSprite, new Color(1f, 0.82f, 0.25f), false, false);
            uninhibitedExhaustedBuff = AddNewBuff("bdShadowUninhibitedExhausted", LegacyIcon("BuffDefs/Weak", "BuffDefs/Slow80"), new Color(0.75f, 0.45f, 0.15f), false, false);
            // The drain state stacks but is not flagged as a debuff, unlike the exhausted state
            // above, which neither stacks nor counts as a debuff.
            uninhibitedDrainBuff = AddNewBuff("bdShadowUninhibitedDrain", LegacyIcon("BuffDefs/PermanentCurse", "BuffDefs/Weak"), new Color(1f, 0.7f, 0.2f), true, false);
        }

        private static Sprite LegacyIcon(string path, string fallback)
        {
            // The fallback path is loaded only when the main path returns null.
            BuffDef def = LegacyResourcesAPI.Load<BuffDef>(path) ?? LegacyResourcesAPI.Load<BuffDef>(fallback);
            // If neither BuffDef loads, this returns null and the buff is registered with no icon.
            return def ? def.iconSprite : null;
        }

        /// <summary>
        /// Apply a stacking buff by REFRESHING every existing instance's timer
        /// and adding a new stack only up to the cap.
        /// </summary>
        internal static void AddStackRefreshAll(CharacterBody body, BuffDef buff, float duration, int maxStacks)
        {
            // Returns with no effect when the body or the buff is null or destroyed.
            if (!body || !buff)
                return;
            // Every timed instance of this buff has its timer reset to the full duration, so all
            // stacks expire together. Example with maxStacks 3: stacks at 0.4 s and 1.5 s both
            // become duration, then a third is added; with three stacks present, all three are
            // refreshed and none is added.
            foreach (CharacterBody.TimedBuff timed in body.timedBuffs)
                if (timed.buffIndex == buff.buffIndex)
                    timed.timer = duration;
            // GetBuffCount counts every stack the body carries, so the cap is checked after the
            // refresh. A new timed stack is added only while the count is below maxStacks, so a
            // maxStacks of zero or less adds nothing.
            if (body.GetBuffCount(buff) < maxStacks)
                body.AddTimedBuff(buff, duration);
        }

        internal static BuffDef AddNewBuff(string buffName, Sprite buffIcon, Color buffColor, bool canStack, bool isDebuff)
        {
            return AddNewBuff(buffName, buffIcon, buffColor, canStack, isDebuff, false);
        }

        /// <summary>
        /// Builds the BuffDef as a ScriptableObject, fills in its display and stacking flags, and
        /// hands it to Content.AddBuffDef; the returned object is the same one stored in the static
        /// fields.
        /// </summary>
        internal static BuffDef AddNewBuff(string buffName, Sprite buffIcon, Color buffColor, bool canStack, bool isDebuff, bool isHidden)
        {
            BuffDef buffDef = ScriptableObject.CreateInstance<BuffDef>();
            buffDef.name = buffName;
            buffDef.buffColor = buffColor;
            buffDef.canStack = canStack;
            buffDef.isDebuff = isDebuff;
            // Cleared so the buff is not tied to any elite.
            buffDef.eliteDef = null;
            buffDef.iconSprite = buffIcon;
            buffDef.isHidden = isHidden;

            Content.AddBuffDef(buffDef);

            return buffDef;
        }
    }
}
