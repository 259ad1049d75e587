// Stand-in for Risk of Rain 2: written from this mod's calls, not the library itself.
using System.Collections.Generic;

namespace RoR2
{
    public class Language
    {
        public static readonly Dictionary<string, Language> languagesByName = new Dictionary<string, Language>();
        public static readonly Language english = new Language("en");

        public readonly string name;
        readonly Dictionary<string, string> stringsByToken = new Dictionary<string, string>();

        public Language(string name) { this.name = name; languagesByName[name] = this; }

        public void SetStringByToken(string token, string value) => stringsByToken[token] = value;
        public string GetLocalizedStringByToken(string token)
        {
            return token != null && stringsByToken.TryGetValue(token, out var s) ? s : token;
        }
        /// <summary>
        /// This stub always reads English, while the game's Language.GetString looks up the current
        /// language.
        /// </summary>
        public static string GetString(string token) => english.GetLocalizedStringByToken(token);
    }
}
