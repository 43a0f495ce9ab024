namespace SurvivorFramework.Forms
{
    // Stack: every form up to the active one adds its stats.
    public enum FormMode
    {
        Stack
    }
}
