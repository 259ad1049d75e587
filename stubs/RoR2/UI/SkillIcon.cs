// Stand-in for Risk of Rain 2: written from this mod's calls, not the library itself.
using TMPro;
using UnityEngine;

namespace RoR2.UI
{
    public class SkillIcon : MonoBehaviour
    {
        public GenericSkill targetSkill;
        public TextMeshProUGUI cooldownText;
        public int previousCoolDownInt = -1;

        void LateUpdate() => On.RoR2.UI.SkillIcon.RunLateUpdate(this, s => s.UpdateIcon());

        /// <summary>
        /// Only the cooldown text is updated; the game's icon also sets its image and stock count.
        /// </summary>
        void UpdateIcon()
        {
            if (!cooldownText) return;
            int seconds = targetSkill ? Mathf.CeilToInt(targetSkill.cooldownRemaining) : 0;
            if (targetSkill && targetSkill.stock < 1 && seconds > 0)
            {
                if (previousCoolDownInt != seconds)
                {
                    previousCoolDownInt = seconds;
                    cooldownText.SetText(seconds.ToString());
                }
                cooldownText.gameObject.SetActive(true);
            }
            else cooldownText.gameObject.SetActive(false);
        }
    }
}
