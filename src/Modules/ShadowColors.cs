/*
 * Shared RGBA colors for Shadow's boost effects, with channels from 0 to 1 and all fully opaque.
 * They are grouped into normal, scepter, power and scepter power variants.
 */
using RoR2;
using UnityEngine;

namespace ShadowTheHedgehog.Modules {
    public static class ShadowColors {
        /// <summary>
        /// Each group has a main and a dark shade, and the normal and power groups add a core
        /// shade.
        /// </summary>
        public static readonly Color boost = new Color(0.973f, 0.635f, 0.173f, 1f);
		public static readonly Color boostCore = new Color(1f, 0.95f, 0.8f, 1f);
		public static readonly Color boostDark = new Color(0.9f, 0.35f, 0.05f, 1f);

		public static readonly Color scepterBoost = new Color(1f, 0.5f, 0.15f, 1f);
		public static readonly Color scepterBoostDark = new Color(0.85f, 0.1f, 0.1f, 1f);

		public static readonly Color powerBoost = new Color(0.95f, 0.12f, 0.08f, 1f);
		public static readonly Color powerBoostCore = new Color(1f, 0.85f, 0.8f, 1f);
		public static readonly Color powerBoostDark = new Color(0.55f, 0.02f, 0.02f, 1f);

		public static readonly Color scepterPowerBoost = new Color(1f, 0.2f, 0.35f, 1f);
		public static readonly Color scepterPowerBoostDark = new Color(0.45f, 0f, 0.15f, 1f);
    }
}
