using UnityEngine;

namespace Alpha
{
    /// <summary>
    /// Plays on enable and gives itself back to APPool once the system is no longer alive.
    /// </summary>
    [RequireComponent(typeof(ParticleSystem))]
    public class SmartParticle : MonoBehaviour
    {
        ParticleSystem ps;

        void OnEnable()
        {
            ps = GetComponent<ParticleSystem>();
            ps.Play();
        }

        void Update()
        {
            if(!ps.IsAlive())
            {
                APPool.Abandon(this);
            }
        }
    }
}
