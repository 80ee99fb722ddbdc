/*
 * Waits Delay seconds, then dims the assigned light by Down intensity units per second until it
 * reaches zero.
 */
using UnityEngine;


public class csLightControl : MonoBehaviour {

    public float Delay = 0.5f;
    public float Down = 1;


    public Light _lihgt;

    float _time = 0;


    void Update()
    {
        _time += Time.deltaTime;

        if(_time > Delay)
        {
            if(_lihgt.intensity >0)
            {
                _lihgt.intensity -= Time.deltaTime * Down;
            }

            // Clamps any overshoot from the last subtraction, so 0.02 minus 0.05 becomes 0.
            if (_lihgt.intensity <= 0)
            {
                _lihgt.intensity = 0;
            }

        }
    }
    	
}
