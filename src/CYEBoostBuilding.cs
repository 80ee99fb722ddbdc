using UnityEngine;

public class CYEBoostBuilding : CYEStaticObjectController
{
    //Attack mult "bonus" for building owner
    public float AttackMultBoost = 1.0f;

    //Morphing speed "bonus" per person
    public float MorphingSpeedPerPerson = 1.0f;

    void Start()
    {
        base.Start();

        base.gameObject.transform.position = MyTile.transform.position;  
    }

    // Update is called once per frame
    void Update()
    {
    }

    /// <summary>
    /// Only a squad whose player matches the tile's current owner gets AttackMultBoost. Every other
    /// squad gets a neutral 1.0 multiplier.
    /// </summary>
    public float GetAttackMultBoost(CYESquadController squad)
    {
        if (squad.Player == MyTile.Player)
        {
            return AttackMultBoost;
        }
        else
        {
            return 1.0f;
        }
    }

    public float GetMorphingSpeedPerPersonBoost(CYESquadController squad)
    {
        return MorphingSpeedPerPerson;
    }
}
