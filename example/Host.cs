// The host's part, done the way BepInEx and the game do it: the plugin table, the plugins created
// on GameObjects (Unity runs their Awake), the game's content load, a local user and a run.
using BepInEx;
using BepInEx.Bootstrap;
using RoR2;
using ShadowTheHedgehog;
using UnityEngine;

public static class Host
{
    public static readonly string[] optionalMods = { "com.weliveinasociety.CustomEmotesAPI", "droppod.lookingglass", "com.rune580.riskofoptions", "com.DestroyedClone.AncientScepter", "Nebby1999.LoadingScreenFix" };
    public static LocalUser user;

    public static void Load()
    {
        if (user != null) return;
        foreach (string guid in optionalMods)
            Chainloader.PluginInfos[guid] = new PluginInfo { Metadata = new BepInPlugin(guid, guid, "1.0.0") };
        new GameObject("HedgehogUtils").AddComponent<HedgehogUtils.HedgehogUtilsPlugin>();
        new GameObject(ShadowTheHedgehogPlugin.MODNAME).AddComponent<ShadowTheHedgehogPlugin>();
        RoR2Application.LoadGame();
        user = LocalUserManager.AddUser();
        Run.Begin(DifficultyIndex.Normal);
    }

    public static CharacterBody SpawnShadow(params string[] skills) => user.SpawnBody("ShadowTheHedgehog", Vector3.zero, 0, skills);

    public static CharacterBody SpawnEnemy(Vector3 position, string bodyName = "LemurianBody") => BodyCatalog.Spawn(bodyName, position, TeamIndex.Monster);
}
