// Starts the mod in the stand-in host and plays Shadow: each of his four skills pressed in turn.
using System;
using System.Linq;
using RoR2;
using UnityEngine;

Host.Load();
Console.WriteLine("Loaded: " + string.Join(", ", SurvivorCatalog.allSurvivorDefs.Select(s => s.cachedName)));
CharacterBody shadow = Host.SpawnShadow();
CharacterBody enemy = Host.SpawnEnemy(new Vector3(0f, 0f, 3f));
InputBankTest input = shadow.inputBank;
// The aim points along +z, toward the enemy placed 3 units ahead, so aimed skills face it.
input.aimDirection = Vector3.forward;
EngineLoop.Step();
Console.WriteLine($"Spawned {shadow.name} ({shadow.healthComponent.health} hp) and {enemy.name} ({enemy.healthComponent.health} hp)");

EntityStateMachine body = EntityStateMachine.FindByCustomName(shadow.gameObject, "Body");
var boost = shadow.GetComponent<HedgehogUtils.Boost.BoostLogic>();
// This keeps the previous status line across all Press calls, so a line is printed only when
// something differs.
string last = null;
void Press(string skill, Action<bool> button, float holdSeconds, float waitSeconds)
{
    // A destroyed or dead enemy is replaced 3 units ahead of Shadow along z, so each skill has a
    // target.
    if (!enemy || !enemy.healthComponent.alive)
        enemy = Host.SpawnEnemy(shadow.transform.position + new Vector3(0f, 0f, 3f));
    Console.WriteLine($"-- {skill}");
    // Seconds are converted to fixed steps, rounded up: at 0.02 s per step, holding 2 s and
    // waiting 1 s gives hold 100 and total 150.
    int hold = Mathf.CeilToInt(holdSeconds / Time.fixedDeltaTime), total = hold + Mathf.CeilToInt(waitSeconds / Time.fixedDeltaTime);
    for (int i = 0; i < total; i++)
    {
        // The button reads as pressed for the first hold steps and as released for the rest.
        button(i < hold);
        EngineLoop.Step();
        string buffs = string.Join(" ", BuffCatalog.allBuffDefs.Where(b => shadow.HasBuff(b)).Select(b => b.name + (shadow.GetBuffCount(b) > 1 ? "x" + shadow.GetBuffCount(b) : "")));
        string line = $"{body.state?.GetType().Name} | buffs: {buffs} | enemy {(enemy ? enemy.healthComponent.health : 0):0.#} hp";
        // One line per step that matters: the state, a buff or the enemy's health changed.
        if (line != last) Console.WriteLine($"t={Time.fixedTime:0.00}s {line} | boost {boost.boostMeter:0.#}/{boost.maxBoostMeter:0}");
        last = line;
    }
}
Press("Primary: melee", b => input.skill1.PushState(b), 2f, 1f);
Press("Secondary: Chaos Spear", b => input.skill2.PushState(b), 1.5f, 1f);
Press("Utility: Boost", b => input.skill3.PushState(b), 1f, 1f);
// At 0.02 s per step, the 0.1 s press rounds up to 5 steps of holding.
Press("Special: Chaos Mode", b => input.skill4.PushState(b), 0.1f, 2f);
