// Stand-in for Risk of Rain 2: written from this mod's calls, not the library itself.
using UnityEngine;

namespace RoR2
{
    public enum TeamIndex : sbyte { None = -1, Neutral, Player, Monster, Lunar, Void, Count }

    public struct TeamMask
    {
        public byte a;
        public bool HasTeam(TeamIndex teamIndex) => teamIndex >= 0 && teamIndex < TeamIndex.Count && (a & (1 << (int)teamIndex)) != 0;
        public void RemoveTeam(TeamIndex teamIndex) { if (teamIndex >= 0 && teamIndex < TeamIndex.Count) a &= (byte)~(1 << (int)teamIndex); }
        public static readonly TeamMask none = default;
        public static TeamMask all => new TeamMask { a = (1 << (int)TeamIndex.Count) - 1 };
        public static TeamMask GetEnemyTeams(TeamIndex teamIndex) { var m = all; m.RemoveTeam(teamIndex); return m; }
        public static TeamMask GetUnprotectedTeams(TeamIndex teamIndex) { var m = GetEnemyTeams(teamIndex); m.RemoveTeam(TeamIndex.Neutral); return m; }
    }

    public class TeamComponent : MonoBehaviour
    {
        public TeamIndex _teamIndex = TeamIndex.None;
        public TeamIndex teamIndex { get => _teamIndex; set => _teamIndex = value; }
        public CharacterBody body => GetComponent<CharacterBody>();
        public static TeamIndex GetObjectTeam(GameObject gameObject)
        {
            if (!gameObject) return TeamIndex.None;
            var t = gameObject.GetComponent<TeamComponent>();
            if (!t) { var p = gameObject.GetComponent<Projectile.TeamFilter>(); return p ? p.teamIndex : TeamIndex.None; }
            return t.teamIndex;
        }
    }

    public static class FriendlyFireManager
    {
        public static bool ShouldDirectHitProceed(HealthComponent victim, TeamIndex attackerTeamIndex)
        {
            if (!victim) return false;
            var vt = victim.body ? victim.body.teamIndex : TeamComponent.GetObjectTeam(victim.gameObject);
            // A same-team hit is always refused here, while the game lets it through when friendly
            // fire is enabled.
            return vt == TeamIndex.None || attackerTeamIndex == TeamIndex.None || vt != attackerTeamIndex;
        }
    }
}
