/*
 * Defines the squad states and the voice-line data for the squad controller, and picks and plays
 * weighted random voice clips. Each VoiceSet holds one array of weighted clips per event.
 * OverwriteAllEmpty fills any empty array from another set, and Clone builds a copy that way.
 * CurrentVoiceSet chooses BarbarianVoiceSet or GeneriaVoiceSet by player. Callers pass one of its
 * arrays to SpawnVoice, which draws an index with GetVoiceIDFromSet and hands that clip to the
 * sound manager. The class also declares data holders for squad setup and for people split by
 * activity, and caches the tile under the squad.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class CYESquadController : MonoBehaviour
{
    #region Controller States
    public enum SQUAD_STATE
    {
        IDLE,
        COMBAT,
        DISTANT_ATTACK,
        BUILDING,
        DESTROYING,
        TAKEOVER,
    }
    #endregion Controller States

    #region Member Veriables
    [Serializable]
    public class SingleVoice {
        public AudioClip Sound;
        /// <summary>
        /// Relative chance of this clip within its array. GetVoiceIDFromSet raises values below
        /// 0.0001 to 0.0001 and writes that back.
        /// </summary>
        public float Weight = 1.0f;
    }

    [Serializable]
    public class VoiceSet
    {
        /// <summary>
        /// Every array starts empty rather than null. An empty array counts as unset for
        /// OverwriteAllEmpty.
        /// </summary>
        public SingleVoice[] Focus = new SingleVoice[0];
        public SingleVoice[] MoveOrder = new SingleVoice[0];
        public SingleVoice[] AttackOrder = new SingleVoice[0];
        public SingleVoice[] MeleeAttack = new SingleVoice[0];
        public SingleVoice[] BeginMeleeAttack = new SingleVoice[0];
        public SingleVoice[] DistantAttack = new SingleVoice[0];
        public SingleVoice[] BeginCooldown = new SingleVoice[0];
        public SingleVoice[] Cooldown = new SingleVoice[0];
        public SingleVoice[] DieSingle = new SingleVoice[0];
        public SingleVoice[] DieMany = new SingleVoice[0];
        public SingleVoice[] DieSquad = new SingleVoice[0];
        public SingleVoice[] Boosting = new SingleVoice[0];
        public SingleVoice[] MorphTo = new SingleVoice[0];
        public SingleVoice[] Recruitment = new SingleVoice[0];
        public SingleVoice[] Haggling = new SingleVoice[0];
        public SingleVoice[] UnitTakeOver = new SingleVoice[0];
        public SingleVoice[] Working = new SingleVoice[0];
        public SingleVoice[] TileMorphing = new SingleVoice[0];
        public SingleVoice[] BuildingCapture = new SingleVoice[0];

        /// <summary>
        /// Copies by filling a fresh, all-empty set from this one. Array.Clone is shallow, so the
        /// copy shares its SingleVoice objects with this set.
        /// </summary>
        public VoiceSet Clone()
        {
            VoiceSet copy = new VoiceSet();
            copy.OverwriteAllEmpty(this);
            return copy;
        }

        /// <summary>
        /// Replaces only arrays that are null or empty here. Arrays that already hold entries are
        /// kept. The source's arrays must not be null, because each one is cloned without a check.
        /// </summary>
        public void OverwriteAllEmpty(VoiceSet source)
        {
            if (Focus == null || Focus.Length <= 0) Focus = (SingleVoice[])source.Focus.Clone();
            if (MoveOrder == null || MoveOrder.Length <= 0) MoveOrder = (SingleVoice[])source.MoveOrder.Clone();
            if (AttackOrder == null || AttackOrder.Length <= 0) AttackOrder = (SingleVoice[])source.AttackOrder.Clone();
            if (MeleeAttack == null || MeleeAttack.Length <= 0) MeleeAttack = (SingleVoice[])source.MeleeAttack.Clone();
            if (BeginMeleeAttack == null || BeginMeleeAttack.Length <= 0) BeginMeleeAttack = (SingleVoice[])source.BeginMeleeAttack.Clone();
            if (DistantAttack == null || DistantAttack.Length <= 0) DistantAttack = (SingleVoice[])source.DistantAttack.Clone();
            if (BeginCooldown == null || BeginCooldown.Length <= 0) BeginCooldown = (SingleVoice[])source.BeginCooldown.Clone();
            if (Cooldown == null || Cooldown.Length <= 0) Cooldown = (SingleVoice[])source.Cooldown.Clone();
            if (DieSingle == null || DieSingle.Length <= 0) DieSingle = (SingleVoice[])source.DieSingle.Clone();
            if (DieMany == null || DieMany.Length <= 0) DieMany = (SingleVoice[])source.DieMany.Clone();
            if (DieSquad == null || DieSquad.Length <= 0) DieSquad = (SingleVoice[])source.DieSquad.Clone();
            if (Boosting == null || Boosting.Length <= 0) Boosting = (SingleVoice[])source.Boosting.Clone();
            if (MorphTo == null || MorphTo.Length <= 0) MorphTo = (SingleVoice[])source.MorphTo.Clone();
            if (Recruitment == null || Recruitment.Length <= 0) Recruitment = (SingleVoice[])source.Recruitment.Clone();
            if (Haggling == null || Haggling.Length <= 0) Haggling = (SingleVoice[])source.Haggling.Clone();
            if (UnitTakeOver == null || UnitTakeOver.Length <= 0) UnitTakeOver = (SingleVoice[])source.UnitTakeOver.Clone();
            if (Working == null || Working.Length <= 0) Working = (SingleVoice[])source.Working.Clone();
            if (TileMorphing == null || TileMorphing.Length <= 0) TileMorphing = (SingleVoice[])source.TileMorphing.Clone();
            if (BuildingCapture == null || BuildingCapture.Length <= 0) BuildingCapture = (SingleVoice[])source.BuildingCapture.Clone();
        }
    }

    [HideInInspector]
    public VoiceSet CurrentVoiceSet
    {
        get
        {
            // UseOnlyBarbarianVO forces the barbarian set for every player. Otherwise only PLAYER2
            // gets the Generia set.
            if (UseOnlyBarbarianVO || Player != CYE_PLAYER.PLAYER2)
            {
                return BarbarianVoiceSet;
            }
            else
            {
                return GeneriaVoiceSet;
            }
        }
    }

    /// <summary>
    /// Returns -1 for a null or empty array. Otherwise it returns a weighted random index. Example:
    /// weights 1 and 3 sum to 4, and a random value of 0.5 gives 2. The running sum is 1 at index
    /// 0, which is below 2, and 4 at index 1, which is at least 2, so index 1 is chosen. Index 1
    /// has a 3/4 chance.
    /// </summary>
    public int GetVoiceIDFromSet(SingleVoice[] sets)
    {
        if (sets == null || sets.Length <= 0) return -1;

        float maxWeight = 0.0f;
        for (int i = 0; i < sets.Length; ++i)
        {
            // Clamping keeps a zero or negative weight from breaking the draw. Such an entry keeps
            // a tiny chance of being picked.
            sets[i].Weight = Mathf.Max(sets[i].Weight, 0.0001f);
            maxWeight += sets[i].Weight;
        }

        // Random.value includes both 0 and 1, so the draw can equal the full sum. The >= test
        // below still matches the last entry in that case.
        float randomWeight = UnityEngine.Random.value * maxWeight;
        // Stays 0 if no running sum reaches the draw. This covers float rounding on the last step.
        int useVoice = 0;
        float totalWeight = 0.0f;
        for (int i = 0; i < sets.Length; ++i)
        {
            totalWeight += sets[i].Weight;
            if (totalWeight >= randomWeight)
            {
                useVoice = i;
                break;
            }
        }

        return useVoice;
    }

    /// <summary>
    /// Returns null when the array is empty. Otherwise it returns whatever the sound manager's
    /// SpawnSound returns for the chosen clip.
    /// </summary>
    public GameObject SpawnVoice(SingleVoice[] sets, Vector3 position, float volume = 1.0f, bool is3D = true, bool isLoop = false, float fadeInTime = 0, float startDelayTime = 0)
    {
        if (sets == null || sets.Length <= 0) return null;

        int voiceID = GetVoiceIDFromSet(sets);
        if (voiceID >= 0)
        {
            // The caller's volume is scaled by this squad's VoiceVolumeMultiply before it is
            // passed on.
            return CYESoundManager.Get().SpawnSound(sets[voiceID].Sound, position, volume * VoiceVolumeMultiply, is3D, isLoop, fadeInTime, startDelayTime, "Voice", true, false);
        }

        return null;
    }

    /// <summary>
    /// Settings gathered for setting up a squad. Every field has a default, so callers set only
    /// what they need.
    /// </summary>
    public class SquadInitData
    {
        public CYE_PLAYER Player = CYE_PLAYER.NONE;
        public bool ShouldGo = false;
        public List<CYESquadPersonController> People = new List<CYESquadPersonController>();
        public ArrayList Path = new ArrayList();
        public float PeopleCount = 1.0f;
        public CYESquadController FromSquad = null;
        public GameObject MovementSoundObject = null;
        public CYEFlagController Flag = null;
        public ArrayList DrawPath = new ArrayList();
        public CYEAISquadHelper.TASK SquadTask = CYEAISquadHelper.TASK.NONE;
    }

    /// <summary>
    /// People split into active and inactive lists, each with its own sum of hit points.
    /// </summary>
    public class GetPersonObjectsData
    {
        public LinkedList<CYESquadPersonController> ActivePeople = new LinkedList<CYESquadPersonController>();
        public LinkedList<CYESquadPersonController> InactivePeople = new LinkedList<CYESquadPersonController>();
        public float ActivePeopleHPSum = 0.0f;
        public float InactivePeopleHPSum = 0.0f;
    }
    #endregion

    #region Controller Functions
    /// <summary>
    /// Looks up the tile at the squad's current position and caches it. SquadTile returns this
    /// cached value, so it is stale until this is called again after a move.
    /// </summary>
    public void UpdateSquadTile()
    {
        MyTile = CYEWorldController.Get().GetTileControllerAt(transform.position);
    }

    public CYETileController SquadTile
    {
        get
        {
            return MyTile;
        }
    }
    #endregion
}
