// Stand-in for UnityEngine.UI and TMPro (not the real engine): UI components as plain data holders on RectTransform objects.
using UnityEngine;

namespace UnityEngine.UI
{
    public partial class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
        /// <summary>
        /// A plain field that stays null until it is set, unlike Unity's Graphic, which returns its
        /// default material.
        /// </summary>
        public Material material;
    }

    public partial class MaskableGraphic : Graphic { }

    public partial class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }
        public Sprite sprite;
        public Type type;
        public FillMethod fillMethod;
        public float fillAmount = 1f;
    }

    public partial class Text : MaskableGraphic
    {
        public string text = "";
        public int fontSize = 14;
    }

    public partial class LayoutElement : MonoBehaviour
    {
        public bool ignoreLayout;
        public float preferredWidth = -1f, preferredHeight = -1f;
    }
}

namespace TMPro
{
    public partial class TextMeshProUGUI : UnityEngine.UI.MaskableGraphic
    {
        public string text { get; set; } = "";
        public float fontSize = 36f;
    }
}
