/*
 * Supplies this survivor's item display rules; the override adds nothing to the list it is given.
 */
using RoR2;
using RoR2.ContentManagement;
using SakuraMod.Modules;
using SakuraMod.Modules.Characters;
using System.Collections.Generic;
using UnityEngine;

namespace SakuraMod.Survivors.Sakura {
    public class SakuraItemDisplays : ItemDisplaysBase {
        protected override void SetItemDisplayRules(List<ItemDisplayRuleSet.KeyAssetRuleGroup> itemDisplayRules) {
        }
    }
}
