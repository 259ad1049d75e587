// Stand-in for HedgehogUtils: written from this mod's calls, not the library itself.
using HedgehogUtils.Boost.SkillDefs;
using R2API;
using RoR2;
using RoR2.HudOverlay;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace HedgehogUtils.Boost
{
    // The body's boost meter: drained by the Boost state, regenerating while not boosting.
    public class BoostLogic : MonoBehaviour
    {
        public float maxBoostMeter = 100f;
        public float boostMeter = 100f;
        public float boostRegen = 10f;
        public float boostMeterDrain = 36f;
        public bool boostDraining;
        public const float availableAgainFraction = 0.25f;
        bool outOfBoost;
        protected CharacterBody body;

        public float predictedMeter => boostMeter;
        public bool boostExists => body && body.skillLocator && body.skillLocator.utility && body.skillLocator.utility.skillDef is IBoostSkill;
        public bool boostAvailable => boostExists && !outOfBoost;

        protected virtual void Awake() { body = GetComponent<CharacterBody>(); }

        protected virtual void Start()
        {
            var motor = GetComponent<CharacterMotor>();
            if (motor) motor.onHitGroundAuthority += (ref CharacterMotor.HitGroundInfo info) => { if (boostAvailable) Restock(); };
            if (!Assets.boostHUD || !Util.HasEffectiveAuthority(gameObject)) return;
            var overlay = HudOverlayManager.AddOverlay(gameObject, new OverlayCreationParams { prefab = Assets.boostHUD, childLocatorEntry = "CrosshairExtras" });
            overlay.onInstanceAdded += (_, instance) => { var hud = instance.GetComponent<BoostHUD>(); if (hud) hud.boostLogic = this; };
        }

        protected virtual void FixedUpdate()
        {
            if (NetworkServer.active && !boostDraining && boostExists && boostMeter < maxBoostMeter)
                AddBoost(boostRegen * Time.fixedDeltaTime);
        }

        public void AddBoost(float amount) => SetMeter(boostMeter + amount);
        public void RemoveBoost(float amount) => SetMeter(boostMeter - amount);
        public void InstantChangeBoostMeter(float change) => SetMeter(boostMeter + change);

        void SetMeter(float value)
        {
            boostMeter = Mathf.Clamp(value, 0f, maxBoostMeter);
            if (boostMeter <= 0f) outOfBoost = true;
            else if (outOfBoost && boostMeter >= maxBoostMeter * availableAgainFraction) { outOfBoost = false; Restock(); }
        }

        void Restock()
        {
            var utility = body && body.skillLocator ? body.skillLocator.utility : null;
            if (utility) utility.stock = utility.maxStock;
        }

        public static void BoostStats(CharacterBody body, RecalculateStatsAPI.StatHookEventArgs args, float moveSpeedBonus)
        {
            if (body) args.moveSpeedMultAdd += moveSpeedBonus;
        }
    }

    public class BoostHUD : MonoBehaviour
    {
        public Image fill;
        public BoostLogic boostLogic;

        void Update()
        {
            if (!fill || !boostLogic) return;
            fill.fillAmount = boostLogic.boostMeter / Mathf.Max(1f, boostLogic.maxBoostMeter);
            var skills = boostLogic.GetComponent<SkillLocator>();
            if (skills && skills.utility && skills.utility.skillDef is IBoostSkill sd) fill.color = sd.boostHUDColor;
        }
    }
}
