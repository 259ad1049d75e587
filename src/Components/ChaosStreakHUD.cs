/*
 * Adds a second HUD bar that fills as the current Chaos Mode streak approaches the time
 * Uninhibited needs. Init must run first: it clones the HedgehogUtils boost meter prefab, strips
 * any component whose type is named BoostHUD and attaches this class, and Add returns null if that
 * never happened. Add puts the clone on a body's HUD and, for each spawned instance, sets its body
 * and calls Prepare to place it below the Boost meter and hide the copied decorations. Update then
 * reads ChaosModeController.ChaosTime every frame to set the fill, colour and pulse.
 */
using RoR2;
using RoR2.HudOverlay;
using R2API;
using UnityEngine;
using UnityEngine.UI;
using ShadowTheHedgehog.Modules;
using ShadowTheHedgehog.Modules.Survivors;

namespace ShadowTheHedgehog.Components
{
    // Second bar below the Boost meter: Chaos Mode streak -> Uninhibited readiness (18s).
    // Built from a copy of HedgehogUtils' boost meter prefab; its BoostHUD component is
    // stripped off the copy and this one runs the fill instead.
    public class ChaosStreakHUD : MonoBehaviour
    {
        public CharacterBody body;

        Image background;
        Image fill;
        RectTransform rect;

        public const float scale = 0.6f;
        public const float offsetBelowBoost = 48f;

        float readyPulse;
        bool wasReady;

        static readonly Color fillColor = new Color(1f, 0.82f, 0.15f, 1f);
        readonly static Color readyColor = new Color(1f, 0.95f, 0.55f, 1f);
        readonly static Color backgroundColor = new Color(0f, 0f, 0f, 0.5f);

        static GameObject prefab;

        public static void Init()
        {
            var src = HedgehogUtils.Assets.boostHUD;
            if (!src)
            {
                Log.Warning("[Shadow] Uninhibited meter: HedgehogUtils Boost meter not found");
                return;
            }
            prefab = PrefabAPI.InstantiateClone(src, "ShadowChaosStreakMeter", false);
            foreach (var mb in prefab.GetComponents<MonoBehaviour>())
            {
                // The type is matched by name, so no compile-time reference to it is needed;
                // DestroyImmediate removes it at once, before this class is added.
                if (mb.GetType().Name == "BoostHUD") Object.DestroyImmediate(mb);
            }
            prefab.AddComponent<ChaosStreakHUD>();
        }

        // Adds the meter overlay to the body's HUD; each instance is set up through Prepare.
        public static OverlayController Add(GameObject bodyObject)
        {
            if (!prefab) return null;
            var overlay = HudOverlayManager.AddOverlay(bodyObject, new OverlayCreationParams
            {
                prefab = prefab,
                childLocatorEntry = "CrosshairExtras",
            });
            var owner = bodyObject.GetComponent<CharacterBody>();
            // The lambda captures the owner, so every instance of this overlay reports that body;
            // until body is set, ShouldShow returns false and the bar stays hidden.
            overlay.onInstanceAdded += (_, instance) =>
            {
                var hud = instance.GetComponent<ChaosStreakHUD>();
                if (hud)
                {
                    hud.body = owner;
                    hud.Prepare();
                }
            };
            return overlay;
        }

        void Prepare()
        {
            rect = GetComponent<RectTransform>();
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.localPosition = Vector3.zero;
            // Read the Boost meter's position config, then sit our offset below it.
            float x = 90f, y = -50f;
            // If reading either config value throws, the defaults stay, e.g. (90, -50) places the
            // bar at (90, -98).
            try
            {
                x = HedgehogUtils.Config.BoostMeterLocationX().Value;
                y = HedgehogUtils.Config.BoostMeterLocationY().Value;
            }
            catch { /* defaults */ }
            rect.anchoredPosition = new Vector2(x, y - offsetBelowBoost);
            rect.localScale = Vector3.one * scale;

            var bgRoot = transform.Find("Background");
            // Fill is a child of Background, so disabling the background Image in Update does not
            // hide the fill; both are toggled separately.
            var fillRoot = transform.Find("Background/Fill");
            background = bgRoot ? bgRoot.GetComponent<Image>() : null;
            fill = fillRoot ? fillRoot.GetComponent<Image>() : null;

            // Hide the copied meter's extra backgrounds.
            foreach (var extra in new[] { "BackgroundOuter", "BackgroundBackup", "InfiniteBackground" })
            {
                var t = transform.Find(extra);
                if (t) t.gameObject.SetActive(false);
            }
            foreach (var p in GetComponentsInChildren<ParticleSystem>(true)) p.gameObject.SetActive(false);
            if (background)
            {
                background.fillAmount = 1f;
                background.color = backgroundColor;
            }
        }

        // Shown while Chaos Mode is active, Uninhibited is not, and Uninhibited is the current special.
        bool ShouldShow()
        {
            if (!body || !body.HasBuff(Buffs.chaosModeBuff) || body.HasBuff(Buffs.uninhibitedBuff))
                return false;
            var special = body.skillLocator ? body.skillLocator.special : null;
            return special && special.skillDef == ShadowTheHedgehogCharacter.uninhibitedSkillDef;
        }

        void Update()
        {
            bool shouldShow = ShouldShow();
            if (background) background.enabled = shouldShow;
            // Without a fill Image only the background is toggled and nothing else updates.
            if (!fill) return;
            fill.enabled = shouldShow;
            // Clearing wasReady here makes the bar pulse again the next time it is shown and
            // reaches full.
            if (!shouldShow) { wasReady = false; return; }

            // Example: halfway to the required time gives a fill of 0.5; past it, the ratio clamps
            // to 1 and counts as ready.
            float ratio = Mathf.Clamp01(ChaosModeController.ChaosTime(body)
                / StaticValues.uninhibitedRequiredChaosTime);
            fill.fillAmount = ratio;

            bool ready = ratio >= 1f;
            if (ready && !wasReady) readyPulse = 1f;     // one pulse on becoming ready
            wasReady = ready;
            if (ready)
            {
                // The pulse falls from 1 to 0 at 3 per second, about a third of a second, so the
                // bar briefly grows from 0.6 to at most 0.75 scale.
                readyPulse = Mathf.MoveTowards(readyPulse, 0f, Time.deltaTime * 3f);
                // The colour swings between the fill and ready colours at 6 radians per second,
                // about one cycle per 1.05 seconds.
                float wave = 0.5f + 0.5f * Mathf.Sin(Time.time * 6f);
                fill.color = Color.Lerp(fillColor, readyColor, wave);
                rect.localScale = Vector3.one * scale * (1f + 0.25f * readyPulse);
            }
            else
            {
                fill.color = fillColor;
                rect.localScale = Vector3.one * scale;
            }
        }
    }
}
