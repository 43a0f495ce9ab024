// Stand-in for RoR2's HUD, SkillIcon and InputBindingDisplayController (not the real game): four skill icons the host can read.
using UnityEngine;

namespace RoR2.UI
{
    public partial class HUD : MonoBehaviour
    {
        public SkillIcon[] skillIcons = new SkillIcon[0];
        public CharacterMaster targetMaster;
        public GameObject mainContainer, mainUIPanel;
        GameObject _targetBodyObject;
        public GameObject targetBodyObject
        {
            get => _targetBodyObject ? _targetBodyObject : targetMaster ? targetMaster.GetBodyObject() : null;
            set => _targetBodyObject = value;
        }

        static GameObject Rect(string name, Transform parent, float x = 0f)
        {
            var go = new GameObject(name);
            go.AddComponent<RectTransform>();
            go.transform.SetParent(parent, false);
            go.transform.localPosition = new Vector3(x, 0f, 0f);
            return go;
        }

        // Builds the four skill icons, then the On.RoR2.UI.HUD.Awake hooks run around that.
        void Awake() => global::On.RoR2.UI.HUD.Run(this, s => s.AwakeReal());

        /// <summary>
        /// Builds the skill icon hierarchy in code, whereas the game's HUD gets these icons already
        /// laid out in its prefab.
        /// </summary>
        void AwakeReal()
        {
            mainContainer = Rect("MainContainer", transform);
            mainUIPanel = Rect("MainUIArea", mainContainer.transform);
            var bar = Rect("SkillIconContainer", mainUIPanel.transform);
            string[] actions = { "PrimarySkill", "SecondarySkill", "UtilitySkill", "SpecialSkill" };
            skillIcons = new SkillIcon[4];
            for (int i = 0; i < 4; i++)
            {
                var root = Rect("Skill" + (i + 1) + "Root", bar.transform, 100f * i);
                var icon = root.AddComponent<SkillIcon>();
                icon.targetSkillSlot = (SkillSlot)i;
                var key = Rect("KeyText", root.transform);
                key.AddComponent<InputBindingDisplayController>().actionName = actions[i];
                key.AddComponent<TMPro.TextMeshProUGUI>();
                skillIcons[i] = icon;
            }
        }

        void Update()
        {
            var body = targetBodyObject;
            var locator = body ? body.GetComponent<SkillLocator>() : null;
            var pcmc = targetMaster ? targetMaster.playerCharacterMasterController : null;
            foreach (var icon in skillIcons)
            {
                if (!icon) continue;
                icon.playerCharacterMasterController = pcmc;
                if (icon.targetSkillSlot == SkillSlot.None) continue;
                icon.targetSkill = !locator ? null : icon.targetSkillSlot == SkillSlot.Primary ? locator.primary
                    : icon.targetSkillSlot == SkillSlot.Secondary ? locator.secondary
                    : icon.targetSkillSlot == SkillSlot.Utility ? locator.utility : locator.special;
            }
        }
    }

    public partial class SkillIcon : MonoBehaviour
    {
        public GenericSkill targetSkill;
        public SkillSlot targetSkillSlot = SkillSlot.None;
        public PlayerCharacterMasterController playerCharacterMasterController;
        // What the icon shows: "<stock>" or "<stock> (<cooldown>s)", empty without a skill.
        public string displayText = "";

        void Update()
        {
            if (!targetSkill) { displayText = ""; return; }
            float cd = targetSkill.cooldownRemaining;
            displayText = targetSkill.stock + (targetSkill.stock < targetSkill.maxStock && cd > 0f ? " (" + cd.ToString("0.0") + "s)" : "");
        }
    }

    public partial class InputBindingDisplayController : MonoBehaviour
    {
        public string actionName;

        /// <summary>
        /// Labels are fixed per action name in this stub, unlike the game, which shows the key or
        /// button currently bound for that action; any other action name is shown as-is.
        /// </summary>
        void Start()
        {
            var text = GetComponent<TMPro.TextMeshProUGUI>();
            if (text) text.text = actionName == "PrimarySkill" ? "M1" : actionName == "SecondarySkill" ? "M2"
                : actionName == "UtilitySkill" ? "Shift" : actionName == "SpecialSkill" ? "R" : actionName;
        }
    }
}
