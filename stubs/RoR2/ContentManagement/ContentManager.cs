// Stand-in for Risk of Rain 2: written from this mod's calls, not the library itself.
using System.Collections;
using System.Collections.Generic;

namespace RoR2.ContentManagement
{
    public static class ContentManager
    {
        public delegate void AddContentPackProviderDelegate(IContentPackProvider contentPackProvider);
        public static event System.Action<AddContentPackProviderDelegate> collectContentPackProviders;
        public static readonly List<ContentPack> allLoadedContentPacks = new List<ContentPack>();

        internal static void LoadAll()
        {
            var providers = new List<IContentPackProvider>();
            collectContentPackProviders?.Invoke(p => { if (p != null && !providers.Contains(p)) providers.Add(p); });
            foreach (var p in providers) Drain(p.LoadStaticContentAsync(new LoadStaticContentAsyncArgs()));
            foreach (var p in providers)
            {
                var args = new GetContentPackAsyncArgs { output = new ContentPack { identifier = p.identifier } };
                Drain(p.GenerateContentPackAsync(args));
                allLoadedContentPacks.Add(args.output);
            }
            foreach (var p in providers) Drain(p.FinalizeAsync(new FinalizeAsyncArgs()));
        }

        /// <summary>
        /// Runs each enumerator to its end at once, stepping into nested ones; the game spreads
        /// loading over frames and reports progress.
        /// </summary>
        static void Drain(IEnumerator e)
        {
            if (e == null) return;
            while (e.MoveNext()) if (e.Current is IEnumerator inner) Drain(inner);
        }
    }
}
