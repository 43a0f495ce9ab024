using UnityEngine;

namespace SurvivorFramework.UI
{
    // Short key names for hints: "F", "1", "M1", "Shift"...
    public static class NinjaKeyHints
    {
        public static string KeyLabel(KeyCode key)
        {
            switch (key)
            {
                case KeyCode.Mouse0: return "M1";
                case KeyCode.Mouse1: return "M2";
                case KeyCode.Mouse2: return "M3";
                case KeyCode.LeftShift: case KeyCode.RightShift: return "Shift";
                case KeyCode.LeftControl: case KeyCode.RightControl: return "Ctrl";
                case KeyCode.LeftAlt: case KeyCode.RightAlt: return "Alt";
            }
            // Letters are already one character; digits drop "Alpha". Space, Tab and the rest
            // keep their names.
            string s = key.ToString();
            return s.Length == 6 && s.StartsWith("Alpha") ? s.Substring(5) : s;
        }
    }
}
