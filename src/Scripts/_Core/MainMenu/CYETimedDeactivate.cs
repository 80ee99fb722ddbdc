/*
 * Deactivates its GameObject after TimeToDeactivate seconds; with FixedTime it counts unscaled
 * time, so a pause does not stop it.
 */
using UnityEngine;

public class CYETimedDeactivate : MonoBehaviour
{
	public float TimeToDeactivate = 1.0f;
	public bool FixedTime = false;

	private float DeactivateCounter = 0;

	public void ResetDeactivateCounter()
	{
		DeactivateCounter = 0;
	}

	void Update()
	{
		DeactivateCounter += FixedTime ? Time.unscaledDeltaTime : Time.deltaTime;
		if(DeactivateCounter >= TimeToDeactivate)
		{
			enabled = false;
			gameObject.SetActive(false);
		}
	}
}
