using System.Collections.Generic;
using UnityEngine;
using R2API;

namespace ShadowTheHedgehog.Modules {
    // Draws jagged lightning bolts between a projectile's recent positions and its current one.
    public class LightningTrail : MonoBehaviour {
        public LineRenderer[] lines;
        public Light flickerLight;
        const float trailTime = 0.14f;      // how long a position stays in the trail
        const float segmentLength = 0.9f;   // drawn units per segment, times the scale
        const float jitter = 0.45f;         // max lateral offset per segment, times the scale
        const float reshapeInterval = 0.035f;
        const float baseWidth = 0.22f;

        readonly List<Sample> history = new List<Sample>();
        readonly List<Vector3> buffer = new List<Vector3>();
        float reshapeTimer;
        float scale = 1f;

        struct Sample {
            public Vector3 position;
            public float time;
        }

        void Start() {
            // Falls back to child renderers when none are assigned or the first slot is empty.
            if (lines == null || lines.Length == 0 || !lines[0]) lines = GetComponentsInChildren<LineRenderer>(true);
            if (!flickerLight) flickerLight = GetComponent<Light>();
            // The z scale, floored at 0.1, sizes widths, segments and jitter.
            scale = Mathf.Max(0.1f, transform.lossyScale.z);
            // The first line is the main bolt; the rest are 60% as wide.
            for (int i = 0; i < lines.Length; i++) if (lines[i]) lines[i].widthMultiplier = baseWidth * scale * (i == 0 ? 1f : 0.6f);
            history.Add(new Sample { position = transform.position, time = Time.time });
        }

        void LateUpdate() {
            float now = Time.time;
            // Trimming keeps at least two samples and drops the oldest only once the next one is
            // also past trailTime, so history[0] reaches just beyond the window.
            history.Add(new Sample { position = transform.position, time = now });
            while (history.Count > 2 && now - history[1].time > trailTime) history.RemoveAt(0);
            reshapeTimer -= Time.deltaTime;
            // Reshapes on a fixed 0.035 s interval rather than every frame.
            if (reshapeTimer <= 0f) {
                reshapeTimer = reshapeInterval;
                // The first bolt jitters fully, the others less.
                for (int i = 0; i < lines.Length; i++) Reshape(lines[i], i == 0 ? 1f : 0.7f);
                if (flickerLight) flickerLight.intensity = Random.Range(1.5f, 4f);
            }
        }

        // Rebuilds the bolt from the tip back to the oldest sample, jittered across the plane perpendicular to it.
        void Reshape(LineRenderer line, float jitterScale) {
            if (!line) return;
            buffer.Clear();
            Vector3 a = transform.position;
            Vector3 b = history[0].position; // the oldest sample still within the trail window
            Vector3 span = a - b;
            float length = span.magnitude;
            // Too short to draw, so the line is hidden.
            if (length < 0.05f) { line.positionCount = 0; return; }
            Vector3 axis = span / length;
            Vector3 up = Vector3.Cross(axis, Vector3.up);
            // Crossing with world up fails on vertical motion; world right serves then.
            if (up.sqrMagnitude < 0.01f) up = Vector3.Cross(axis, Vector3.right);
            up.Normalize();
            Vector3 right = Vector3.Cross(axis, up);
            // For example, a 5-unit span at scale 1 gives ceil(5 / 0.9) = 6 segments, clamped to
            // 2..24.
            int segments = Mathf.Clamp(Mathf.CeilToInt(length / (segmentLength * scale)), 2, 24);
            for (int i = 0; i <= segments; i++) {
                float t = i / (float) segments;
                Vector3 p = Vector3.Lerp(a, b, t);
                if (i > 0 && i < segments) { // the ends stay glued to both points
                    // Jitter grows from 40% at the tip to full at the tail.
                    float amp = jitter * scale * jitterScale * Mathf.Lerp(0.4f, 1f, t);
                    p += up * Random.Range(-amp, amp) + right * Random.Range(-amp, amp);
                }
                buffer.Add(p);
            }
            line.positionCount = buffer.Count;
            line.SetPositions(buffer.ToArray());
        }
    }
}
