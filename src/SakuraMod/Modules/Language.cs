/*
 * Passes each token and its text straight to R2API's LanguageAPI.
 */
namespace SakuraMod.Modules
{
    public static class Language
    {
        public static void Add(string token, string text)
        {
            R2API.LanguageAPI.Add(token, text);
        }
    }
}
