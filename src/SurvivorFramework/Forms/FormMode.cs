namespace SurvivorFramework.Forms
{
    // Single: only the active form's stats apply. Stack: every form up to the active one adds its stats.
    public enum FormMode
    {
        Single,
        Stack
    }
}
