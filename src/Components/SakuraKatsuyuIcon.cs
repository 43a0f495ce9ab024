/*
 * Adds a HUD component that clones the fourth skill icon into an extra button for a body's summon
 * skill and keeps it placed to the left of the skill bar. InstallHooks attaches one component to
 * each HUD in HUD.Awake and registers a getter for the static Shown with
 * ResourceHud.extraSkillIcons. Each Update looks up the skill on the HUD's target body, builds the
 * clone the first time a skill is found, and then toggles, retargets and repositions it.
 * LateUpdate then publishes the icon's RectTransform, or null while it is hidden. Subclasses reuse
 * this loop for another slot by overriding the four virtual members.
 */
using RoR2;
using RoR2.UI;
using SurvivorFramework.UI;
using UnityEngine;
using UnityEngine.UI;

namespace SakuraMod.Survivors.Sakura.Components
{
    //An extra skill button for the summon skill. It is copied from the last skill icon and is shown
    //only while the body has that skill. It sits to the left of the bar.
    public class SakuraKatsuyuIcon : MonoBehaviour
    {
        /// <summary>
        /// Set by the HUD.Awake hook right after AddComponent; Update returns early until it is
        /// set.
        /// </summary>
        protected HUD hud;
        private GameObject icon;
        private SkillIcon skillIcon;
        private Component keyText;
        private string shownKey;

        private static bool installed;
        public static RectTransform Shown;

        internal static void InstallHooks()
        {
            // Keeps a second call from adding the Awake hook and the extraSkillIcons entry twice.
            if (installed) return;
            installed = true;
            On.RoR2.UI.HUD.Awake += (orig, self) =>
            {
                orig(self);
                self.gameObject.AddComponent<SakuraKatsuyuIcon>().hud = self;
            };
            // The lambda reads Shown each time it is called, so ResourceHud sees whatever
            // LateUpdate last published, including null while the icon is hidden.
            ResourceHud.extraSkillIcons.Add(() => Shown);
        }

        private void Build()
        {
            // With no fourth icon to copy, icon stays null and Update tries again on the next
            // frame that has the skill.
            if (hud.skillIcons == null || hud.skillIcons.Length < 4 || !hud.skillIcons[3]) return;
            var source = hud.skillIcons[3];

            icon = Object.Instantiate(source.gameObject, source.transform.parent, false);
            icon.name = GetType().Name;
            skillIcon = icon.GetComponent<SkillIcon>();

            var le = icon.GetComponent<LayoutElement>() ?? icon.AddComponent<LayoutElement>();
            // Keeps any layout on the parent from moving the clone, so Place alone sets its
            // position.
            le.ignoreLayout = true;

            // The binding display is found by type name and destroyed. A text component on the
            // same object, with a text property and TextMeshPro in its type name, is kept so
            // SetKeyText can write the key by reflection.
            foreach (var c in icon.GetComponentsInChildren<Component>(true))
            {
                if (!c) continue;
                if (c.GetType().Name != "InputBindingDisplayController") continue;
                var host = c.gameObject;
                Object.DestroyImmediate(c);
                foreach (var tmp in host.GetComponents<Component>())
                {
                    if (tmp && tmp.GetType().GetProperty("text") != null &&
                        tmp.GetType().Name.Contains("TextMeshPro"))
                    {
                        keyText = tmp;
                        break;
                    }
                }
            }

            icon.SetActive(false);
        }

        // What a subclass changes for its own slot: the skill, the key, how many slot steps left of
        // the bar, and where its placed icon is published.
        protected virtual GenericSkill GetSkill(GameObject body)
        {
            var katsuyu = body.GetComponent<SakuraKatsuyu>();
            return katsuyu ? katsuyu.Skill : null;
        }
        protected virtual string KeyText() => SakuraConfig.KatsuyuKey.Value.MainKey.ToString();
        protected virtual float Steps => 2f;
        protected virtual void SetShown(RectTransform rt) => Shown = rt;

        private void SetKeyText(string k)
        {
            // shownKey caches the last string, so the reflection call runs only when the key
            // changes. Errors from the set are swallowed.
            if (!keyText || k == shownKey) return;
            shownKey = k;
            try { keyText.GetType().GetProperty("text").SetValue(keyText, k); }
            catch { }
        }

        private void Update()
        {
            if (!hud) return;
            var body = hud.targetBodyObject;
            var skill = body ? GetSkill(body) : null;
            // GenericSkill goes through Unity's object check, so a missing or destroyed skill
            // counts as not ready and hides the icon.
            bool ready = skill;
            if (ready && !icon) Build();
            if (!icon) return;

            if (icon.activeSelf != ready) icon.SetActive(ready);
            if (!ready) return;

            if (skillIcon)
            {
                skillIcon.targetSkill = skill;
                skillIcon.targetSkillSlot = SkillSlot.None;
                // The owner controller is borrowed from the fourth slot's icon.
                skillIcon.playerCharacterMasterController =
                    hud.skillIcons[3] ? hud.skillIcons[3].playerCharacterMasterController : null;
            }
            SetKeyText(KeyText());
            Place();
        }

        private void Place()
        {
            // Slot 0 is taken as the leftmost icon and slot 1 as its neighbour. Their offset is
            // one slot step, and Place gives up if either is missing.
            var left = hud.skillIcons[0] ? (RectTransform)hud.skillIcons[0].transform : null;
            var primary = hud.skillIcons[1] ? (RectTransform)hud.skillIcons[1].transform : null;
            if (!left || !primary) return;

            var rt = (RectTransform)icon.transform;
            rt.anchorMin = left.anchorMin;
            rt.anchorMax = left.anchorMax;
            rt.pivot = left.pivot;
            rt.sizeDelta = left.sizeDelta;
            rt.localScale = left.localScale;
            rt.localRotation = left.localRotation;
            // The icon goes Steps slot steps beyond the leftmost icon. With left at x 0 and primary
            // at x 100, Katsuyu's two steps land at 0 - 2*100 = -200, the technique's one at -100.
            rt.localPosition = left.localPosition - Steps * (primary.localPosition - left.localPosition);
        }

        private void LateUpdate()
        {
            // Runs after Update has toggled the icon. activeInHierarchy also reports null when a
            // parent of the icon is inactive.
            SetShown(icon && icon.activeInHierarchy ? (RectTransform)icon.transform : null);
        }

        private void OnDestroy()
        {
            if (icon) Destroy(icon);
        }
    }
}
