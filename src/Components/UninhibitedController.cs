/*
 * Runs Shadow's Uninhibited mode on one character. The server keeps a float drain meter and
 * mirrors it as stacks of a drain buff. The owning client reads those stacks to force a knockdown
 * at the cap, and it times a skill-4 hold that other code checks through HoldComplete and clears
 * with ConsumeHold. Drain grows while the mode buff is present, faster the longer the mode lasts,
 * and recovers once the buff is gone. ServerRegain vents drain out of a token budget that refills
 * each tick. Every instance plays the loop sound, outline, aura and pulsing warning from the
 * replicated buffs.
 */
using EntityStates;
using HedgehogUtils.Forms;
using R2API.Networking;
using RoR2;
using RoR2.HudOverlay;
using ShadowTheHedgehog.Modules;
using UnityEngine;
using UnityEngine.Networking;
namespace ShadowTheHedgehog.Components
{
	/// <summary>
	/// Server mode state, drain meter and presentation for Shadow's Uninhibited (Chaos + Skill 4).
	/// </summary>
	public class UninhibitedController : MonoBehaviour
    {
		private CharacterBody body;
		private FormComponent form;

		private float modeTime;
		private float drain;
		private float regainTokens;
		private bool drainInitialized;

		/// <summary>
		/// Each percent of drain is ten buff stacks, so a drain cap of 100 percent gives MaxStacks
		/// of 1000.
		/// </summary>
		public const int stacksPerPercent = 10;
		public static int MaxStacks => Mathf.RoundToInt(StaticValues.uninhibitedDrainCap * stacksPerPercent);

		private static GameObject warningTemplate;
		private static bool warningTemplateFailed;
		private GameObject warning;

		private float pulseTimer;

		private float holdTimer;
		private bool needsRelease;
		/// <summary>
		/// The hold counts as complete after 0.3 seconds of continuous counting.
		/// </summary>
		public bool HoldComplete => holdTimer >= 0.3f;

		/// <summary>
		/// After a hold is consumed, skill 4 must be released before the timer can count again, so
		/// one long press cannot trigger twice.
		/// </summary>
		public void ConsumeHold()
		{
			holdTimer = 0;
			needsRelease = true;
		}

		private void TrackHold(float dt)
		{
			var ib = body.inputBank;
			if (!ib || !ib.skill4.down)
			{
				needsRelease = false;
				holdTimer = 0;
				return;
			}
			// The timer grows only while no release is pending and the mode is active or ready;
			// any other frame resets it, so the hold must be unbroken.
			if (!needsRelease && (Active || ChaosModeController.UninhibitedReady(body)))
				holdTimer += dt;
			else
				holdTimer = 0;
		}

		public static UninhibitedController Get(CharacterBody body) => body ? body.GetComponent<UninhibitedController>() : null;
		public bool Active => body && body.HasBuff(Buffs.uninhibitedBuff);
		/// <summary>
		/// For example, 250 drain stacks read as 25 percent.
		/// </summary>
		public float DrainPercent => body ? body.GetBuffCount(Buffs.uninhibitedDrainBuff) / (float)stacksPerPercent : 0;

		public const string loopSound = "Play_shadow_uninhibited_loop";
		public const string loopStopSound = "Stop_shadow_uninhibited_loop";
		private uint loopId;

		private TemporaryOverlayInstance outline;
		private UninhibitedAura aura;
		private CharacterModel characterModel;
		private OverlayController streakMeter;

		private void Awake() => body = GetComponent<CharacterBody>();
		private void Start() => streakMeter = ChaosStreakHUD.Add(gameObject);

		private bool IsSuper()
		{
			if (!form)
				form = GetComponent<FormComponent>();
			return form && form.activeForm == HedgehogUtils.Forms.SuperForm.SuperFormDef.superFormDef;
		}

		private void FixedUpdate()
		{
			if (!body)
				return;

			if (NetworkServer.active)
				ServerUpdate(Time.fixedDeltaTime);
			// Hold tracking reads the input bank, so it runs only where this body has authority.
			if (body.hasEffectiveAuthority)
				TrackHold(Time.fixedDeltaTime);

			// The replicated stack count drives the knockdown, so the authority side can act
			// without seeing the server's float meter.
			if (body.hasEffectiveAuthority && Active && body.GetBuffCount(Buffs.uninhibitedDrainBuff) >= MaxStacks)
				ForceOut();
		}

