/*
 * A person moves by timed walks. StartMove records the start, the destination and a speed ramp,
 * and Tick advances the walk by elapsed time, snapping to the destination and making the person
 * active when the time is up. UpdatePerson handles growing in and facing, and LateUpdatePerson
 * handles height on the tile, scale, shadow and color. LateUpdatePerson consumes and resets the
 * per-frame inputs (highlight, blackout, extra offset), so those must be set before it runs each
 * frame. Death enables the component so Unity's own Update and LateUpdate drive the kickback and
 * the removal. It also adds the person to a static corpse list shared by all persons, which caps
 * how many corpses stay. Each person joins the world controller's AllPersons in Awake and leaves
 * it on destroy.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One person of a squad. The squad drives it (Tick, UpdatePerson, LateUpdatePerson) while the component is disabled;
/// a dead person is enabled and runs on its own until its corpse is removed.
/// </summary>
public class CYESquadPersonController : MonoBehaviour
{
	/// <summary>
	/// Overwritten in Awake by the config's default when a config exists.
	/// </summary>
	public float HPFracture = 1f;
	public bool IsSinglePerson = false;
	public float PersonSpacingRatio = 1f;
	/// <summary>
	/// Duration of the grow-in. RefreshScale scales the visual part by BornTime divided by this
	/// value, and zero or less means full size at once.
	/// </summary>
	public float MaxBornTime = 0.3f;
	public GameObject VisualPersonObject;
	public GameObject AnimPersonObject;
	public GameObject BloodSourceObject;
	public SpriteRenderer ShadowUnderPersonRenderer;

	[HideInInspector]
	public float BornTime = 0f;
	[HideInInspector]
	public CYESquadController MySquad;
	[HideInInspector]
	public bool IsActive = false;
	[HideInInspector]
	public bool IsNewPerson = false;
	[HideInInspector]
	public Vector3 StartPos;
	[HideInInspector]
	public Vector3 CurrentPos;
	[HideInInspector]
	public Vector3 DestPos;
	[HideInInspector]
	public Vector3 MoveOffset;
	[HideInInspector]
	public bool IsOffsetFromManualSpacing = false;
	[HideInInspector]
	public bool DuringMovement = false;
	[HideInInspector]
	public CYETileController StartTileUnderPerson;
	[HideInInspector]
	public CYETileController TileUnderPerson;
	[HideInInspector]
	public bool HaveTileUnderPerson = false;
	[HideInInspector]
	public Vector3 TileUnderPersonPosBeforeKill;
	[HideInInspector]
	public Vector2 KillFromSide;
	[HideInInspector]
	public bool InCombat = false;
	[HideInInspector]
	public bool InDistantCombat = false;
	[HideInInspector]
	public bool InRegeneration = false;
	[HideInInspector]
	public bool HasTarget = false;
	/// <summary>
	/// Tick only increments it. HasTarget is dropped once it passes 2, so a target lasts two Ticks
	/// unless the counter is reset elsewhere.
	/// </summary>
	[HideInInspector]
	public int TickToResetTarget = 0;
	/// <summary>
	/// Lowers the visual part by this value times DrowningDepth; for example, 1 gives 0.2 units
	/// down.
	/// </summary>
	[HideInInspector]
	public float DrowningDelta = 0f;
	[HideInInspector]
	public Vector3 AdditionalOffsetPos;
	[HideInInspector]
	public SpriteRenderer AnimPersonRender;
	[HideInInspector]
	public CYESpriteSorter MySorter;
	[HideInInspector]
	public float DefaultAddZToSorting = 0f;
	[HideInInspector]
	public bool HaveBloodSourceObject = false;
	/// <summary>
	/// A per-frame target. LateUpdatePerson eases toward it and then resets it to 0, so darkening
	/// lasts only while it is set every frame.
	/// </summary>
	[HideInInspector]
	public float DestPersonBlackout = 0f;

	private const float DrowningDepth = 0.2f;
	/// <summary>
	/// Shared by all persons, oldest death first. It is used to evict corpses beyond the configured
	/// maximum.
	/// </summary>
	private static LinkedList<CYESquadPersonController> Corpses = new LinkedList<CYESquadPersonController>();

	private LinkedListNode<CYESquadPersonController> MyNode;
	private LinkedListNode<CYESquadPersonController> MyCorpseNode;
	private CYE_PLAYER Player = CYE_PLAYER.NONE;
	private bool WasPlayerSet = false;
	private Animator MyAnimator;

	private float TimeToMove = 0f;
	private float TimeOfMove = 0f;
	private float BeginSpeed = 1f;
	private float Acceleration = 0f;
	private Vector3 MoveDir = Vector3.zero;
	private float MovementSpeedMultiplier = 1f;
	private bool ReturnToSquadAfterMove = false;

	private bool InDig = false;
	private bool IsExhausted = false;
	private bool IsSleeping = false;
	private bool IsDie = false;
	private float DieTimer = 0f;
	private float KickbackDistance = 0f;
	private const float KickbackTime = 0.3f;

	/// <summary>
	/// Either 1 or -1; it multiplies the visual part's x scale to mirror it.
	/// </summary>
	private float FacingX = 1f;
	private bool ForcedLookAt = false;
	private Vector2 LookAtDir = Vector2.zero;
	private Vector3 TargetDir = Vector3.zero;

	private Color OriginalColor = Color.white;
	private Color DefaultColor = Color.white;
	private bool HighlightThisFrame = false;
	private float HighlightValue = 0f;
	private float CurrentPersonBlackout = 0f;

	private Vector3 DefaultVisualLocalPosition = Vector3.zero;
	private Vector3 DefaultVisualLocalScale = Vector3.one;
	private float DefaultAnimLocalY = 0f;
	private Vector3 DefaultShadowScale = Vector3.one;

	public LinkedListNode<CYESquadPersonController> LLNode
	{
		get
		{
			// The node is made lazily and remade if it ever holds another value.
			if (MyNode == null || MyNode.Value != this)
			{
				MyNode = new LinkedListNode<CYESquadPersonController>(this);
			}
			return MyNode;
		}
	}

	void Awake()
	{
		// Without assigned references, the child named "Shadow" and the first child sprite other
		// than the root and the shadow are used.
		if (!ShadowUnderPersonRenderer)
		{
			Transform shadow = transform.Find("Shadow");
			if (shadow)
			{
				ShadowUnderPersonRenderer = shadow.GetComponent<SpriteRenderer>();
			}
		}
		if (ShadowUnderPersonRenderer)
		{
			DefaultShadowScale = ShadowUnderPersonRenderer.transform.localScale;
		}
		if (!AnimPersonObject)
		{
			SpriteRenderer[] renderers = GetComponentsInChildren<SpriteRenderer>();
			for (int i = 0; i < renderers.Length; i++)
			{
				if (renderers[i] && renderers[i].gameObject != gameObject && renderers[i] != ShadowUnderPersonRenderer)
				{
					AnimPersonObject = renderers[i].gameObject;
					break;
				}
			}
		}
		if (!VisualPersonObject && AnimPersonObject)
		{
			Transform p = AnimPersonObject.transform.parent;
			// The visual part is the animated part's parent, unless that parent is the root; then
			// it is the animated part itself.
			VisualPersonObject = (p && p != transform) ? p.gameObject : AnimPersonObject;
		}
		if (AnimPersonObject)
		{
			AnimPersonRender = AnimPersonObject.GetComponent<SpriteRenderer>();
			DefaultAnimLocalY = AnimPersonObject.transform.localPosition.y;
		}
		if (VisualPersonObject)
		{
			DefaultVisualLocalPosition = VisualPersonObject.transform.localPosition;
			DefaultVisualLocalScale = VisualPersonObject.transform.localScale;
		}
		HaveBloodSourceObject = BloodSourceObject != null;

		MyAnimator = GetComponentInChildren<Animator>();
		MySorter = AnimPersonObject ? AnimPersonObject.GetComponent<CYESpriteSorter>() : null;
		if (!MySorter)
		{
			MySorter = GetComponentInChildren<CYESpriteSorter>();
		}
		if (MySorter)
		{
			MySorter.SetIsSquad(this);
			DefaultAddZToSorting = MySorter.AddZToSorting;
		}

		if (AnimPersonRender)
		{
			OriginalColor = DefaultColor = AnimPersonRender.color;
		}

		if (CYEMainConfig.Get())
		{
			HPFracture = CYEMainConfig.Get().GameplaySettings.DefaultHPFracture;
		}

		StartPos = CurrentPos = DestPos = transform.position;
		MoveOffset = GetDefaultOffset();

		if (CYEWorldController.Get())
		{
			CYEWorldController.Get().AllPersons.Add(this);
		}

		// the squad drives a living person; a dead one runs on its own
		enabled = false;
	}

	void OnDestroy()
	{
		// An evicted corpse has already left the list, so removal happens only while the node is
		// still in it. LinkedList.Remove throws for a node of another list.
		if (MyCorpseNode != null && MyCorpseNode.List == Corpses)
		{
			Corpses.Remove(MyCorpseNode);
		}
		if (CYEWorldController.Get())
		{
			CYEWorldController.Get().AllPersons.Remove(this);
		}
	}

	void Update()
	{
		UpdatePerson();
	}

	void LateUpdate()
	{
		LateUpdatePerson();
	}

	#region Movement

	public void SetMovementSpeedMultiplier(float newSpeedMult)
	{
		MovementSpeedMultiplier = newSpeedMult;
	}

	public void BeginMove(Vector3 destination, float movementCooldownMult, float beginSpeedMult, float endSpeedMult, bool withOffset)
	{
		// The person stays inactive until Tick sees the walk finished.
		IsActive = false;
		StartMove(destination, movementCooldownMult, beginSpeedMult, endSpeedMult, withOffset, false);
	}

	public void BeginMoveWithoutActivationChange(Vector3 destination, float movementCooldownMult, float beginSpeedMult, float endSpeedMult, bool withOffset, bool returnToSquad)
	{
		// a walk under way keeps its time left, so the person still arrives (and becomes active) when it was due
		float timeLeft = DuringMovement ? Mathf.Max(TimeToMove - TimeOfMove, 0f) : -1f;
		StartMove(destination, movementCooldownMult, beginSpeedMult, endSpeedMult, withOffset, returnToSquad);
		// For example, with 1.5 s left of the old walk and a new walk computed at 3 s, the new
		// walk is cut to 1.5 s and its acceleration recomputed. A shorter new walk keeps its own
		// time.
		if (timeLeft >= 0f && timeLeft < TimeToMove)
		{
			TimeToMove = timeLeft;
			Acceleration = (TimeToMove > 0f) ? (Mathf.Max(endSpeedMult, 0.01f) - BeginSpeed) / TimeToMove : 0f;
		}
	}

	private void StartMove(Vector3 destination, float movementCooldownMult, float beginSpeedMult, float endSpeedMult, bool withOffset, bool returnToSquad)
	{
		StartPos = CurrentPos = transform.position;
		DestPos = destination;
		if (withOffset)
		{
			DestPos += MoveOffset;
		}

		// A unit vector, or zero when start and destination coincide.
		MoveDir = DestPos - StartPos;
		float moveDistance = MoveDir.magnitude;
		if (moveDistance > 0f)
		{
			MoveDir /= moveDistance;
		}

		BeginSpeed = Mathf.Max(beginSpeedMult, 0.01f);
		float endSpeed = Mathf.Max(endSpeedMult, 0.01f);
		// Duration grows with distance; for example, a multiplier of 0.5 over 4 units gives 2 s. A
		// zero distance gives 0 s, so the next Tick ends the walk.
		TimeToMove = Mathf.Max(movementCooldownMult, 0f) * moveDistance;
		Acceleration = (TimeToMove > 0f) ? (endSpeed - BeginSpeed) / TimeToMove : 0f;
		TimeOfMove = 0f;
		ReturnToSquadAfterMove = returnToSquad;
		StartTileUnderPerson = GetTileAt(StartPos);

		// Already walking persons keep their Walk animation without setting it again.
		if (!DuringMovement)
		{
			DuringMovement = true;
			SetAnimBool("Walk", true);
		}
	}

	private void FinishMove()
	{
		transform.position = CurrentPos = DestPos;
		DuringMovement = false;
		SetAnimBool("Walk", false);

		// The follow-up walk to the squad uses plain multipliers and the person's offset.
		if (ReturnToSquadAfterMove && MySquad)
		{
			ReturnToSquadAfterMove = false;
			StartMove(MySquad.transform.position, 1f, 1f, 1f, true, false);
		}
	}

	/// <summary>
	/// Logic step of a frame: walking, becoming active when the walk is over, targets, the tile under the person.
	/// </summary>
	public void Tick()
	{
		if (IsDie)
		{
			return;
		}

		TickToResetTarget++;
		if (TickToResetTarget > 2)
		{
			HasTarget = false;
		}

		if (DuringMovement)
		{
			// MovementSpeedMultiplier speeds up or slows down the walk's clock, not its distance.
			TimeOfMove += Time.deltaTime * MovementSpeedMultiplier;
			if (TimeOfMove >= TimeToMove)
			{
				FinishMove();
			}
			else
			{
				// The share of the path comes from s = v0·t + a·t²/2, normalised by the full way.
				// For example, with begin 1, end 3 and T = 2, a is 1, the full way is 4, and at t
				// = 1 the way is 1.5, so the person is 37.5% along.
				float fullWay = BeginSpeed * TimeToMove + 0.5f * Acceleration * TimeToMove * TimeToMove;
				float way = BeginSpeed * TimeOfMove + 0.5f * Acceleration * TimeOfMove * TimeOfMove;
				float part = (fullWay > 0f) ? Mathf.Clamp01(way / fullWay) : 1f;
				CurrentPos = Vector3.Lerp(StartPos, DestPos, part);
				transform.position = CurrentPos;
			}
		}

		// This also activates a person whose walk ended this Tick.
		if (!DuringMovement && !IsActive)
		{
			IsActive = true;
		}

		UpdateTileUnderPerson();
	}

	public void TeleportToTile(CYETileController tile)
	{
		if (!tile)
		{
			return;
		}

		Vector3 pos = tile.transform.position + MoveOffset;
		// Only x and y come from the tile; the depth z is kept.
		pos.z = transform.position.z;
		transform.position = StartPos = CurrentPos = DestPos = pos;
		ReturnToSquadAfterMove = false;
		if (DuringMovement)
		{
			DuringMovement = false;
			SetAnimBool("Walk", false);
		}
		UpdateTileUnderPerson();
	}

	/// <summary>
	/// Chooses the person's place on the tile: inside the given area, or the default spacing when the area is empty.
	/// </summary>
	public void ResetOffset(Vector3 center, float xMin, float xMax, float yMin, float yMax)
	{
		// The area counts as empty only when both ranges collapse. For example, (0, 0, 0, 0) uses
		// the default spacing, while a collapsed x range with an open y range does not.
		IsOffsetFromManualSpacing = xMin != xMax || yMin != yMax;

		Vector3 offset;
		if (IsOffsetFromManualSpacing)
		{
			offset = new Vector3(Random.Range(xMin, xMax), Random.Range(yMin, yMax), 0f);
		}
		else
		{
			offset = GetDefaultOffset();
		}

		CYETileController tile = GetTileAt(center);
		if (tile)
		{
			Vector3 tilePos = tile.transform.position;
			// Keeps the person within 0.45 of the tile's middle. For example, a tile at x 2 with
			// centre 2 and offset 0.6 gives an offset of 0.45.
			offset.x = Mathf.Clamp(center.x + offset.x, tilePos.x - 0.45f, tilePos.x + 0.45f) - center.x;
			offset.y = Mathf.Clamp(center.y + offset.y, tilePos.y - 0.45f, tilePos.y + 0.45f) - center.y;
		}
		MoveOffset = offset;
	}

	// a place around the tile's middle, by the person's spacing
	private Vector3 GetDefaultOffset()
	{
		float spacing = PersonSpacingRatio;
		if (CYEMainConfig.Get())
		{
			spacing *= CYEMainConfig.Get().GraphicsSettings.PeopleScale;
		}
		// For example, a ratio of 1 and a PeopleScale of 1.5 give an offset within ±0.45 on each
		// axis.
		return new Vector3(Random.Range(-0.3f, 0.3f) * spacing, Random.Range(-0.3f, 0.3f) * spacing, 0f);
	}

	/// <summary>
	/// A new place on the squad's tile (inside the area, or the default spacing for an empty area) and a walk to it.
	/// </summary>
	public void UpdateMyPosition(float xMin, float xMax, float yMin, float yMax)
	{
		// Without a squad, the centre is recovered by taking the old offset off the current
		// position.
		Vector3 center = MySquad ? MySquad.transform.position : transform.position - MoveOffset;
		ResetOffset(center, xMin, xMax, yMin, yMax);
		StartMove(center, 1f, 1f, 1f, true, false);
	}

	/// <summary>
	/// Takes over the state of a person of another squad type it stands in for.
	/// </summary>
	public void Replace(CYESquadPersonController other)
	{
		if (!other)
		{
			return;
		}

		transform.position = other.transform.position;
		StartPos = other.StartPos;
		CurrentPos = other.CurrentPos;
		DestPos = other.DestPos;
		MoveOffset = other.MoveOffset;
		IsOffsetFromManualSpacing = other.IsOffsetFromManualSpacing;
		HPFracture = other.HPFracture;
		IsActive = other.IsActive;
		IsNewPerson = other.IsNewPerson;
		// Capped so the replacement never starts beyond full size.
		BornTime = Mathf.Min(other.BornTime, MaxBornTime);

		TimeToMove = other.TimeToMove;
		TimeOfMove = other.TimeOfMove;
		BeginSpeed = other.BeginSpeed;
		Acceleration = other.Acceleration;
		MoveDir = other.MoveDir;
		MovementSpeedMultiplier = other.MovementSpeedMultiplier;
		ReturnToSquadAfterMove = other.ReturnToSquadAfterMove;
		DuringMovement = other.DuringMovement;
		// The Walk animation is synced to the copied movement state.
		SetAnimBool("Walk", DuringMovement);

		StartTileUnderPerson = other.StartTileUnderPerson;
		TileUnderPerson = other.TileUnderPerson;
		HaveTileUnderPerson = other.HaveTileUnderPerson;
		FacingX = other.FacingX;

		SetCombat(other.InCombat);
		SetDig(other.InDig);
		SetDistantCombat(other.InDistantCombat);
		// The side is copied only when the other person had one set.
		if (other.WasPlayerSet)
		{
			SetPlayer(other.Player);
		}
	}

	private CYETileController GetTileAt(Vector3 position)
	{
		if (CYEWorldController.Get())
		{
			return CYEWorldController.Get().GetTileControllerAt(position);
		}
		return null;
	}

	private void UpdateTileUnderPerson()
	{
		TileUnderPerson = GetTileAt(transform.position);
		HaveTileUnderPerson = TileUnderPerson != null;
	}

	#endregion Movement

	#region States

	public void SetPlayer(CYE_PLAYER newPlayer)
	{
		// Repeated calls are ignored, but the first call always broadcasts, even for NONE.
		if (WasPlayerSet && Player == newPlayer)
		{
			return;
		}
		Player = newPlayer;
		WasPlayerSet = true;

		foreach (Transform child in transform)
		{
			// The message is sent to each child's subtree, not to the root object.
			child.gameObject.BroadcastMessage("SetPlayer", newPlayer, SendMessageOptions.DontRequireReceiver);
		}
	}

	public void SetCombat(bool value)
	{
		InCombat = value;
		SetAnimBool("Combat", value);
	}

	public void SetDig(bool value)
	{
		InDig = value;
		SetAnimBool("Dig", value);
	}

	public void SetDistantCombat(bool value)
	{
		InDistantCombat = value;
		SetAnimBool("DistantCombat", value);
	}

	public void SetExhausted(bool value)
	{
		IsExhausted = value;
		SetAnimBool("Exhausted", value);
	}

	public void SetSleep(bool value)
	{
		IsSleeping = value;
		SetAnimBool("Sleep", value);
	}

	public void TriggerWakeUp()
	{
		if (IsSleeping)
		{
			SetSleep(false);
		}
		SetAnimTrigger("WakeUp");
	}

	public void TriggerFunnyIdle()
	{
		// Plays only while the person is fully idle.
		if (!IsDie && !DuringMovement && !InCombat && !InDistantCombat && !InDig && !IsExhausted && !IsSleeping)
		{
			SetAnimTrigger("FunnyIdle");
		}
	}

	public void SetLookAtDir(bool lookAt, float x, float y, bool force = false)
	{
		LookAtDir = new Vector2(x, y);
		// The force flag acts the same as lookAt; UpdatePerson uses only the x of the direction.
		ForcedLookAt = lookAt || force;
	}

	public void SetDir(Vector3 dir)
	{
		TargetDir = dir;
	}

	public void NotifyHighlight(float value)
	{
		// The flag lasts one frame; LateUpdatePerson uses it and then clears it.
		HighlightThisFrame = true;
		HighlightValue = Mathf.Clamp01(value);
	}

	public void SetDefaultPersonColor(Color newColor)
	{
		DefaultColor = newColor;
		UpdateColor();
	}

	public void ResetDefaultPersonColor()
	{
		SetDefaultPersonColor(OriginalColor);
	}

	private void SetAnimBool(string name, bool value)
	{
		if (MyAnimator)
		{
			MyAnimator.SetBool(name, value);
		}
	}

	private void SetAnimTrigger(string name)
	{
		if (MyAnimator)
		{
			MyAnimator.SetTrigger(name);
		}
	}

	#endregion States

	#region Death

	public void SetIsDie(bool isDie, bool anotherDieAnimation = false, bool byBossHit = false)
	{
		// Repeated calls with the same value do nothing.
		if (IsDie == isDie)
		{
			return;
		}
		IsDie = isDie;
		if (!isDie)
		{
			// Reviving only leaves the corpse list and hands control back to the squad; the state
			// cleared below is not restored.
			if (MyCorpseNode != null && MyCorpseNode.List == Corpses)
			{
				Corpses.Remove(MyCorpseNode);
			}
			enabled = false;
			return;
		}

		IsActive = false;
		DuringMovement = false;
		ReturnToSquadAfterMove = false;
		InCombat = InDistantCombat = InDig = false;
		// Detaches the person from its squad, so the return walks and combat facing no longer
		// refer to it.
		MySquad = null;
		DieTimer = 0f;
		// Keeps the tile sprite position, so the corpse holds its height after death.
		if (HaveTileUnderPerson && TileUnderPerson)
		{
			TileUnderPersonPosBeforeKill = TileUnderPerson.SpriteLocalPosition;
		}

		CYEGraphicsSettings graphics = CYEMainConfig.Get() ? CYEMainConfig.Get().GraphicsSettings : null;
		if (graphics != null)
		{
			// Kills not from a boss kick back only a tenth of the rolled distance.
			KickbackDistance = Random.Range(graphics.MinKickbackDieDistance, graphics.MaxKickbackDieDistance) * (byBossHit ? 1f : 0.1f);
		}

		SetAnimBool("Walk", false);
		SetAnimBool("Combat", false);
		if (byBossHit)
		{
			SetAnimTrigger("DieByBoss");
		}
		else if (anotherDieAnimation)
		{
			SetAnimTrigger("Die2");
		}
		else
		{
			SetAnimTrigger("Die");
		}

		// the corpse stays; the oldest corpses go when there are too many
		MyCorpseNode = new LinkedListNode<CYESquadPersonController>(this);
		Corpses.AddLast(MyCorpseNode);
		// Without a config the cap is 100, and it is never below 1. For example, with a cap of 3,
		// the fourth death destroys the oldest corpse.
		float maxCorpses = (graphics != null) ? graphics.MaxPersonCorpsesOnScene : 100f;
		while (Corpses.Count > Mathf.Max(maxCorpses, 1f))
		{
			CYESquadPersonController oldest = Corpses.First.Value;
			Corpses.RemoveFirst();
			if (oldest)
			{
				Destroy(oldest.gameObject);
			}
		}

		// Enabled so Unity's own Update and LateUpdate now drive the corpse.
		enabled = true;
	}

	public void RefreshScale()
	{
		if (!VisualPersonObject)
		{
			return;
		}
		// For example, a BornTime of 0.15 out of 0.3 gives half size; FacingX mirrors the x axis.
		float born = (MaxBornTime > 0f) ? Mathf.Clamp01(BornTime / MaxBornTime) : 1f;
		VisualPersonObject.transform.localScale = new Vector3(DefaultVisualLocalScale.x * born * FacingX, DefaultVisualLocalScale.y * born, DefaultVisualLocalScale.z);
	}

	public void CreateBloodSplash(Vector2 position, float dirX, float dirY)
	{
		if (!CYEMainConfig.Get() || !CYEMainConfig.Get().GraphicsSettings.BloodSplashPrefab)
		{
			return;
		}
		GameObject splash = Instantiate(CYEMainConfig.Get().GraphicsSettings.BloodSplashPrefab, new Vector3(position.x, position.y, transform.position.z), Quaternion.identity) as GameObject;
		// The splash is mirrored for blows toward negative x.
		if (splash && dirX < 0f)
		{
			Vector3 s = splash.transform.localScale;
			splash.transform.localScale = new Vector3(-s.x, s.y, s.z);
		}
	}

	private void UpdateDie()
	{
		float dt = Time.deltaTime;
		float prevTimer = DieTimer;
		DieTimer += dt;

		// kicked back, away from the side the blow came from
		if (prevTimer < KickbackTime && KickbackDistance > 0f && KillFromSide.x != 0f && Mathf.Abs(KillFromSide.x) < 100f)
		{
			// Each frame moves its share of KickbackTime, so the steps add up to exactly
			// KickbackDistance. The push goes against the sign of KillFromSide.x.
			float step = (Mathf.Min(DieTimer, KickbackTime) - prevTimer) / KickbackTime;
			transform.position += new Vector3(-Mathf.Sign(KillFromSide.x) * KickbackDistance * step, 0f, 0f);
			CurrentPos = DestPos = transform.position;
		}

		if (CYEMainConfig.Get())
		{
			float lifeTime = CYEMainConfig.Get().GraphicsSettings.TimeToDestroyPersonAfterDie;
			// A lifetime of zero or less keeps the corpse until the corpse cap evicts it.
			if (lifeTime > 0f && DieTimer >= lifeTime)
			{
				Destroy(gameObject);
			}
		}
	}

	#endregion Death

	#region Visual update

	/// <summary>
	/// Per-frame update of what the person shows: growing in after birth, its facing, or its death.
	/// </summary>
	public void UpdatePerson()
	{
		if (IsDie)
		{
			UpdateDie();
			return;
		}

		if (BornTime < MaxBornTime)
		{
			BornTime = Mathf.Min(MaxBornTime, BornTime + Time.deltaTime);
		}

		// Facing priority runs from a forced look direction, to the target, to the walk direction,
		// to the squad's centre during combat. With none of these, the facing is kept.
		if (ForcedLookAt && LookAtDir.x != 0f)
		{
			FacingX = Mathf.Sign(LookAtDir.x);
		}
		else if (HasTarget && Mathf.Abs(TargetDir.x) > 0.01f)
		{
			FacingX = Mathf.Sign(TargetDir.x);
		}
		else if (DuringMovement && Mathf.Abs(MoveDir.x) > 0.01f)
		{
			FacingX = Mathf.Sign(MoveDir.x);
		}
		else if (InCombat && MySquad)
		{
			float toCenter = MySquad.transform.position.x - transform.position.x;
			if (Mathf.Abs(toCenter) > 0.01f)
			{
				FacingX = Mathf.Sign(toCenter);
			}
		}
	}

	public void LateUpdatePerson()
	{
		if (IsDie)
		{
			// A dead person faces the side the blow came from, under the same checks as the
			// kickback.
			FacingX = (KillFromSide.x != 0f && Mathf.Abs(KillFromSide.x) < 100f) ? Mathf.Sign(KillFromSide.x) : FacingX;
		}
		UpdateVisualPersonObject(true, IsDie);
		RefreshScale();
		UpdateShadow();
		// The extra offset lasts one frame and must be set again before the next LateUpdatePerson.
		AdditionalOffsetPos = Vector3.zero;

		// Eases at a rate of 10 per second; for example, a dt of 0.02 closes 20% of the gap.
		CurrentPersonBlackout = Mathf.Lerp(CurrentPersonBlackout, DestPersonBlackout, Mathf.Clamp01(Time.deltaTime * 10f));
		DestPersonBlackout = 0f;
		UpdateColor();
		HighlightThisFrame = false;
	}

	/// <summary>
	/// The sprite's color: the default one, darkened on an unachievable tile, blinking while the squad is selected.
	/// </summary>
	private void UpdateColor()
	{
		if (!AnimPersonRender)
		{
			return;
		}
		// For example, a blackout of 0.25 leaves 75% of each RGB channel, with alpha unchanged.
		float light = 1f - Mathf.Clamp01(CurrentPersonBlackout);
		Color color = new Color(DefaultColor.r * light, DefaultColor.g * light, DefaultColor.b * light, DefaultColor.a);
		if (HighlightThisFrame && CYEMainConfig.Get() && CYEMainConfig.Get().InputSettings.BlinkingSelectedSquad)
		{
			// At full highlight the color is mixed halfway toward the configured selection color.
			color = Color.Lerp(color, CYEMainConfig.Get().InputSettings.ColorMixSelectedSquad, 0.5f * HighlightValue);
		}
		if (AnimPersonRender.color != color)
		{
			AnimPersonRender.color = color;
		}
	}

	/// <summary>
	/// Places the visual part at the height of the tile sprite under the person (or the one kept at its death).
	/// </summary>
	public void UpdateVisualPersonObject(bool smooth, bool useTilePosBeforeKill)
	{
		// Skipped when the visual part is the root, since moving it would move the whole person.
		if (!VisualPersonObject || VisualPersonObject == gameObject)
		{
			return;
		}

		float tileY = 0f;
		if (useTilePosBeforeKill)
		{
			tileY = TileUnderPersonPosBeforeKill.y;
		}
		else if (HaveTileUnderPerson && TileUnderPerson)
		{
			tileY = TileUnderPerson.SpriteLocalPosition.y;
			// Remembers the last tile position, which is used once the person dies.
			TileUnderPersonPosBeforeKill = TileUnderPerson.SpriteLocalPosition;
		}

		Vector3 target = DefaultVisualLocalPosition + AdditionalOffsetPos + new Vector3(0f, tileY - DrowningDelta * DrowningDepth, 0f);
		if (smooth)
		{
			// Eases toward the target at a rate of 15 per second.
			VisualPersonObject.transform.localPosition = Vector3.Lerp(VisualPersonObject.transform.localPosition, target, Mathf.Clamp01(Time.deltaTime * 15f));
		}
		else
		{
			VisualPersonObject.transform.localPosition = target;
		}
	}

	/// <summary>
	/// Keeps the shadow on the ground under the person, smaller while the animated part is lifted.
	/// </summary>
	public void UpdateShadow()
	{
		if (!ShadowUnderPersonRenderer)
		{
			return;
		}

		Transform shadow = ShadowUnderPersonRenderer.transform;
		Vector3 ground = VisualPersonObject ? VisualPersonObject.transform.position : transform.position;
		// Only x and y follow the person; the shadow keeps its own depth.
		shadow.position = new Vector3(ground.x, ground.y, shadow.position.z);

		float lift = AnimPersonObject ? AnimPersonObject.transform.localPosition.y - DefaultAnimLocalY : 0f;
		// For example, a lift of 0.4 gives a scale of 0.8; the scale stays between 0.3 and 1, so a
		// lowered body keeps full size.
		float scale = Mathf.Clamp(1f - lift * 0.5f, 0.3f, 1f);
		shadow.localScale = DefaultShadowScale * scale;
	}

	#endregion Visual update
}
