// Stand-in for Risk of Rain 2: written from this mod's calls, not the library itself.
using System.Collections;

namespace RoR2.ContentManagement
{
    public interface IContentPackProvider
    {
        string identifier { get; }
        IEnumerator LoadStaticContentAsync(LoadStaticContentAsyncArgs args);
        IEnumerator GenerateContentPackAsync(GetContentPackAsyncArgs args);
        IEnumerator FinalizeAsync(FinalizeAsyncArgs args);
    }

    public class LoadStaticContentAsyncArgs { }
    public class GetContentPackAsyncArgs { public ContentPack output; }
    public class FinalizeAsyncArgs { }
}
