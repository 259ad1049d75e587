using System;
using RoR2;
using R2API;
using UnityEngine;
using UnityEngine.Networking;
using HedgehogUtils.Boost;
using ShadowTheHedgehog.Modules;
using ShadowTheHedgehog.Modules.Survivors;
using static ShadowTheHedgehog.Modules.Assets;
using static ShadowTheHedgehog.Modules.Guns;

namespace ShadowTheHedgehog.Components
{
    // Chaos Mode is a temporary form buff. While it is active this controller keeps the boost
    // meter draining faster than it regenerates, so the meter empties and the form ends on its own.
    //
    // While active, a bonus damage token pool (3 tokens/second, max 3) rides alongside, and the
    // one marked enemy gets its own token pool that refills while it stays marked.
    public class ChaosModeController : MonoBehaviour
    {
        CharacterBody body;
        BoostLogic boostLogic;
        GameObject aura;
        bool wasActive;
        public float blastResistance;
        public bool superBlast;
        bool overridingDrain;
        float savedDrain;
        TemporaryVisualEffect auraEffect;
        BurnEffectController burnEffect;
        static BurnEffectController.EffectParams redFireParams;

        // Tokens stocked for the duration of one chaos mode; ServerTakeFightBoost drains them.
        public float chaosTime;
        float fightBoostTokens;

        // Only one enemy can wear the mark at a time. The token pool belongs to the marked
        // enemy and refills only while the victim is alive and marked.
        public CharacterBody markedTarget;
        float markBoostTokens;

        // What the model currently carries.
        int visualKind; // 0 = none, 1 = red, 2 = gold
        GameObject superAura;                  // gold look
        CharacterModel characterModel;
        TemporaryOverlayInstance outline;      // red outline
        static Material redOutline;

        // Draws up to percent from the fight boost tokens and returns what was drawn.
        public float ServerTakeFightBoost(float percent)
        {
            // Draws at most what is stocked, so a request of 5 with 2 tokens returns 2 and leaves
            // 0; tokens never go negative.
            float drawn = Mathf.Min(percent, fightBoostTokens);
            fightBoostTokens -= drawn;
            return drawn;
        }

        // Mark application. Only one enemy can carry the debuff -- marking another one
        // transfers it (old victim's timed Mark cleared, fresh token pool for the new one).
        public void ServerApplyMark(CharacterBody victim)
        {
            // A null victim, or a mark debuff that never registered, leaves the current mark and
            // its pool untouched.
            if (!victim || !Buffs.chaosMarkDebuff) return;
            // Re-marking the same victim only refreshes its stacks and keeps the pool it has built
            // up.
            if (markedTarget != victim)
            {
                if (markedTarget) markedTarget.ClearTimedBuffs(Buffs.chaosMarkDebuff);
                markedTarget = victim;
                markBoostTokens = 0f;
            }
            // Each application refreshes every stack to 4 seconds, with at most 4 stacks.
            Buffs.AddStackRefreshAll(victim, Buffs.chaosMarkDebuff, StaticValues.chaosMarkDuration, StaticValues.chaosMarkMaxStacks);
        }

        int MarkStacks()
        {
            // A dead or destroyed victim counts as zero stacks, which also empties its pool on the
            // next tick.
            if (!markedTarget || !markedTarget.healthComponent || !markedTarget.healthComponent.alive) return 0;
            return markedTarget.GetBuffCount(Buffs.chaosMarkDebuff);
        }

        // Draws from the marked victim's token pool: up to 0.75 per mark stack, scaled by procScale.
        public float ServerTakeMarkBoost(CharacterBody victim, float procScale)
        {
            // Only the currently marked enemy can be drawn from; any other victim yields 0.
            if (!victim || victim != markedTarget) return 0f;
            // With 2 stacks and procScale 1 the draw cap is 1.5, limited further by what the pool
            // holds.
            float drawn = Mathf.Min(StaticValues.chaosMarkBoostPerHitPerStack * MarkStacks() * procScale, markBoostTokens);
            markBoostTokens -= drawn;
            return drawn;
        }

