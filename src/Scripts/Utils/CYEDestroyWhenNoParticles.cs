/*
 * Destroys its own game object once the watched non-looping particle system has no live particles.
 */
using UnityEngine;

public class CYEDestroyWhenNoParticles : MonoBehaviour {

    public ParticleSystem ParticleToWatch;

    void Start () {
		
	}
	
	void Update () {

        if (ParticleToWatch && !ParticleToWatch.loop && ParticleToWatch.particleCount == 0)
        {
            Destroy(this.gameObject);
        }

	}


}
