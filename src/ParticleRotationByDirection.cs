/*
 * Each LateUpdate, in edit mode too, turns up to 16 live particles to face along their velocity,
 * using a reused buffer and writing the particles back.
 */
using UnityEngine;

[ExecuteAlways, RequireComponent(typeof(ParticleSystem))]
public sealed class ParticleRotationByDirection : MonoBehaviour
{
    private readonly ParticleSystem.Particle[] particles = new ParticleSystem.Particle[16];
    private ParticleSystem particleSystem;

    private void OnEnable() { particleSystem = GetComponent<ParticleSystem>(); }

    private void LateUpdate()
    {
        if (!particleSystem) particleSystem = GetComponent<ParticleSystem>();
        int count = particleSystem.GetParticles(particles);
        for (int i = 0; i < count; i++)
        {
            Vector3 v = particles[i].velocity;
            // Atan2(x, y) gives the heading from +Y; for example, v = (1, 0) gives 90 + 180 = 270
            // degrees.
            particles[i].rotation = Mathf.Atan2(v.x, v.y) * Mathf.Rad2Deg + 180f;
        }
        if (count > 0) particleSystem.SetParticles(particles, count);
    }
}