        public static event Action<CharacterBody> onServerChaosStreak;

        /// <summary>
        /// Ready means in Chaos Mode, not yet Uninhibited, and at least 18 seconds into the streak;
        /// the HUD bar fills toward the same 18.
        /// </summary>
        public static bool UninhibitedReady(CharacterBody body)
        {
            return body && body.HasBuff(Buffs.chaosModeBuff) && !body.HasBuff(Buffs.uninhibitedBuff)
                && ChaosTime(body) >= StaticValues.uninhibitedRequiredChaosTime;
        }

        bool HasUninhibitedEquipped()
            => body.skillLocator && body.skillLocator.special
               && body.skillLocator.special.baseSkill == ShadowTheHedgehogCharacter.uninhibitedSkillDef;
        /// <summary>
        /// Returns 0 for a null body or one without this controller.
        /// </summary>
        public static float ChaosTime(CharacterBody body)
        {
            var controller = body ? body.GetComponent<ChaosModeController>() : null;
            return controller ? controller.chaosTime : 0f;
        }

        void Awake()
        {
            body = GetComponent<CharacterBody>();
        }

        void FixedUpdate()
        {
            if (!body) return;
            // Looked up lazily because the boost component may be added after Awake.
            if (!boostLogic) boostLogic = GetComponent<BoostLogic>();
            bool active = body.HasBuff(Buffs.chaosModeBuff);
            // A super blast does not count here, so it neither overrides the drain nor empties the
            // meter.
            bool blast = body.HasBuff(Buffs.chaosBlastBuff) && !superBlast;
            bool uninhibited = body.HasBuff(Buffs.uninhibitedBuff);
            if (boostLogic)
            {
                if (active || blast)
                {
                    // The original drain is captured only on the first overriding tick, so later
                    // ticks cannot save the raised value.
                    if (!overridingDrain)
                    {
                        savedDrain = boostLogic.boostMeterDrain;
                        overridingDrain = true;
                    }

                    // Always drain faster than regen so the meter empties.
                    boostLogic.boostMeterDrain = Mathf.Max(savedDrain, boostLogic.boostRegen + 1f);
                }
                else if (overridingDrain)
                {
                    // On release the drain goes back to the saved value, but never below 36.
                    boostLogic.boostMeterDrain = Mathf.Max(savedDrain, 36f);
                    overridingDrain = false;
                }
            }

            if (NetworkServer.active && boostLogic && blast)
            {
                // Chaos Blast empties the meter.
                boostLogic.RemoveBoost(boostLogic.maxBoostMeter);
            }

            if (active)
            {
                if (NetworkServer.active && boostLogic && uninhibited)
                {
                    // Uninhibited holds the meter full.
                    boostLogic.AddBoost(boostLogic.maxBoostMeter);
                }
                else if (NetworkServer.active && boostLogic)
                {
                    // Drain past the regen; the form ends once the meter is empty.
                    // Removes regen plus 10 per second, so the meter falls by a net 10 per second.
                    boostLogic.RemoveBoost((boostLogic.boostRegen + StaticValues.chaosModeBoostDrainPerSecond) * Time.fixedDeltaTime);
                    if (boostLogic.boostMeter <= 0f)
                    {
                        // Dropping active here lets the end-of-form cleanup below run on this same
                        // tick.
                        body.RemoveBuff(Buffs.chaosModeBuff);
                        active = false;
                    }
                }

                // The special does not recharge while Chaos Mode is active.
                if (body.hasEffectiveAuthority && body.skillLocator && body.skillLocator.special)
                {
                    // Holding the stopwatch at zero stops the special from recharging.
                    body.skillLocator.special.rechargeStopwatch = 0f;
                }
            }

            // When the form ends, all special stocks are spent and the recharge restarts from
            // zero.
            if (wasActive && !active && body.hasEffectiveAuthority
                && body.skillLocator && body.skillLocator.special)
            {
                var special = body.skillLocator.special;
                if (special.stock > 0) special.DeductStock(special.stock);
                special.rechargeStopwatch = 0f;
            }

            // Runs for every body with the buff (host and remote clients).
            float prevTime = chaosTime;
            // Any tick without the buff resets the streak timer and the fight token pool to zero.
            chaosTime = active ? chaosTime + Time.fixedDeltaTime : 0f;
            // Refills at 3 per second up to a cap of 3, so an empty pool is full after 1 second.
            fightBoostTokens = active ? Mathf.Min(StaticValues.chaosModeBoostPerSecondCap,
                fightBoostTokens + StaticValues.chaosModeBoostPerSecondCap * Time.fixedDeltaTime) : 0f;
            float markCap = StaticValues.chaosMarkCapPerSecondPerStack * MarkStacks();
            // The mark pool refills at its stack count per second, capped at that count; 3 stacks
            // reach 3 after 1 second.
            markBoostTokens = active && markCap > 0f
                ? Mathf.Min(markCap, markBoostTokens + markCap * Time.fixedDeltaTime)
                : 0f;
            // The previous-time check makes the flash fire once, on the tick the streak crosses 18
            // seconds.
            if (prevTime < StaticValues.uninhibitedRequiredChaosTime && chaosTime >= StaticValues.uninhibitedRequiredChaosTime
                && !uninhibited && HasUninhibitedEquipped())
                ReadyFlash();

            if (superAura)
            {
                if (!characterModel) characterModel = body.modelLocator && body.modelLocator.modelTransform
                    ? body.modelLocator.modelTransform.GetComponent<CharacterModel>() : null;
                // The gold aura is hidden while the model is invisible; if no model is found it
                // stays shown.
                superAura.SetActive(!characterModel || characterModel.invisibilityCount <= 0);
            }

            // Fires once when the streak passes 20 seconds.
            if (NetworkServer.active && prevTime < 20f && chaosTime >= 20f)
                onServerChaosStreak?.Invoke(body);

            // Visuals are only rebuilt when the kind changes, so the old set is always torn down
            // before the new one is made.
            int kind = !active ? 0 : uninhibited ? 2 : 1;
            if (kind != visualKind)
            {
                RemoveVisuals();
                if (kind != 0) CreateVisuals(kind == 2);
                visualKind = kind;
            }

            wasActive = active;
        }

