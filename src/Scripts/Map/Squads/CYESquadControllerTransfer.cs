/*
 * Splits, totals and relocates a squad's people, and ends or resets its movement. TransferPeople
 * takes HP from InactivePeople and then People, splitting a person in two when only part of its HP
 * is needed. UpdateHPSum keeps the cached HP totals in line after such changes. TeleportToTile
 * either moves the squad itself or lets StartMovement split off a squad, then snaps that squad,
 * its people, clickable mesh and flag to the target tile.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using ArabicSupport;
using UnityEngine.Analytics;

[RequireComponent( typeof( AudioSource ) )]
public partial class CYESquadController : MonoBehaviour
{

	/// <summary>
	/// Clears the path, drawn line, target flag and control state; callers test Path.Count
	/// afterwards to tell that a squad was stopped.
	/// </summary>
	public void StopMovement()
	{
		DuringMovement = false;
		PathByPathFinding = false;
		IsDuringControll = false;
		Path.Clear();
		DrawPath.Clear();

		if ( LineDrawer )
		{
			LineDrawer.SetPath( DrawPath );
		}
		this.RemoveTargetFlag();
		this.RefreshDestinationTile();
	}

	/// <summary>
	/// The target flag goes back to the pool when one exists, otherwise it is destroyed.
	/// </summary>
	public void RemoveTargetFlag()
	{
		if ( MovementTargetSquadFlag )
		{
			if ( CYEPoolManager.Get() )
			{
				CYEPoolManager.Get().Push( MovementTargetSquadFlag.gameObject , CYEPoolManager.ObjectType.SQUAD_FLAG );
			}
			else
			{
				GameObject.Destroy( MovementTargetSquadFlag );
			}
			MovementTargetSquadFlag = null;
		}
		this.ClearTargetFlagTextElements();
	}

	/// <summary>
	/// Estimates the HP a list adds: each entry counts as DefaultHPFracture, except that when this
	/// squad already has people the last entry counts at its own HPFracture. E.g. three entries,
	/// default 1, last 0.5 gives 2.5. The list must not be empty while People is non-empty.
	/// </summary>
	public float UpdateSum( LinkedList<CYESquadPersonController> list )
	{
		float PeopleToAdd = list.Count * CYEMainConfig.Get().GameplaySettings.DefaultHPFracture;

		if ( this.People.Count > 0 )
		{
			PeopleToAdd = -CYEMainConfig.Get().GameplaySettings.DefaultHPFracture + list.Last.Value.HPFracture + PeopleToAdd;
		}

		return PeopleToAdd;
	}

	public float UpdateSum( List<CYESquadPersonController> list )
	{
		float PeopleToAdd = list.Count * CYEMainConfig.Get().GameplaySettings.DefaultHPFracture;

		if ( this.People.Count > 0 )
		{
			PeopleToAdd = -CYEMainConfig.Get().GameplaySettings.DefaultHPFracture + list[ list.Count - 1 ].HPFracture + PeopleToAdd;
		}

		return PeopleToAdd;
	}

	/// <summary>
	/// Rebuilds both cached totals from each person's HPFracture and then records any fractional
	/// total.
	/// </summary>
	public void UpdateHPSum()
	{
		PeopleHPSum = 0f;

		foreach ( CYESquadPersonController person in People )
		{
			PeopleHPSum += person.HPFracture;
		}

		InactivePeopleHPSum = 0f;

		foreach ( CYESquadPersonController person in InactivePeople )
		{
			InactivePeopleHPSum += person.HPFracture;
		}

		this.UpdateHPSumFractureBeforeRound();
	}

	public void UpdateHPSumFractureBeforeRound()
	{
		float sum = PeopleHPSum + InactivePeopleHPSum;
		float count = this.People.Count + this.InactivePeople.Count;

		// Stores the sum only when it is not a whole count of persons, e.g. 3 people with 2.5 HP
		// stores 2.5, while 3.0 leaves the old value.
		if ( Mathf.Ceil( sum ) != count || sum != count )
		{
			HPSumFractureBeforeRound = sum;
		}
	}

	/// <summary>
	/// Takes up to peopleToTransfer HP, inactive people first. Whole people are removed from their
	/// list; a partly taken person stays with its HP reduced and a new person with the taken part
	/// is created. Inverted puts whole people first. E.g. People of 1.0 and 1.0 asked for 1.5 gives
	/// the first person and a new 0.5 person, leaving 0.5 behind.
	/// </summary>
	public List<CYESquadPersonController> TransferPeople( float peopleToTransfer , bool Inverted = false )
	{
		int currentIndex = 0;

		List<CYESquadPersonController> foundPeople = new List<CYESquadPersonController>();
		// Loops over a copy because people are removed from the linked list inside the loop.
		foreach ( CYESquadPersonController person in InactivePeople.ToList<CYESquadPersonController>() )
		{
			if ( !( peopleToTransfer > 0 ) )
			{
				break;
			}
			float TakeFractures = Mathf.Min( person.HPFracture , peopleToTransfer );
			peopleToTransfer -= TakeFractures;
			InactivePeopleHPSum -= TakeFractures;
			// The 0.0001 margin treats float leftovers as nothing, so such a person moves whole.
			if ( ( person.HPFracture - TakeFractures ) <= 0.0001f )
			{
				this.InactivePeople.Remove( person.LLNode );
				if ( Inverted )
				{
					foundPeople.Insert( 0 , person );
				}
				else
				{
					foundPeople.Add( person );
				}
			}
			else
			{
				GameObject newPerson = InstantiateNewPerson( person.gameObject.transform.position , person.gameObject.transform.rotation );
				CYESquadPersonController newMember = newPerson.GetComponent<CYESquadPersonController>();

				newMember.IsActive = person.IsActive;
				newMember.HPFracture = TakeFractures;
				newMember.SetPlayer( this.Player );
				newMember.MySquad = this;
				newMember.IsNewPerson = true;

				for ( int i = currentIndex; i < this.InactivePeople.Count; i++ )
				{
					newMember.transform.position = InactivePeople.ElementAt<CYESquadPersonController>( i ).transform.position;
					newMember.MoveOffset = InactivePeople.ElementAt<CYESquadPersonController>( i ).MoveOffset;
					currentIndex = i;

					if ( currentIndex >= ( this.InactivePeople.Count - 1 ) )
					{
						currentIndex = 0;
					}
				}
				foundPeople.Add( newMember );
				person.HPFracture -= TakeFractures;

			}
		}
		currentIndex = 0;
		foreach ( CYESquadPersonController person in this.People.ToList<CYESquadPersonController>() )
		{

			if ( !( peopleToTransfer > 0 ) )
			{
				break;
			}

			float TakeFractures = Mathf.Min( person.HPFracture , peopleToTransfer );
			peopleToTransfer -= TakeFractures;
			this.PeopleHPSum -= TakeFractures;
			if ( ( person.HPFracture - TakeFractures ) <= 0.0001f )
			{
				this.People.Remove( person.LLNode );
				if ( Inverted )
				{
					foundPeople.Insert( 0 , person );
				}
				else
				{
					foundPeople.Add( person );
				}
			}
			else
			{
				GameObject newPerson = InstantiateNewPerson( person.transform.position , person.transform.rotation );
				CYESquadPersonController newMember = newPerson.GetComponent<CYESquadPersonController>();

				newMember.IsActive = person.IsActive;
				newMember.HPFracture = TakeFractures;
				newMember.SetPlayer( this.Player );
				newMember.MySquad = this;
				newMember.IsNewPerson = true;

				for ( int i = currentIndex; i < this.People.Count; i++ )
				{
					newMember.transform.position = People.ElementAt<CYESquadPersonController>( i ).transform.position;
					newMember.MoveOffset = People.ElementAt<CYESquadPersonController>( i ).MoveOffset;
					currentIndex = i;

					if ( currentIndex >= ( this.People.Count - 1 ) )
					{
						currentIndex = 0;
					}
				}
				foundPeople.Add( newMember );
				person.HPFracture -= TakeFractures;
			}
		}
		this.CleanListOfPeople( this.People );
		this.UpdateHPSum();
		// HP still unmet after both lists means the squad held less than asked, and it is
		// reorganized.
		if ( peopleToTransfer > 0 )
		{
			this.ReorganizeSquadDuringBattle();
		}
		return foundPeople;
	}

	/// <summary>
	/// Returns the squad that ends up on destTile: this one when repositioned or when StartMovement
	/// gives null, otherwise the squad StartMovement returned.
	/// </summary>
	public CYESquadController TeleportToTile( CYETileController destTile , bool forceReposition = false )
	{
		this.StopMovement();
		Vector3 flagOffset = Vector3.zero;
		if ( SquadFlag )
		{
			flagOffset = SquadFlag.transform.position - this.transform.position;
		}
		CYESquadController ActualMover = this;
		// This object stays inactive while the move is carried out and is reactivated before
		// returning.
		this.gameObject.SetActive( false );
		if ( forceReposition )
		{
			this.MyTile = destTile;
			Vector3 SourcePos = destTile.gameObject.transform.position;
			// Only x and y come from the tile; the squad's z is kept.
			SourcePos.z = this.transform.position.z;
			this.transform.position = SourcePos;

			this.RefreshDestinationTile();
		}
		else if ( !forceReposition )
		{
			// Without forceReposition all HP is sent toward the tile, which may split off or merge
			// into another squad.
			ActualMover = this.StartMovement( destTile.transform.position , InactivePeopleHPSum + PeopleHPSum , true );
		}
		if ( ActualMover )
		{
			ActualMover.StopMovement();
			// People, mesh and flag are snapped only when the squad really changed, since
			// StopMovement alone leaves them in place.
			if ( ( forceReposition || ActualMover != this ) )
			{
				foreach ( CYESquadPersonController person in ActualMover.People )
				{
					person.TeleportToTile( destTile );
				}

				foreach ( CYESquadPersonController person in ActualMover.InactivePeople )
				{
					person.TeleportToTile( destTile );
				}

				ActualMover.PreviousPosition.x = destTile.gameObject.transform.position.x;
				ActualMover.PreviousPosition.y = destTile.gameObject.transform.position.y;
				ActualMover.PreviousTile = destTile;
				ActualMover.CalculateAvargePeoplePosition( true );

				if ( ActualMover.ClickableMesh )
				{
					if ( !CYEWorldController.Get().StoryMapController )
					{
						ActualMover.ClickableMesh.transform.position = ActualMover.AvargePeoplePosition;
					}

					CYESimpleMover clickableMover = ActualMover.ClickableMesh.GetComponent<CYESimpleMover>();
					if ( clickableMover )
					{
						// Start and destination are set equal and movement is cleared, so the
						// mover does not animate back from the old spot.
						clickableMover.StartPos = ActualMover.ClickableMesh.transform.position;
						clickableMover.DestPos = ActualMover.ClickableMesh.transform.position;
						clickableMover.IsDuringMovement = false;
					}
				}

				if ( ActualMover.SquadFlag )
				{
					// The flag keeps the offset it had from the squad before the move.
					ActualMover.SquadFlag.transform.position = destTile.transform.position + flagOffset;
					CYEFlagController f = ActualMover.SquadFlag.GetComponent<CYEFlagController>();
					if ( f )
					{
						f.TileUnder = destTile;
					}

					CYESimpleMover SquadFlagMover = ActualMover.SquadFlag.GetComponent<CYESimpleMover>();
					if ( SquadFlagMover )
					{
						SquadFlagMover.StartPos = SquadFlagMover.DestPos = ActualMover.SquadFlag.transform.position;
					}
				}
			}
		}
		else
		{
			ActualMover = this;
		}
		this.gameObject.SetActive( true );
		return ActualMover;
	}

}
