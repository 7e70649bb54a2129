// Stand-in for the Unity engine's ParticleSystem (plain: keeps its settings and whether it plays; emits no particle,
// and keeps the particles that SetParticles places where they are put).
namespace UnityEngine
{
    /// <summary>
    /// Settings and particles are stored on the system and read through MainModule and copies from
    /// Get/SetParticles.
    /// </summary>
    public enum ParticleSystemSimulationSpace
    {
        Local = 0,
        World = 1
    }

    public enum ParticleSystemStopAction
    {
        None = 0
    }

    public class ParticleSystem : Component
    {
        private bool _isPlaying;
        private ParticleSystemSimulationSpace _simulationSpace;
        private int _maxParticles = 1000;
        private ParticleSystemStopAction _stopAction;
        private Particle[] _particles = new Particle[0];

        public bool isPlaying
        {
            get { return _isPlaying; }
        }

        public MainModule main
        {
            get { return new MainModule(this); }
        }

        public void Play()
        {
            _isPlaying = true;
        }

        public void Stop()
        {
            _isPlaying = false;
        }

        // No particle is ever emitted, so a system is alive only while it plays.
        public bool IsAlive(bool withChildren)
        {
            if (!withChildren)
            {
                return _isPlaying;
            }
            foreach (ParticleSystem system in GetComponentsInChildren<ParticleSystem>())
            {
                if (system._isPlaying)
                {
                    return true;
                }
            }
            return false;
        }

        public int GetParticles(Particle[] particles)
        {
            return GetParticles(particles, particles.Length);
        }

        public int GetParticles(Particle[] particles, int size)
        {
            int count = System.Math.Min(System.Math.Min(size, particles.Length), _particles.Length);
            System.Array.Copy(_particles, particles, count);
            return count;
        }

        /// <summary>
        /// Unity simulates stored particles, but here they never age or move after being set.
        /// </summary>
        public void SetParticles(Particle[] particles, int size)
        {
            _particles = new Particle[size];
            System.Array.Copy(particles, _particles, size);
        }

        // Like the engine's module, a view on the system's own settings: a copy changes the system.
        public struct MainModule
        {
            private readonly ParticleSystem _system;

            internal MainModule(ParticleSystem system)
            {
                _system = system;
            }

            public ParticleSystemSimulationSpace simulationSpace
            {
                get { return _system._simulationSpace; }
                set { _system._simulationSpace = value; }
            }

            public int maxParticles
            {
                get { return _system._maxParticles; }
                set { _system._maxParticles = value; }
            }

            public ParticleSystemStopAction stopAction
            {
                get { return _system._stopAction; }
                set { _system._stopAction = value; }
            }
        }

        public struct Particle
        {
            public Vector3 startSize3D { get; set; }
            internal Color32 startColor;

            public Vector3 position { get; set; }
            public float remainingLifetime { get; set; }

            /// <summary>
            /// Unity applies size and colour modules over a particle's life. Here the size is
            /// startSize3D.x, and GetCurrentColor returns startColor unchanged.
            /// </summary>
            public float GetCurrentSize(ParticleSystem system)
            {
                return startSize3D.x;
            }

            public Vector3 GetCurrentSize3D(ParticleSystem system)
            {
                return startSize3D;
            }

            public Color32 GetCurrentColor(ParticleSystem system)
            {
                return startColor;
            }
        }
    }
}
