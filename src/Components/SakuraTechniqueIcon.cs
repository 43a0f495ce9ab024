using RoR2;
using RoR2.UI;
using SurvivorFramework.UI;
using UnityEngine;

namespace SakuraMod.Survivors.Sakura.Components
{
    //The extra skill button for the seal technique, built and placed like the summon's icon but one
    //slot step left of the bar, between the bar and the summon's icon.
    public class SakuraTechniqueIcon : SakuraKatsuyuIcon
    {
        private static bool installed;
        public static new RectTransform Shown;

        internal static new void InstallHooks()
        {
            // Once only, as for the summon's icon.
            if (installed) return;
            installed = true;
            On.RoR2.UI.HUD.Awake += (orig, self) =>
            {
                orig(self);
                self.gameObject.AddComponent<SakuraTechniqueIcon>().hud = self;
            };
            ResourceHud.extraSkillIcons.Add(() => Shown);
        }

        protected override GenericSkill GetSkill(GameObject body)
        {
            var tech = body.GetComponent<SakuraSealTechnique>();
            return tech ? tech.Skill : null;
        }
        protected override string KeyText() => SakuraConfig.TechniqueKey.Value.MainKey.ToString();
        protected override float Steps => 1f;
        protected override void SetShown(RectTransform rt) => Shown = rt;
    }
}