        void ReadyFlash()
        {
            var pos = body.corePosition;
            if (superDissolveFlash)
                EffectManager.SpawnEffect(superDissolveFlash, new EffectData { origin = pos }, false);
            var ring = ShadowRings.FlashPrefab();
            if (ring) EffectManager.SpawnEffect(ring, new EffectData { origin = pos }, false);
            // Falls back to the boost change cue if the ready cue does not play.
            if (Util.PlaySound("Play_shadow_ring_uninhibited_ready", gameObject) == 0u)
                Util.PlaySound("Play_sonicthehedgehog_boost_change", gameObject);
        }

        void CreateVisuals(bool gold)
        {
            if (gold)
            {
                var modelLocator = body.modelLocator;
                var childLocator = modelLocator && modelLocator.modelTransform
                    ? modelLocator.modelTransform.GetComponent<ChildLocator>() : null;
                var chest = childLocator ? childLocator.FindChild("Chest") : null;
                // Falls back to the core, then the body root, when the model has no Chest child.
                if (!chest) chest = body.coreTransform ? body.coreTransform : body.transform;
                if (HedgehogUtils.Assets.superFormAura)
                {
                    superAura = UnityEngine.Object.Instantiate(HedgehogUtils.Assets.superFormAura, chest);
                    superAura.transform.localScale = Vector3.one * body.radius;
                }
                return;
            }

            var model = body.modelLocator;
            var modelTransform = model ? model.modelTransform : null;

            GameObject auraPrefab = chaosModeAuraEffect;
            if (auraPrefab)
            {
                aura = UnityEngine.Object.Instantiate(auraPrefab, body.corePosition,
                    Quaternion.identity);
                auraEffect = aura.GetComponent<TemporaryVisualEffect>();
                if (auraEffect)
                {
                    // Parented to the body's core so the effect follows the player.
                    auraEffect.parentTransform = body.coreTransform;
                    auraEffect.visualState = TemporaryVisualEffect.VisualState.Enter;
                    auraEffect.healthComponent = body.healthComponent;
                    auraEffect.radius = body.radius;
                }
                else aura.transform.SetParent(body.coreTransform ? body.coreTransform : body.transform, true);
            }

            AddRedOutline();

            BurnEffectController.EffectParams flameParams = GetRedFireParams();
            if (modelTransform && flameParams != null)
            {
                burnEffect = modelTransform.gameObject.AddComponent<BurnEffectController>();
                burnEffect.effectType = flameParams;
                burnEffect.target = modelTransform.gameObject;
            }

        }

