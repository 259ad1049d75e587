// Stand-in for Risk of Rain 2 (Wwise sound engine calls): written from this mod's calls, not the library itself.
using System.Collections.Generic;

public static class AkSoundEngine
{
    public static readonly List<uint> stoppedIds = new List<uint>();
    public static void StopPlayingID(uint in_playingID) => stoppedIds.Add(in_playingID);
}
