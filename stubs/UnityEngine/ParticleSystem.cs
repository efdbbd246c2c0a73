// Stand-in for the Unity engine (UnityEngine.ParticleSystemModule): a ParticleSystem keeps its
// module settings (the module structs write through to it) and tracks whether it is playing,
// emitting or stopped. No particle is simulated or drawn. Not the engine (see README).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }

    [Serializable]
    public struct MinMaxCurve
    {
        public float constant, constantMin, constantMax;
        public MinMaxCurve(float constant) { this.constant = constantMin = constantMax = constant; }
        public MinMaxCurve(float min, float max) { constant = max; constantMin = min; constantMax = max; }
        public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
    }

    [Serializable]
    public struct MinMaxGradient
    {
        public Color color, colorMin, colorMax;
        public Gradient gradient;
        public MinMaxGradient(Color color) { this.color = colorMin = colorMax = color; gradient = null; }
        public MinMaxGradient(Gradient gradient) { color = colorMin = colorMax = gradient.constantColor; this.gradient = gradient; }
        public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        public static implicit operator MinMaxGradient(Gradient gradient) => new MinMaxGradient(gradient);
    }

    public sealed class ParticleSystem : Component
    {
        /// <summary>The serialized module settings (copied by Instantiate, as the engine does).</summary>
        [Serializable]
        internal sealed class Settings
        {
            public float duration = 5f;
            public bool loop = true;
            public MinMaxGradient startColor = Color.white;
            public float simulationSpeed = 1f;
            public bool playOnAwake = true;
            public bool shapeEnabled = true;
            public float shapeRadius = 1f;
        }

        [SerializeField] Settings settings = new Settings();
        bool playing, emitting;
        float playStartTime;

        public MainModule main => new MainModule(this);
        public ShapeModule shape => new ShapeModule(this);

        public bool isPlaying => playing;
        public bool isEmitting => playing && emitting;
        /// <summary>Seconds since Play.</summary>
        public float time => playing ? Time.time - playStartTime : 0f;

        void Awake()
        {
            if (settings.playOnAwake) Play(false);
        }

        IEnumerable<ParticleSystem> Targets(bool withChildren) =>
            withChildren ? (IEnumerable<ParticleSystem>)GetComponentsInChildren<ParticleSystem>(true) : new[] { this };

        public void Play() => Play(true);
        public void Play(bool withChildren)
        {
            foreach (ParticleSystem ps in Targets(withChildren))
            {
                if (!ps.playing) ps.playStartTime = Time.time;
                ps.playing = true;
                ps.emitting = true;
            }
        }

        public void Stop() => Stop(true, ParticleSystemStopBehavior.StopEmitting);
        public void Stop(bool withChildren) => Stop(withChildren, ParticleSystemStopBehavior.StopEmitting);
        /// <summary>Stops playing and emitting.</summary>
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            // stopBehavior is ignored, so both values stop the system at once. In Unity,
            // StopEmitting lets live particles finish, and StopEmittingAndClear also removes them.
            foreach (ParticleSystem ps in Targets(withChildren))
            {
                ps.playing = false;
                ps.emitting = false;
            }
        }

        public struct MainModule
        {
            readonly ParticleSystem ps;
            internal MainModule(ParticleSystem ps) { this.ps = ps; }
            Settings S => ps.settings;
            public float duration { get => S.duration; set => S.duration = value; }
            public bool loop { get => S.loop; set => S.loop = value; }
            public MinMaxGradient startColor { get => S.startColor; set => S.startColor = value; }
            public float simulationSpeed { get => S.simulationSpeed; set => S.simulationSpeed = value; }
            public bool playOnAwake { get => S.playOnAwake; set => S.playOnAwake = value; }
        }

        public struct ShapeModule
        {
            readonly ParticleSystem ps;
            internal ShapeModule(ParticleSystem ps) { this.ps = ps; }
            public bool enabled { get => ps.settings.shapeEnabled; set => ps.settings.shapeEnabled = value; }
            public float radius { get => ps.settings.shapeRadius; set => ps.settings.shapeRadius = value; }
        }
    }

    /// <summary>Holds the particle materials (Renderer's material handling).</summary>
    public sealed class ParticleSystemRenderer : Renderer { }
}