		private void ServerUpdate(float dt)
		{
			// Seeding from the existing buff count keeps a newly started server component from
			// resetting a meter that is already in progress.
			if (!drainInitialized)
			{
				drain = body.GetBuffCount(Buffs.uninhibitedDrainBuff);
				drainInitialized = true;
			}

			if (IsSuper())
			{
				// Super Shadow never holds his own Uninhibited form and never drains it.
				if (Active)
					body.RemoveBuff(Buffs.uninhibitedBuff);
				drain = 0;
				modeTime = 0;
			}
			else if (Active)
			{
				modeTime += dt;
				// The drain rate ramps linearly with time in the mode. With a start of 2 and a
				// ramp of 0.5, after 4 seconds the rate is 4 percent per second, which is 40
				// stacks per second or 0.8 stacks per 0.02-second tick.
				float rate = StaticValues.uninhibitedDrainStart + StaticValues.uninhibitedDrainRampPerSecond * modeTime;
				drain = Mathf.Min(MaxStacks, drain + rate * stacksPerPercent * dt);

				float regainCap = StaticValues.uninhibitedRegainCapPerSecond * stacksPerPercent;
				// Regain tokens refill at the regain cap per second, and they never hold more than
				// one second's worth.
				regainTokens = Mathf.Min(regainCap, regainTokens + regainCap * dt);
			}
			else
			{
				modeTime = 0;
				regainTokens = 0;
				drain = Mathf.Max(0, drain - StaticValues.uninhibitedRecoveryPerSecond * stacksPerPercent * dt);
			}

			// The small tolerance stops float error from adding a stack: 12.0004 becomes 12 while
			// 12.3 becomes 13. The buff is written only when the count changes.
			int next = Mathf.Clamp(Mathf.CeilToInt(drain - 0.001f), 0, MaxStacks);
			if (next != body.GetBuffCount(Buffs.uninhibitedDrainBuff))
				body.SetBuffCount(Buffs.uninhibitedDrainBuff.buffIndex, next);
		}

		/// <summary>
		/// Vents at most the available tokens, so regain is rate-limited. With percent 5 (50
		/// stacks) and 30 tokens, drain drops by 30 and the tokens reach zero.
		/// </summary>
		public void ServerRegain(float percent)
		{
			if (!NetworkServer.active || !Active || percent <= 0)
				return;
			float vent = Mathf.Min(regainTokens, percent * stacksPerPercent);
			regainTokens -= vent;
			drain = Mathf.Max(0, drain - vent);
		}

		private void ForceOut()
		{
			var sm = EntityStateMachine.FindByCustomName(gameObject, "Body");
			// Skipping when the knockdown is current or queued keeps each later tick from
			// re-interrupting the state machine.
			if (!sm || sm.state is SkillStates.UninhibitedKnockdown || sm.nextState is SkillStates.UninhibitedKnockdown)
				return;
			sm.SetInterruptState(new SkillStates.UninhibitedKnockdown(), InterruptPriority.Death);
		}

		private void Update()
		{
			UpdateActiveEffects(Active);

			float percent = DrainPercent;
			// The warning shows only in the mode and from the warning threshold up to the cap.
			bool warned = Active && percent >= StaticValues.uninhibitedWarningAt;
			if (warned && !warning)
			{
				warning = CreateWarning();
				pulseTimer = 0;
			}
			else if (!warned && warning)
			{
				Destroy(warning);
				warning = null;
			}

			if (warned && warning)
			{
				// Danger runs from 0 at the threshold to 1 at the cap, so the pulse interval
				// shrinks from 0.9 to 0.22 seconds.
				float danger = Mathf.InverseLerp(StaticValues.uninhibitedWarningAt, StaticValues.uninhibitedDrainCap, percent);
				pulseTimer -= Time.deltaTime;
				if (pulseTimer <= 0)
				{
					pulseTimer = Mathf.Lerp(0.9f, 0.22f, danger);
					Pulse(danger);
				}
			}
		}

		private void OnDestroy()
		{
			if (aura)
				Destroy(aura);
			if (streakMeter != null)
			{
				HudOverlayManager.RemoveOverlay(streakMeter);
				streakMeter = null;
			}
			if (outline != null)
			{
				outline.Destroy();
				outline = null;
			}
			// A loopId of 1 is only the no-sound marker, not a real playing ID, so it is never
			// stopped.
			if (loopId > 1)
				AkSoundEngine.StopPlayingID(loopId);
			if (warning)
				Destroy(warning);
		}

