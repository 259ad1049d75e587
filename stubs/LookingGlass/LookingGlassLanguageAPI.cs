// Stand-in for LookingGlass: written from this mod's calls, not the library itself.
using RoR2;

namespace LookingGlass.LookingGlassLanguage
{
    public static class LookingGlassLanguageAPI
    {
        public static void SetupToken(Language language, string token, string text) => language.SetStringByToken(token, text);
    }
}
