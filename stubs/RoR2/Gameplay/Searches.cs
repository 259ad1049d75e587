// Stand-in for Risk of Rain 2: written from this mod's calls, not the library itself.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RoR2
{
    public class BullseyeSearch
    {
        public enum SortMode { None, Distance, Angle, DistanceAndAngle }
        public TeamMask teamMaskFilter = TeamMask.all;
        /// <summary>
        /// filterByLoS is never read, so walls never hide targets here, unlike the game, which
        /// tests line of sight when it is set.
        /// </summary>
        public bool filterByLoS = true, filterByDistinctEntity = true;
        public Vector3 searchOrigin, searchDirection;
        public float minDistanceFilter, maxDistanceFilter = float.PositiveInfinity, maxAngleFilter = 180f;
        public SortMode sortMode = SortMode.Distance;
        public GameObject viewer;
        public QueryTriggerInteraction queryTriggerInteraction;
        List<HurtBox> candidates = new List<HurtBox>();
        float Angle(HurtBox h) { var d = h.transform.position - searchOrigin; return searchDirection == Vector3.zero || d == Vector3.zero ? 0f : Vector3.Angle(searchDirection, d); }
        public void RefreshCandidates()
        {
            var seen = new HashSet<HealthComponent>();
            var list = new List<HurtBox>();
            foreach (var h in HurtBox.Targets())
            {
                if (!h.isBullseye || !teamMaskFilter.HasTeam(h.teamIndex)) continue;
                float dist = Vector3.Distance(h.transform.position, searchOrigin);
                if (dist < minDistanceFilter || dist > maxDistanceFilter) continue;
                if (maxAngleFilter < 180f && Angle(h) > maxAngleFilter) continue;
                if (filterByDistinctEntity && !seen.Add(h.healthComponent)) continue;
                list.Add(h);
            }
            switch (sortMode)
            {
                case SortMode.Distance: list = list.OrderBy(h => (h.transform.position - searchOrigin).sqrMagnitude).ToList(); break;
                case SortMode.Angle: list = list.OrderBy(Angle).ToList(); break;
                case SortMode.DistanceAndAngle: list = list.OrderBy(h => Angle(h) * Vector3.Distance(h.transform.position, searchOrigin)).ToList(); break;
            }
            candidates = list;
        }
        public void FilterOutGameObject(GameObject gameObject) => candidates.RemoveAll(h => !h || h.healthComponent.gameObject == gameObject);
        public IEnumerable<HurtBox> GetResults() => candidates.ToArray();
    }

    public class SphereSearch
    {
        public Vector3 origin;
        public float radius;
        public LayerMask mask;
        public QueryTriggerInteraction queryTriggerInteraction;
        List<HurtBox> candidates = new List<HurtBox>();
        public SphereSearch RefreshCandidates()
        {
            // mask and queryTriggerInteraction are unused; candidates come from the live hurt box
            // list by distance minus body radius, not from a physics overlap.
            candidates = HurtBox.Targets().Where(h => Vector3.Distance(h.transform.position, origin) - h.radius <= radius)
                .OrderBy(h => (h.transform.position - origin).sqrMagnitude).ToList();
            return this;
        }
        public SphereSearch FilterCandidatesByHurtBoxTeam(TeamMask mask) { candidates.RemoveAll(h => !mask.HasTeam(h.teamIndex)); return this; }
        public SphereSearch FilterCandidatesByDistinctHurtBoxEntities()
        {
            var seen = new HashSet<HealthComponent>();
            candidates.RemoveAll(h => !seen.Add(h.healthComponent));
            return this;
        }
        public HurtBox[] GetHurtBoxes() => candidates.ToArray();
        public void GetHurtBoxes(List<HurtBox> dest) => dest.AddRange(candidates);
    }

    public static class TeleportHelper
    {
        /// <summary>
        /// forceOutOfVehicle is ignored, and the body is moved by setting its transform alone.
        /// </summary>
        public static void TeleportBody(CharacterBody body, Vector3 targetFootPosition, bool forceOutOfVehicle = false)
        {
            if (!body) return;
            body.transform.position = targetFootPosition;
            var m = body.characterMotor;
            if (m && targetFootPosition.y > 0.01f) m.Motor.ForceUnground();
        }
    }
}
