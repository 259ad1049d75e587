// Stand-in for UnityEngine: written from this mod's calls, not the library itself.
using System;
using System.Collections.Generic;
namespace UnityEngine
{
    public enum ParticleSystemSimulationSpace { Local, World, Custom }
    public enum ParticleSystemScalingMode { Hierarchy, Local, Shape }
    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }
    public enum ParticleSystemShapeType { Sphere = 0, Cone = 4, Box = 5, Mesh = 6, Circle = 10, SkinnedMeshRenderer = 14 }
    public enum ParticleSystemMeshShapeType { Vertex, Edge, Triangle }
    public enum ParticleSystemRenderMode { Billboard, Stretch, HorizontalBillboard, VerticalBillboard, Mesh, None }
    public enum ParticleSystemGradientMode { Color, Gradient, TwoColors, TwoGradients, RandomColor }
    public enum ParticleSystemTrailMode { PerParticle, Ribbon }
    public enum ParticleSystemNoiseQuality { Low, Medium, High }

    [Serializable]
    public struct Keyframe
    {
        public float time, value;
        public Keyframe(float time, float value) { this.time = time; this.value = value; }
    }
    [Serializable]
    public class AnimationCurve
    {
        public Keyframe[] keys;
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys ?? new Keyframe[0]; }
        public static AnimationCurve Linear(float t0, float v0, float t1, float v1) => new AnimationCurve(new Keyframe(t0, v0), new Keyframe(t1, v1));
        public static AnimationCurve EaseInOut(float t0, float v0, float t1, float v1) => new AnimationCurve(new Keyframe(t0, v0), new Keyframe(t1, v1)) { ease = true };
        public static AnimationCurve Constant(float t0, float t1, float v) => new AnimationCurve(new Keyframe(t0, v), new Keyframe(t1, v));
        public bool ease;
        /// <summary>
        /// Keyframes carry no tangents here. Between two keys the value is interpolated linearly,
        /// or with smoothstep when ease is set. Unity instead evaluates a Hermite spline from each
        /// key's tangents, so curves with more than two keys can give different values. For
        /// example, keys (0,0), (1,10) and (2,0) evaluated at 0.5 give 5 here.
        /// </summary>
        public float Evaluate(float t)
        {
            if (keys.Length == 0) return 0;
            if (t <= keys[0].time) return keys[0].value;
            for (int i = 1; i < keys.Length; i++)
                if (t <= keys[i].time)
                {
                    float u = Mathf.InverseLerp(keys[i - 1].time, keys[i].time, t);
                    if (ease) u = u * u * (3 - 2 * u);
                    return Mathf.LerpUnclamped(keys[i - 1].value, keys[i].value, u);
                }
            return keys[keys.Length - 1].value;
        }
    }
    [Serializable] public struct GradientColorKey { public Color color; public float time; public GradientColorKey(Color c, float t) { color = c; time = t; } }
    [Serializable] public struct GradientAlphaKey { public float alpha, time; public GradientAlphaKey(float a, float t) { alpha = a; time = t; } }
    [Serializable]
    public class Gradient
    {
        public GradientColorKey[] colorKeys = new GradientColorKey[0];
        public GradientAlphaKey[] alphaKeys = new GradientAlphaKey[0];
        public void SetKeys(GradientColorKey[] c, GradientAlphaKey[] a) { colorKeys = c; alphaKeys = a; }
        public Color Evaluate(float t)
        {
            var c = Color.white;
            for (int i = 0; i < colorKeys.Length; i++)
                if (i == colorKeys.Length - 1 || t <= colorKeys[i].time) { c = i == 0 || t >= colorKeys[i].time ? colorKeys[i].color : Color.Lerp(colorKeys[i - 1].color, colorKeys[i].color, Mathf.InverseLerp(colorKeys[i - 1].time, colorKeys[i].time, t)); break; }
            float a = 1;
            for (int i = 0; i < alphaKeys.Length; i++)
                if (i == alphaKeys.Length - 1 || t <= alphaKeys[i].time) { a = i == 0 || t >= alphaKeys[i].time ? alphaKeys[i].alpha : Mathf.Lerp(alphaKeys[i - 1].alpha, alphaKeys[i].alpha, Mathf.InverseLerp(alphaKeys[i - 1].time, alphaKeys[i].time, t)); break; }
            c.a = a; return c;
        }
    }

    [RequireComponent(typeof(ParticleSystemRenderer))]
    public class ParticleSystem : Component
    {
        [Serializable]
        public struct MinMaxCurve
        {
            public float constantMin, constantMax, curveMultiplier;
            public AnimationCurve curve;
            public float constant { get => constantMax; set => constantMin = constantMax = value; }
            public MinMaxCurve(float c) : this() { constant = c; }
            public MinMaxCurve(float min, float max) : this() { constantMin = min; constantMax = max; }
            public MinMaxCurve(float mult, AnimationCurve c) : this() { curveMultiplier = mult; curve = c; }
            public static implicit operator MinMaxCurve(float c) => new MinMaxCurve(c);
        }
        [Serializable]
        public struct MinMaxGradient
        {
            public ParticleSystemGradientMode mode;
            public Color colorMin, colorMax;
            public Gradient gradient;
            public Color color { get => colorMax; set => colorMin = colorMax = value; }
            public MinMaxGradient(Color c) : this() { color = c; }
            public MinMaxGradient(Color min, Color max) : this() { mode = ParticleSystemGradientMode.TwoColors; colorMin = min; colorMax = max; }
            public MinMaxGradient(Gradient g) : this() { mode = ParticleSystemGradientMode.Gradient; gradient = g; }
            public static implicit operator MinMaxGradient(Color c) => new MinMaxGradient(c);
        }
        [Serializable] public struct Burst { public float time; public short count; public Burst(float time, short count) { this.time = time; this.count = count; } }
        [Serializable]
        public class MainModule
        {
            public float duration = 5, gravityModifier, simulationSpeed = 1;
            public bool loop = true, playOnAwake = true, startSize3D;
            public MinMaxCurve startLifetime = 5, startSpeed = 5, startSize = 1, startSizeX = 1, startSizeY = 1, startSizeZ = 1, startRotation, startDelay;
            public MinMaxGradient startColor = Color.white;
            public ParticleSystemSimulationSpace simulationSpace;
            public ParticleSystemScalingMode scalingMode = ParticleSystemScalingMode.Local;
            public int maxParticles = 1000;
        }
        [Serializable]
        public class EmissionModule
        {
            public bool enabled = true;
            public MinMaxCurve rateOverTime = 10, rateOverDistance;
            public Burst[] bursts = new Burst[0];
            public void SetBursts(Burst[] b) => bursts = b;
        }
        [Serializable]
        public class ShapeModule
        {
            public bool enabled = true;
            public ParticleSystemShapeType shapeType = ParticleSystemShapeType.Cone;
            public ParticleSystemMeshShapeType meshShapeType;
            public float radius = 1, angle = 25, arc = 360, radiusThickness = 1, normalOffset;
            public Vector3 scale = Vector3.one, position, rotation;
            public Mesh mesh;
            public SkinnedMeshRenderer skinnedMeshRenderer;
        }
        [Serializable] public class ColorOverLifetimeModule { public bool enabled; public MinMaxGradient color = Color.white; }
        [Serializable] public class SizeOverLifetimeModule { public bool enabled, separateAxes; public MinMaxCurve size = 1, x = 1, y = 1, z = 1; }
        [Serializable] public class LimitVelocityOverLifetimeModule { public bool enabled, multiplyDragByParticleSize, multiplyDragByParticleVelocity; public MinMaxCurve limit = 1, drag; }
        [Serializable] public class ForceOverLifetimeModule { public bool enabled; public ParticleSystemSimulationSpace space; public MinMaxCurve x, y, z; }
        [Serializable] public class NoiseModule { public bool enabled; public MinMaxCurve strength = 1; public float frequency = 0.5f; public MinMaxCurve scrollSpeed; public ParticleSystemNoiseQuality quality; }
        [Serializable]
        public class TrailModule
        {
            public bool enabled, worldSpace, dieWithParticles = true, sizeAffectsWidth = true, inheritParticleColor = true;
            public ParticleSystemTrailMode mode;
            public float ratio = 1, minVertexDistance = 0.2f;
            public MinMaxCurve lifetime = 1, widthOverTrail = 1;
            public MinMaxGradient colorOverTrail = Color.white;
        }
        public MainModule main = new MainModule();
        public EmissionModule emission = new EmissionModule();
        public ShapeModule shape = new ShapeModule();
        public ColorOverLifetimeModule colorOverLifetime = new ColorOverLifetimeModule();
        public SizeOverLifetimeModule sizeOverLifetime = new SizeOverLifetimeModule();
        public LimitVelocityOverLifetimeModule limitVelocityOverLifetime = new LimitVelocityOverLifetimeModule();
        public ForceOverLifetimeModule forceOverLifetime = new ForceOverLifetimeModule();
        public NoiseModule noise = new NoiseModule();
        public TrailModule trails = new TrailModule();
        public float time;
        IEnumerable<ParticleSystem> Systems(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
        public void Play() => Play(true);
        /// <summary>
        /// Play only resets time to 0, on this system and also on inactive child systems. No
        /// particles are ever emitted or simulated, whereas Unity's Play starts emission.
        /// </summary>
        public void Play(bool withChildren) { foreach (var p in Systems(withChildren)) p.time = 0; }
        public void Stop() => Stop(true);
        /// <summary>
        /// Stop and Clear have empty bodies here. Unity stops emission, clears live particles when
        /// asked, and removes particles.
        /// </summary>
        public void Stop(bool withChildren, ParticleSystemStopBehavior b = ParticleSystemStopBehavior.StopEmitting) { }
        public void Clear(bool withChildren = true) { }
    }
}
