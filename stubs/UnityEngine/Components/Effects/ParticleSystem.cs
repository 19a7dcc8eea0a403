// Stand-in for the engine's ParticleSystem: play state and module settings written through module views; no particles are simulated or drawn.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Only StopEmitting is defined here; Unity also has StopEmittingAndClear, with value 0.
    /// </summary>
    public enum ParticleSystemStopBehavior
    {
        StopEmitting = 1
    }

    // Modules are small structs that read and write the settings stored on the system, as in the engine.
    public sealed class ParticleSystem : Component
    {
        [SerializeField] private MinMaxGradient startColorSetting = new MinMaxGradient(Color.white);
        [SerializeField] private MinMaxCurve rateOverTimeSetting = new MinMaxCurve(10f);
        [SerializeField] private Burst[] burstSettings = Array.Empty<Burst>();
        [SerializeField] private Vector3 shapeScale = new Vector3(1f, 1f, 1f);
        [SerializeField] private MinMaxCurve velocityX;
        [SerializeField] private MinMaxCurve velocityY;
        [SerializeField] private LayerMask forcesInfluenceMask = -1;
        private bool playing;

        public bool isPlaying => playing;

        public MainModule main => new MainModule(this);

        public EmissionModule emission => new EmissionModule(this);

        public ShapeModule shape => new ShapeModule(this);

        public VelocityOverLifetimeModule velocityOverLifetime => new VelocityOverLifetimeModule(this);

        public ExternalForcesModule externalForces => new ExternalForcesModule(this);

        public void Play(bool withChildren = true)
        {
            foreach (ParticleSystem system in Targets(withChildren))
            {
                system.playing = true;
            }
        }

        /// <summary>
        /// stopBehavior is ignored here; in Unity, StopEmittingAndClear also removes live
        /// particles, of which this stub has none.
        /// </summary>
        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            foreach (ParticleSystem system in Targets(withChildren))
            {
                system.playing = false;
            }
        }

        // There are no live particles to remove.
        public void Clear(bool withChildren = true)
        {
        }

        // Emitted particles are not simulated.
        public void Emit(int count)
        {
        }

        private ParticleSystem[] Targets(bool withChildren)
        {
            return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
        }

        public struct MainModule
        {
            private readonly ParticleSystem system;

            internal MainModule(ParticleSystem system)
            {
                this.system = system;
            }

            public MinMaxGradient startColor
            {
                get => system.startColorSetting;
                set => system.startColorSetting = value;
            }
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem system;

            internal EmissionModule(ParticleSystem system)
            {
                this.system = system;
            }

            public MinMaxCurve rateOverTime
            {
                get => system.rateOverTimeSetting;
                set => system.rateOverTimeSetting = value;
            }

            // A missing burst reads as an empty one.
            public Burst GetBurst(int index)
            {
                return index >= 0 && index < system.burstSettings.Length ? system.burstSettings[index] : default;
            }

            // Writing past the end grows the burst list.
            public void SetBurst(int index, Burst burst)
            {
                if (index >= system.burstSettings.Length)
                {
                    Array.Resize(ref system.burstSettings, index + 1);
                }
                system.burstSettings[index] = burst;
            }
        }

        public struct ShapeModule
        {
            private readonly ParticleSystem system;

            internal ShapeModule(ParticleSystem system)
            {
                this.system = system;
            }

            public Vector3 scale
            {
                get => system.shapeScale;
                set => system.shapeScale = value;
            }
        }

        public struct VelocityOverLifetimeModule
        {
            private readonly ParticleSystem system;

            internal VelocityOverLifetimeModule(ParticleSystem system)
            {
                this.system = system;
            }

            public MinMaxCurve x
            {
                get => system.velocityX;
                set => system.velocityX = value;
            }

            public MinMaxCurve y
            {
                get => system.velocityY;
                set => system.velocityY = value;
            }
        }

        public struct ExternalForcesModule
        {
            private readonly ParticleSystem system;

            internal ExternalForcesModule(ParticleSystem system)
            {
                this.system = system;
            }

            public LayerMask influenceMask
            {
                get => system.forcesInfluenceMask;
                set => system.forcesInfluenceMask = value;
            }
        }

        [Serializable]
        public struct MinMaxCurve
        {
            /// <summary>
            /// Only a constant is held; Unity's MinMaxCurve also has a mode, curves and a
            /// constantMin/constantMax pair.
            /// </summary>
            public float constant;

            public MinMaxCurve(float constant)
            {
                this.constant = constant;
            }

            public static implicit operator MinMaxCurve(float constant)
            {
                return new MinMaxCurve(constant);
            }
        }

        [Serializable]
        public struct MinMaxGradient
        {
            public Color colorMin;
            public Color colorMax;

            /// <summary>
            /// Both ends take the colour here; Unity's single-colour constructor stores it as
            /// colorMax only and leaves colorMin black.
            /// </summary>
            public MinMaxGradient(Color color)
            {
                colorMin = color;
                colorMax = color;
            }

            public MinMaxGradient(Color min, Color max)
            {
                colorMin = min;
                colorMax = max;
            }

            public static implicit operator MinMaxGradient(Color color)
            {
                return new MinMaxGradient(color);
            }
        }

        [Serializable]
        public struct Burst
        {
            /// <summary>
            /// Unity's Burst also carries time, count, repeatInterval and probability; only
            /// cycleCount is kept here.
            /// </summary>
            public int cycleCount;
        }
    }

    public sealed class ParticleSystemRenderer : Renderer
    {
        [SerializeField] private float rendererLengthScale = 2f;

        public float lengthScale
        {
            get => rendererLengthScale;
            set => rendererLengthScale = value;
        }
    }
}