        void AddRedOutline()
        {
            // The recolored outline material is static, so it is built once and reused by every
            // instance.
            if (!redOutline && HedgehogUtils.Assets.superFormOverlay)
            {
                redOutline = RecolorMaterialToChaosRed(HedgehogUtils.Assets.superFormOverlay);
                if (redOutline)
                {
                    redOutline.name = "matShadowChaosModeOutline";
                    Log.Info("[Shadow] Chaos Mode outline from shader "
                        + (redOutline.shader ? redOutline.shader.name : "?"));
                }
            }

            if (!characterModel) characterModel = body.modelLocator && body.modelLocator.modelTransform
                ? body.modelLocator.modelTransform.GetComponent<CharacterModel>() : null;

            if (outline == null && characterModel && redOutline)
            {
                outline = TemporaryOverlayManager.AddOverlay(characterModel.gameObject);
                outline.originalMaterial = redOutline;
                // Kept on end so RemoveVisuals controls teardown, and not transmitted so it stays
                // local.
                outline.destroyComponentOnEnd = false;
                outline.inspectorCharacterModel = characterModel;
                outline.transmit = false;
                outline.Start();
            }
        }

        // The red fire effect: the normal burn effect recolored to chaos red, built once and shared.
        static BurnEffectController.EffectParams GetRedFireParams()
        {
            // Stays null until the game's normal burn effect exists; later calls retry.
            if (redFireParams == null && BurnEffectController.normalEffect != null)
            {
                var normal = BurnEffectController.normalEffect;
                GameObject redFire = null;
                if (normal.fireEffectPrefab)
                {
                    redFire = PrefabAPI.InstantiateClone(normal.fireEffectPrefab, "ShadowChaosModeFire",
                        false);
                    RecolorToChaosRed(redFire);
                }
                redFireParams = new BurnEffectController.EffectParams
                {
                    overlayMaterial = normal.overlayMaterial
                        ? RecolorMaterialToChaosRed(normal.overlayMaterial) : null,
                    fireEffectPrefab = redFire,
                    startSound = null,
                    stopSound = null,
                };
            }
            return redFireParams;
        }

        void RemoveVisuals()
        {
            if (outline != null) { outline.Destroy(); outline = null; }
            if (superAura)
            {
                UnityEngine.Object.Destroy(superAura);
                superAura = null;
            }
            if (auraEffect) auraEffect.visualState = TemporaryVisualEffect.VisualState.Exit;
            if (aura)
            {
                // A delay of 0.5 seconds lets the effect play its exit state before it is
                // destroyed.
                UnityEngine.Object.Destroy(aura, auraEffect ? 0.5f : 0f);
            }
            aura = null;
            auraEffect = null;
            if (burnEffect)
            {
                UnityEngine.Object.Destroy(burnEffect);
                burnEffect = null;
            }

        }

        void OnDestroy()
        {
            RemoveVisuals();
        }
    }
}
