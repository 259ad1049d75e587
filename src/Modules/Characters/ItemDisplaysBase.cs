/*
 * Fills an item display rule set: a fresh list goes to the subclass to fill, then it is stored as
 * the set's array, replacing any groups the set already held.
 */
using System.Collections.Generic;
using RoR2;

namespace ShadowTheHedgehog.Modules.Characters {
    public abstract class ItemDisplaysBase {
        protected abstract void SetItemDisplayRules(List<ItemDisplayRuleSet.KeyAssetRuleGroup> itemDisplayRules);

        public void SetItemDisplays(ItemDisplayRuleSet itemDisplayRuleSet) {
            var displayRules = new List<ItemDisplayRuleSet.KeyAssetRuleGroup>();
            SetItemDisplayRules(displayRules);
            itemDisplayRuleSet.keyAssetRuleGroups = displayRules.ToArray();
        }
    }
}
