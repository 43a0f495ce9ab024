// Stand-in for UnityEngine's ParticleSystem (not the real engine): settings held as data, modules write through like Unity's; Emit/Play count particles, nothing simulates.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemRenderMode { Billboard, Stretch, HorizontalBillboard, VerticalBillboard, Mesh, None }
    public enum ParticleSystemSimulationSpace { Local, World, Custom }
    public enum ParticleSystemShapeType { Sphere = 0, Hemisphere = 2, Cone = 4, Box = 5, Mesh = 6, Circle = 10, Edge = 12, Rectangle = 18 }
    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }

    public partial class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderMode renderMode;
    }

    [RequireComponent(typeof(ParticleSystemRenderer))]
    public partial class ParticleSystem : Component
    {
        [Serializable]
        public partial struct MinMaxCurve
        {
            public float constantMin, constantMax;
            bool two;
            public MinMaxCurve(float constant) { constantMin = 0f; constantMax = constant; two = false; }
            public MinMaxCurve(float min, float max) { constantMin = min; constantMax = max; two = true; }
            public float constant { get => constantMax; set => constantMax = value; }
            public static implicit operator MinMaxCurve(float v) => new MinMaxCurve(v);
            internal float Multiplier
            {
                get => constantMax;
                set { if (two && constantMax != 0f) constantMin *= value / constantMax; constantMax = value; }
            }
        }

        [Serializable]
        public partial struct MinMaxGradient
        {
            public Color colorMin, colorMax;
            public Gradient gradient;
            public MinMaxGradient(Color color) { colorMin = colorMax = color; gradient = null; }
            public MinMaxGradient(Color min, Color max) { colorMin = min; colorMax = max; gradient = null; }
            public MinMaxGradient(Gradient g) { colorMin = colorMax = Color.white; gradient = g; }
            public Color color { get => colorMax; set => colorMin = colorMax = value; }
            public static implicit operator MinMaxGradient(Color c) => new MinMaxGradient(c);
            public static implicit operator MinMaxGradient(Gradient g) => new MinMaxGradient(g);
        }

        [Serializable]
        public partial struct Burst
        {
            public float time;
            public MinMaxCurve count;
            public Burst(float time, short count) : this(time, new MinMaxCurve(count)) { }
            public Burst(float time, short min, short max) : this(time, new MinMaxCurve(min, max)) { }
            public Burst(float time, MinMaxCurve count) { this.time = time; this.count = count; }
        }

        // settings (copied on Instantiate like every engine field)
        internal float duration = 5f;
        internal bool loop = true, playing;
        internal int maxParticles = 1000, count;
        internal ParticleSystemSimulationSpace space;
        internal MinMaxCurve lifetime = 5f, size = 1f, speed = 5f, rotation = 0f, gravityCurve = 0f;
        internal MinMaxGradient color = Color.white;
        internal MinMaxCurve rateTime = 10f, rateDistance = 0f;
        internal List<Burst> bursts = new List<Burst>();
        internal bool shapeOn = true, rotOn, noiseOn, colOn, limitOn;
        internal float radius = 1f, dampen, noiseFrequency = 0.5f;
        internal ParticleSystemShapeType shapeType = ParticleSystemShapeType.Cone;
        internal MinMaxCurve rotZ = 0.7853982f, limit = 1f, noiseStr = 1f;
        internal MinMaxGradient colorLife = new Gradient();

        /// <summary>
        /// isPlaying stays true until Stop is called; in Unity a non-looping system stops playing
        /// by itself once its duration has passed and its particles have died.
        /// </summary>
        public bool isPlaying => playing;
        /// <summary>
        /// The count only grows through Play bursts and Emit and only shrinks through Clear or a
        /// clearing Stop, unlike Unity, where particles expire after their lifetime and
        /// rateOverTime keeps emitting.
        /// </summary>
        public int particleCount => count;
        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public ShapeModule shape => new ShapeModule(this);
        public RotationOverLifetimeModule rotationOverLifetime => new RotationOverLifetimeModule(this);
        public NoiseModule noise => new NoiseModule(this);
        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(this);
        public LimitVelocityOverLifetimeModule limitVelocityOverLifetime => new LimitVelocityOverLifetimeModule(this);

        IEnumerable<ParticleSystem> Systems(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
        public void Play(bool withChildren = true)
        {
            foreach (var p in Systems(withChildren))
            {
                p.playing = true;
                // Only bursts at time zero or earlier fire, once per Play, each adding constantMax
                // even for a two-constant count; Unity fires later bursts at their times and picks
                // a random count between min and max.
                foreach (var b in p.bursts) if (b.time <= 0f) p.Add(Mathf.RoundToInt(b.count.constantMax));
            }
        }
        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            foreach (var p in Systems(withChildren)) { p.playing = false; if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) p.count = 0; }
        }
        public void Clear(bool withChildren = true) { foreach (var p in Systems(withChildren)) p.count = 0; }
        public void Emit(int n) => Add(n);
        void Add(int n) => count = Mathf.Clamp(count + Mathf.Max(0, n), 0, maxParticles);

        public partial struct MainModule
        {
            readonly ParticleSystem p;
            internal MainModule(ParticleSystem p) { this.p = p; }
            public float duration { get => p.duration; set => p.duration = value; }
            public bool loop { get => p.loop; set => p.loop = value; }
            public int maxParticles { get => p.maxParticles; set => p.maxParticles = value; }
            public ParticleSystemSimulationSpace simulationSpace { get => p.space; set => p.space = value; }
            public MinMaxCurve startLifetime { get => p.lifetime; set => p.lifetime = value; }
            public MinMaxCurve startSize { get => p.size; set => p.size = value; }
            public float startSizeMultiplier { get => p.size.Multiplier; set => p.size.Multiplier = value; }
            public MinMaxCurve startSpeed { get => p.speed; set => p.speed = value; }
            public float startSpeedMultiplier { get => p.speed.Multiplier; set => p.speed.Multiplier = value; }
            public MinMaxCurve startRotation { get => p.rotation; set => p.rotation = value; }
            public MinMaxGradient startColor { get => p.color; set => p.color = value; }
            public MinMaxCurve gravityModifier { get => p.gravityCurve; set => p.gravityCurve = value; }
        }

        public partial struct EmissionModule
        {
            readonly ParticleSystem p;
            internal EmissionModule(ParticleSystem p) { this.p = p; }
            public MinMaxCurve rateOverTime { get => p.rateTime; set => p.rateTime = value; }
            public MinMaxCurve rateOverDistance { get => p.rateDistance; set => p.rateDistance = value; }
            public int burstCount => p.bursts.Count;
            public Burst GetBurst(int i) => p.bursts[i];
            public void SetBurst(int i, Burst b) { while (p.bursts.Count <= i) p.bursts.Add(new Burst(0f, 0)); p.bursts[i] = b; }
            public void SetBursts(Burst[] b) { p.bursts.Clear(); p.bursts.AddRange(b); }
        }

        public partial struct ShapeModule
        {
            readonly ParticleSystem p;
            internal ShapeModule(ParticleSystem p) { this.p = p; }
            public bool enabled { get => p.shapeOn; set => p.shapeOn = value; }
            public ParticleSystemShapeType shapeType { get => p.shapeType; set => p.shapeType = value; }
            public float radius { get => p.radius; set => p.radius = value; }
        }

        public partial struct RotationOverLifetimeModule
        {
            readonly ParticleSystem p;
            internal RotationOverLifetimeModule(ParticleSystem p) { this.p = p; }
            public bool enabled { get => p.rotOn; set => p.rotOn = value; }
            public MinMaxCurve z { get => p.rotZ; set => p.rotZ = value; }
        }

        public partial struct NoiseModule
        {
            readonly ParticleSystem p;
            internal NoiseModule(ParticleSystem p) { this.p = p; }
            public bool enabled { get => p.noiseOn; set => p.noiseOn = value; }
            public MinMaxCurve strength { get => p.noiseStr; set => p.noiseStr = value; }
            public float frequency { get => p.noiseFrequency; set => p.noiseFrequency = value; }
        }

        public partial struct ColorOverLifetimeModule
        {
            readonly ParticleSystem p;
            internal ColorOverLifetimeModule(ParticleSystem p) { this.p = p; }
            public bool enabled { get => p.colOn; set => p.colOn = value; }
            public MinMaxGradient color { get => p.colorLife; set => p.colorLife = value; }
        }

        public partial struct LimitVelocityOverLifetimeModule
        {
            readonly ParticleSystem p;
            internal LimitVelocityOverLifetimeModule(ParticleSystem p) { this.p = p; }
            public bool enabled { get => p.limitOn; set => p.limitOn = value; }
            public MinMaxCurve limit { get => p.limit; set => p.limit = value; }
            public float dampen { get => p.dampen; set => p.dampen = value; }
        }
    }
}
