// Each test boots the plugin once through the host's path (example/Host.cs), spawns its own bodies
// from the game's catalog and destroys them afterwards.
using System;
using System.Collections.Generic;
using RoR2;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class Game : IDisposable
{
    /// <summary>
    /// Every body spawned through Shadow or Enemy, kept so Dispose can remove them.
    /// </summary>
    readonly List<CharacterBody> spawned = new List<CharacterBody>();

    /// <summary>
    /// Load runs in the constructor of every test instance.
    /// </summary>
    protected Game() => Host.Load();

    protected CharacterBody Shadow(params string[] skills) => Track(Host.SpawnShadow(skills));

    protected CharacterBody Enemy(Vector3 position, string bodyName = "LemurianBody") => Track(Host.SpawnEnemy(position, bodyName));

    CharacterBody Track(CharacterBody body)
    {
        spawned.Add(body);
        // One step so that a new body is set up before the test reads it.
        EngineLoop.Step();
        return body;
    }

    protected static void Steps(float seconds) => EngineLoop.StepSeconds(seconds);

    protected static BuffDef Buff(string name) => BuffCatalog.GetBuffDef(BuffCatalog.FindBuffIndex(name));

    protected static EntityStates.EntityState BodyState(CharacterBody body, string machine = "Body") => EntityStateMachine.FindByCustomName(body.gameObject, machine).state;

    public virtual void Dispose()
    {
        // The Unity bool check skips bodies the test already destroyed, and the final step lets
        // the destroys take effect.
        foreach (CharacterBody body in spawned)
            if (body) UnityEngine.Object.Destroy(body.gameObject);
        EngineLoop.Step();
    }
}
