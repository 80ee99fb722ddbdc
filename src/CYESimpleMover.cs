/*
 * Moves its object in the x/y plane toward a destination over a duration scaled by distance, with
 * speed changing linearly from a begin value to an end value. BeginMove sets up the motion. Update
 * advances it by frame time times MovementSpeedMultiplier and places the object exactly at DestPos
 * when the time runs out.
 */
using UnityEngine;

public class CYESimpleMover : MonoBehaviour
{    
    private float TimeToMove = 1.0f;
    private float RemainingTimeToMove = 0.0f;

    [HideInInspector]
    public Vector3 StartPos;
    [HideInInspector]
    public Vector3 DestPos;
    [HideInInspector]
    public Vector3 Dir;
    [HideInInspector]
    public bool IsDuringMovement = false;

    private float BeginSpeed;
    private float EndSpeed;
    private float Acceleration;
    private float MovementSpeedMultiplier = 1.0f;

    // Use this for initialization
    void Start () {
    }

    void OnDisable () {
    }

    // Update is called once per frame
    void Update ()
    {
        float multiplierCount = 1.0f;
        if (IsDuringMovement) {
            // A multiplier of 2 makes the move finish in half the time.
            RemainingTimeToMove -= Time.deltaTime * multiplierCount * MovementSpeedMultiplier;
            if (RemainingTimeToMove <= 0) {
                IsDuringMovement = false;
                RemainingTimeToMove = 0.0f;
                Vector3 newPos = DestPos;
                this.gameObject.transform.position = newPos;
            } else {
                float leftMovementTime = TimeToMove - RemainingTimeToMove; //0->X
                // The distance along Dir is v0*t + a*t²/2, where t is the time elapsed since
                // BeginMove.
                Vector3 newPos = StartPos + Dir * (BeginSpeed * leftMovementTime + Acceleration * leftMovementTime * leftMovementTime * 0.5f);
                this.gameObject.transform.position = newPos;
            }
        }
    }

    /// <summary>
    /// Returns 1/√2 (about 0.707) when the x and y distances differ by at most 0.5, as for a step
    /// of (1,1). Otherwise it returns 1, as for a step of (1,0).
    /// </summary>
    public static float DiagonalMoveSpeed(Vector3 startPos, Vector3 destPos) {
        Vector2 orgPosition2 = new Vector2(startPos.x, startPos.y);
        Vector2 destPosition2 = new Vector2(destPos.x, destPos.y);
        Vector2 direction2 = orgPosition2 - destPosition2;
        float diag = 1.0f;
        if(Mathf.Abs(Mathf.Abs(direction2.x) - Mathf.Abs(direction2.y)) <= 0.5f) {
            diag = 1.0f / Mathf.Sqrt(2.0f);
        }
        return diag;
    }

    public void BeginMove (Vector3 destPos, float timeToMove, float beginSpeedMult = 1.0f, float endSpeedMult = 1.0f) {

        StartPos = this.gameObject.transform.position;
        DestPos = destPos;
        IsDuringMovement = true;
        Dir = DestPos - StartPos;
        // z is dropped from the direction, so Dir and distance cover x/y only; the z of DestPos
        // still applies at the final snap.
        Dir.z = 0;
        float distance = Dir.magnitude;
        Dir.Normalize ();
        // timeToMove is a time per unit of distance: 0.5 over a distance of 2 gives 1 second.
        TimeToMove = RemainingTimeToMove = timeToMove = timeToMove * distance;
        float defSpeed = 1.0f;
        BeginSpeed = beginSpeedMult * defSpeed;
        EndSpeed = endSpeedMult * defSpeed;

        // With both multipliers at 1, the acceleration is 0 and the speed stays at 1 unit per
        // second.
        Acceleration = (EndSpeed - BeginSpeed) / timeToMove;
    }

    public void SetMovementSpeedMultiplier(float new_speed_mult) {
        MovementSpeedMultiplier = new_speed_mult;
    }
}