		private void UpdateActiveEffects(bool active)
		{
			if (active && loopId == 0)
			{
				loopId = Util.PlaySound(loopSound, gameObject);
				if (loopId == 0)
					loopId = 1; // marker so a later Active check does not spam PlaySound
			}
			else if (!active && loopId != 0)
			{
				if (loopId > 1)
					AkSoundEngine.StopPlayingID(loopId);
				Util.PlaySound(loopStopSound, gameObject);
				loopId = 0;
			}

			// The model lookup is retried each frame until a CharacterModel is found.
			if (!characterModel)
				characterModel = body.modelLocator && body.modelLocator.modelTransform ? body.modelLocator.modelTransform.GetComponent<CharacterModel>() : null;

			if (active && outline == null && characterModel && HedgehogUtils.Assets.superFormOverlay)
			{
				outline = TemporaryOverlayManager.AddOverlay(characterModel.gameObject);
				outline.originalMaterial = HedgehogUtils.Assets.superFormOverlay;
				// The outline persists until the mode ends, when it is destroyed by hand.
				outline.destroyComponentOnEnd = false;
				outline.inspectorCharacterModel = characterModel;
				outline.transmit = false;
				outline.Start();
			}
			else if (!active && outline != null)
			{
				outline.Destroy();
				outline = null;
			}

			if (active && !aura && characterModel)
				aura = UninhibitedAura.Create(characterModel.transform);
			else if (!active && aura)
			{
				Destroy(aura);
				aura = null;
			}
		}

		private void Pulse(float danger)
		{
			if (!characterModel)
				characterModel = body.modelLocator && body.modelLocator.modelTransform ? body.modelLocator.modelTransform.GetComponent<CharacterModel>() : null;

			Material glowMaterial = HedgehogUtils.Assets.superFormGlowingMaterial;
			if (characterModel && glowMaterial)
			{
				var overlay = TemporaryOverlayManager.AddOverlay(characterModel.gameObject);
				// Each pulse is a short glow that fades from full to zero over 0.3 seconds and
				// then removes itself.
				overlay.duration = 0.3f;
				overlay.animateShaderAlpha = true;
				overlay.alphaCurve = AnimationCurve.EaseInOut(0, 1, 1, 0);
				overlay.destroyComponentOnEnd = true;
				overlay.originalMaterial = glowMaterial;
				overlay.inspectorCharacterModel = characterModel;
				overlay.transmit = false;
				overlay.Start();
			}

			GameObject prefab = ShadowRings.FlashPrefab();
			if (prefab)
				EffectManager.SpawnEffect(prefab, new EffectData { origin = body.corePosition }, false);

			// The pulse sound plays only on the authority side, while the flash and glow show on
			// every instance.
			if (body.hasEffectiveAuthority)
				Util.PlaySound("Play_sonicthehedgehog_boost_change", gameObject);
		}

		private GameObject CreateWarning()
		{
			GameObject template = WarningTemplate();
			if (!template || !body)
				return null;

			Transform parent = body.coreTransform ? body.coreTransform : body.transform;
			var fx = Instantiate(template, parent);
			fx.transform.localPosition = Vector3.zero;
			fx.transform.localRotation = Quaternion.identity;
			// The warning scales with body radius but never goes below 0.3.
			fx.transform.localScale = Vector3.one * Mathf.Max(0.3f, body.radius);
			fx.SetActive(true);
			foreach (var particle in fx.GetComponentsInChildren<ParticleSystem>())
				particle.Play(false);
			return fx;
		}

		private static GameObject WarningTemplate()
		{
			// Success and failure are both cached, so a missing source is looked up and logged
			// only once.
			if (warningTemplate || warningTemplateFailed)
				return warningTemplate;

			GameObject source = HedgehogUtils.Assets.superFormWarning;
			if (!source)
			{
				warningTemplateFailed = true;
				Log.Warning("[Shadow] Uninhibited: HedgehogUtils Super warning effect not found, no warning flashes");
				return null;
			}

			var holder = new GameObject("ShadowUninhibitedWarningTemplates");
			// Cloning under an inactive holder keeps the copy's components from waking before they
			// are stripped.
			holder.SetActive(false);
			warningTemplate = Object.Instantiate(source, holder.transform);
			warningTemplate.name = "ShadowUninhibitedWarning";
			// Only transforms and particle parts are kept. Extra passes remove components that
			// could not go while another component still depended on them.
			for (int pass = 0; pass < 3; pass++)
				foreach (var component in warningTemplate.GetComponentsInChildren<Component>(true))
					if (component && component is not Transform && component is not ParticleSystem && component is not ParticleSystemRenderer)
						Object.DestroyImmediate(component);
			foreach (var particle in warningTemplate.GetComponentsInChildren<ParticleSystem>(true))
			{
				var main = particle.main;
				main.playOnAwake = false;
				main.loop = true;
			}
			// The template stays inactive, so each instance waits for its SetActive call in
			// CreateWarning.
			warningTemplate.SetActive(false);
			warningTemplate.transform.SetParent(null, false);
			// The detached template survives scene loads and is reused by every controller.
			Object.DontDestroyOnLoad(warningTemplate);
			Object.Destroy(holder);
			return warningTemplate;
		}
	}
}
