/*
 * Once enabled, waits briefly, then plays a sound on this object and, if the effect prefab is
 * loaded, spawns it 2.9 units above; the play ID is kept so that destroying the object stops the
 * sound.
 */
using RoR2;
using ShadowTheHedgehog.Modules;
using UnityEngine;

namespace ShadowTheHedgehog.Components
{
    public class MenuSound : MonoBehaviour
    {
		private uint playID;

		void OnEnable()
        {
            Invoke(nameof(PlaySound), 0.05f); //delay needed so the wwise integration in bepinex can get set up first
        }

		private void PlaySound()
		{
			playID = Util.PlaySound("Play_shadow_chaossnap", this.gameObject);

			if (Assets.chaosControlEffect)
			{
				Vector3 effectPos = transform.position + (Vector3.up * 2.9f);
				try
				{
					EffectManager.SpawnEffect(Assets.chaosControlEffect, new EffectData
					{
						origin = effectPos,
						rotation = Quaternion.identity,
						scale = 1f
					}, false);
				}
				catch (System.Exception ex)
				{
					Log.Warning("[Shadow] menu teleport effect: " + ex.Message);
				}
			}
		}

		private void OnDestroy()
		{
			// Zero means no play was recorded, as when the object is destroyed before the delayed
			// call runs.
			if (playID != 0)
			{
				AkSoundEngine.StopPlayingID(playID);
			}
		}
    }
}
