// Stand-in for R2API: written from this mod's calls, not the library itself.
using RoR2;

namespace R2API
{
    public static class LanguageAPI
    {
        public static void Add(string key, string value) => Language.languagesByName["en"].SetStringByToken(key, value);
    }
}
