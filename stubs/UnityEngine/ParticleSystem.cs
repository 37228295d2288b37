// Stand-in for Unity's UnityEngine.ParticleSystem and its (5.x) ParticleSystemExtensions (no Unity here): holds its settings, simulates and draws no particles.
namespace UnityEngine
{
    public sealed class ParticleSystem : Component
    {
        public float startSize { get; set; } = 1f;
        public Color startColor { get; set; } = new Color(1f, 1f, 1f, 1f);

        // No particles are simulated here, so none are ever alive.
        public int particleCount { get { return 0; } }

        internal bool emissionEnabled = true;
        internal float emissionRate = 10f;

        public void Play() { }
        public void Stop() { }
        public void Emit(int count) { }
    }

    public static class ParticleSystemExtensions
    {
        public static void EnableEmission(this ParticleSystem particleSystem, bool enabled) { particleSystem.emissionEnabled = enabled; }
        public static float GetEmissionRate(this ParticleSystem particleSystem) { return particleSystem.emissionRate; }
        public static void SetEmissionRate(this ParticleSystem particleSystem, float emissionRate) { particleSystem.emissionRate = emissionRate; }
    }
}
