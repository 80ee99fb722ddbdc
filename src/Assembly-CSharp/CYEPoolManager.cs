/*
 * Keeps reusable pools of three kinds of scene objects: squad flags, line drawers and clickable
 * meshes. Get looks for an existing instance in the scene first. If there is none and a world
 * controller exists, it finds or creates a GameObject named CYEPOOLMANAGER from a Resources
 * prefab. Awake fills each pool with CountOnAwake objects. Pull takes an object from the back of
 * the matching list and activates it, creating a new one when nothing suits. Push deactivates an
 * object, parents it under the pool and appends it, so callers own an object until they push it
 * back.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Random = UnityEngine.Random;

public class CYEPoolManager : MonoBehaviour {

	/// <summary>
	/// Number of objects of each type created in Awake; with 3 and three types, nine objects are
	/// built.
	/// </summary>
	public int CountOnAwake = 3;
	/// <summary>
	/// Loaded from Resources only when Get has to spawn the pool itself.
	/// </summary>
	private static GameObject Prefab = null;

	public enum ObjectType
	{
		SQUAD_FLAG,
		SQUAD_LINE_DRAWER,
		SQUAD_CLICKABLE_MESH,
		/// <summary>
		/// COUNT is not a real type but the loop bound in Awake, so new types go before it and need
		/// cases in Push, Pull and CreateNewObject.
		/// </summary>
		COUNT
	}

	public List<GameObject> SquadFlags = new List<GameObject>();
	public List<GameObject> SquadLineDrawers = new List<GameObject>();
	public List<GameObject> SquadClickableMeshes = new List<GameObject>();

	static CYEPoolManager m_Instance;

	bool WasFirstLateUpdate;

	public static CYEPoolManager Get()
	{
		if (!m_Instance)
		{
			m_Instance = (CYEPoolManager)FindObjectOfType(typeof(CYEPoolManager));
			if (m_Instance) return m_Instance;
			
			// The spawn path runs only while a world controller exists, so elsewhere Get can
			// return null.
			if (CYEWorldController.Get() && !m_Instance)
			{
				// An object with this exact name is reused before loading, and a new copy is
				// renamed to match so later lookups find it instead of a "(Clone)" name.
				GameObject Obj = GameObject.Find("CYEPOOLMANAGER");
				if (!Obj)
				{
					Prefab = Resources.Load("CYEPOOLMANAGER") as GameObject;
					if (Prefab)
					{
						Obj = (GameObject)Instantiate(Prefab);
						Obj.name = "CYEPOOLMANAGER";
					}
				}
				// If neither an object nor the prefab is found, m_Instance stays null and the next
				// Get call searches again.
				if (Obj) m_Instance = Obj.GetComponent<CYEPoolManager>();

			}
		}
		return m_Instance;
	}

	void Awake()
    {
		for (int i = 0; i < CountOnAwake; ++i)
		{
			for (int ObjTypeIndex = 0; ObjTypeIndex < (int)ObjectType.COUNT; ++ObjTypeIndex)
			{
				// Prewarmed objects are created for PLAYER1, so line drawers start from the
				// non-PLAYER2 prefab.
				GameObject Obj = CreateNewObject((ObjectType)ObjTypeIndex, CYE_PLAYER.PLAYER1);
				if (Obj) Push(Obj, (ObjectType)ObjTypeIndex);
			}
		}
    }

	public void Push(GameObject obj, ObjectType type)
	
	{
		// Deactivating hides the object while it waits in the pool; Pull reactivates it.
		if (obj.GetActive()) obj.SetActive(false);
		obj.transform.parent = transform;
		
		switch (type)
		{
			case ObjectType.SQUAD_FLAG:
				// Removes "Input" from a flag's name, e.g. "FlagInput" becomes "Flag".
				if (obj.name.Contains("Input"))
				{
					obj.name = obj.name.Replace("Input", string.Empty);
				}
				SquadFlags.Add(obj);
				break;
			case ObjectType.SQUAD_LINE_DRAWER:
				SquadLineDrawers.Add(obj);
				break;
			case ObjectType.SQUAD_CLICKABLE_MESH:
				SquadClickableMeshes.Add(obj);
				break;
			// A type with no pool list, such as COUNT, is destroyed instead of stored.
			default:
				Destroy(obj);
				break;
		}

	}

	/// <summary>
	/// Returns an active object of the given type, reused when possible; for_player only affects
	/// line drawers and defaults to MAX.
	/// </summary>
	public GameObject Pull(ObjectType type, CYE_PLAYER for_player = CYE_PLAYER.MAX)
	{
		GameObject Obj = null;

		switch (type)
		{
			case ObjectType.SQUAD_FLAG:
				if (SquadFlags.Count > 0)
				{
					// Taking from the end avoids shifting the list; Reset on the flag controller
					// prepares the flag for reuse.
					Obj = SquadFlags[SquadFlags.Count - 1];
					SquadFlags.RemoveAt(SquadFlags.Count - 1);
					Obj.GetComponent<CYEFlagController>().Reset();
				}
				break;

			case ObjectType.SQUAD_LINE_DRAWER:
				if (SquadLineDrawers.Count > 0)
				{
					// Scans from the back for a drawer that matches the player: a PLAYER2 request
					// needs Player == PLAYER2, and any other request takes a drawer whose Player
					// is not PLAYER2. Null entries and objects without a CYELineDrawer stay in the
					// list.
					for (int i = (SquadLineDrawers.Count - 1); i >= 0; --i)
					{
						bool WasFound = false;
						GameObject this_object = SquadLineDrawers[i];
						if (this_object)
						{
							if (for_player == CYE_PLAYER.PLAYER2)
							{
								CYELineDrawer rendered_ld = this_object.GetComponent<CYELineDrawer>();
								if (rendered_ld) if (rendered_ld.Player == for_player) WasFound = true;
							}
							else
							{
								CYELineDrawer rendered_ld = this_object.GetComponent<CYELineDrawer>();
								if (rendered_ld) if (rendered_ld.Player != CYE_PLAYER.PLAYER2) WasFound = true;
							}
						}
						if (WasFound)
						{
							Obj = this_object;
							SquadLineDrawers.RemoveAt(i);
							break;
						}
					}
				}
				break;

			case ObjectType.SQUAD_CLICKABLE_MESH:
				if (SquadClickableMeshes.Count > 0)
				{
					Obj = SquadClickableMeshes[SquadClickableMeshes.Count - 1];
					SquadClickableMeshes.RemoveAt(SquadClickableMeshes.Count - 1);
				}
				break;

		}
		// An empty list or no match falls through to a fresh instance, so Pull returns null only
		// when creation yields nothing.
		if (!Obj) Obj = CreateNewObject(type, for_player);

		if (Obj)
		{
			if (!Obj.GetActive()) Obj.SetActive(true);
		}

		return Obj;
	}

	/// <summary>
	/// Builds an object without adding it to a pool; the caller decides whether to Push it.
	/// </summary>
	public GameObject CreateNewObject(ObjectType type, CYE_PLAYER for_player = CYE_PLAYER.MAX)
	{
		GameObject Obj = null;
		switch (type)
		{
			
			case ObjectType.SQUAD_FLAG:
				Obj = (GameObject)Instantiate(CYEMainConfig.Get().GameplaySettings.SquadFlagPrefab);
				break;
			
			case ObjectType.SQUAD_LINE_DRAWER:
			{
				// PLAYER2 gets the generic drawer prefab and every other value, including MAX,
				// gets the regular one, matching the split used in Pull.
				if (for_player == CYE_PLAYER.PLAYER2)
				{
					Obj = (GameObject)Instantiate(CYEMainConfig.Get().InputSettings.GeneriaLineDrawerPrefab);
				}
				else
				{
					Obj = (GameObject)Instantiate(CYEMainConfig.Get().InputSettings.LineDrawerPrefab);
				}
				break;
			}
				
			case ObjectType.SQUAD_CLICKABLE_MESH:
				{
					// Clickable meshes are built in code from a tag, a mover and a trigger
					// collider.
					Obj = new GameObject("SquadClickableObject");
					Obj.tag = "SquadClickable";
					Obj.AddComponent<CYESimpleMover>();
					// With a story map controller the collider is a 1x1 box; otherwise it is a
					// circle of radius 0.85.
					if (CYEWorldController.Get() && CYEWorldController.Get().StoryMapController)
					{
						var collider = Obj.AddComponent<BoxCollider2D>();
						collider.size = new Vector2(1.0f, 1.0f);
						collider.isTrigger = true;
					}
					else
					{
						var collider = Obj.AddComponent<CircleCollider2D>();
						collider.radius = 0.85f;
						collider.isTrigger = true;
					}

					break;
				}

			default:
				break;
		}

		return Obj;
	}

	void LateUpdate()
	{
		if (!WasFirstLateUpdate) WasFirstLateUpdate = true;
	}
}
