using System;
using System.Collections.Generic;
using RoR2.UI;
using SurvivorFramework.Forms;
using SurvivorFramework.Ninja;
using SurvivorFramework.Resources;
using UnityEngine;
using UnityEngine.UI;

namespace SurvivorFramework.UI
{
    // The chakra bar on the HUD: the fill, "CHAKRA 63/100", the form's status and the charge-key
    // hint. It lies in a row just above the skill icons, from the leftmost shown icon (skill icons
    // and shown extra icons) to the right edge of the rightmost skill icon. Hidden while the body
    // has no ResourcePool.
    public class ResourceHud : MonoBehaviour
    {
        public static float height = 24f;

        // Extra icons placed beside the skill icons; each returns its icon, or null while hidden.
        public static readonly List<Func<RectTransform>> extraSkillIcons = new List<Func<RectTransform>>();

        // The first use of this class (adding an extra icon) hooks the HUD, so nothing else has
        // to install the bar.
        static ResourceHud()
        {
            On.RoR2.UI.HUD.Awake += (orig, self) =>
            {
                orig(self);
                self.gameObject.AddComponent<ResourceHud>().hud = self;
            };
        }

        public RectTransform bar;
        public string text { get; private set; }

        private HUD hud;
        private Image fill;
        private TMPro.TextMeshProUGUI label;

        private void Update()
        {
            if (!hud) return;
            var body = hud.targetBodyObject;
            var pool = body ? body.GetComponent<ResourcePool>() : null;
            if (pool && !bar) Build();
            if (!bar) return;
            bool on = pool;
            if (bar.gameObject.activeSelf != on) bar.gameObject.SetActive(on);
            if (!on) return;

            fill.fillAmount = pool.usableMax > 0f ? Mathf.Clamp01(pool.current / pool.usableMax) : 0f;
            string t = $"CHAKRA {Mathf.FloorToInt(pool.current)}/{Mathf.RoundToInt(pool.usableMax)}";
            var forms = body.GetComponent<FormController>();
            string status = forms && forms.abilityStatus != null ? forms.abilityStatus() : null;
            if (!string.IsNullOrEmpty(status)) t += "  " + status;
            var ninja = body.GetComponent<NinjaChakra>();
            if (ninja && ninja.hintKey != null) t += "  [" + NinjaKeyHints.KeyLabel(ninja.hintKey()) + "] Charge";
            if (t != text)
            {
                text = t;
                label.text = t;
            }
            Place();
        }

        private void Build()
        {
            if (hud.skillIcons == null || hud.skillIcons.Length == 0 || !hud.skillIcons[0]) return;
            bar = Rect("ChakraBar", hud.skillIcons[0].transform.parent);
            fill = Rect("Fill", bar).gameObject.AddComponent<Image>();
            fill.type = Image.Type.Filled;
            fill.fillMethod = Image.FillMethod.Horizontal;
            fill.color = new Color(0.35f, 0.65f, 1f);
            label = Rect("Text", bar).gameObject.AddComponent<TMPro.TextMeshProUGUI>();
        }

        // A child filling its parent.
        private static RectTransform Rect(string name, Transform parent)
        {
            var rt = new GameObject(name, typeof(RectTransform)).GetComponent<RectTransform>();
            rt.SetParent(parent, false);
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.sizeDelta = Vector2.zero;
            return rt;
        }

        private void Place()
        {
            float left = float.MaxValue, right = float.MinValue, top = float.MinValue;
            RectTransform first = null;
            foreach (var icon in hud.skillIcons)
            {
                if (!icon) continue;
                var rt = (RectTransform)icon.transform;
                if (!first) first = rt;
                float half = rt.sizeDelta.x * 0.5f;
                left = Mathf.Min(left, rt.localPosition.x - half);
                right = Mathf.Max(right, rt.localPosition.x + half);
                top = Mathf.Max(top, rt.localPosition.y + rt.sizeDelta.y * 0.5f);
            }
            if (!first) return;
            foreach (var f in extraSkillIcons)
            {
                var rt = f();
                if (rt) left = Mathf.Min(left, rt.localPosition.x - rt.sizeDelta.x * 0.5f);
            }
            bar.anchorMin = first.anchorMin;
            bar.anchorMax = first.anchorMax;
            bar.pivot = new Vector2(0.5f, 0.5f);
            bar.sizeDelta = new Vector2(right - left, height);
            bar.localPosition = new Vector3((left + right) * 0.5f, top + height, 0f);
        }
    }
}
