/*
 * Plays a firework sound in each frame where the attached particle system's particle count drops,
 * for as long as the system is still alive.
 */
using Alpha;
using System.Collections;
using UnityEngine;

public class Fireworks : MonoBehaviour
{
    [SerializeField]
    bool isSmall;

    protected ParticleSystem PS
    {
        get
        {
            if (ps == null)
            {
                ps = GetComponent<ParticleSystem>();
            }
            return ps;
        }
    }

    /// <summary>
    /// Particle count from the previous frame. OnEnable does not reset it, so the first comparison
    /// of a new run uses the last count of the previous run.
    /// </summary>
    int prevCount;
    ParticleSystem ps;

    void OnEnable()
    {
        StartCoroutine(CoFireworks());
    }

    IEnumerator CoFireworks()
    {
        while (PS.IsAlive())
        {
            // A drop means particles died this frame: 40 then 12 plays one sound, while a rising
            // or equal count plays nothing.
            if (PS.particleCount < prevCount)
            {
                if (isSmall == true)
                {
                    APSound.Play("fireworks_small");
                }
                else
                {
                    APSound.Play("fireworks");
                }
            }
            prevCount = PS.particleCount;
            yield return null;
        }
    }
}
