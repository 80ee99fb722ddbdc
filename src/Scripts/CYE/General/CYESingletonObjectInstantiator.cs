/*
 * In Awake, instantiates the prefab unless RequiredType names a type that already has an instance
 * in the scene; an empty RequiredType always instantiates.
 */
using UnityEngine;

public class CYESingletonObjectInstantiator : MonoBehaviour
{
	public GameObject ObjectPrefab;
	public string RequiredType = string.Empty;

	//---------------------------------------------------------------------------------------
	void Awake()
	{
		if(ObjectPrefab)
		{
			if(RequiredType.Length > 0)
			{
				// If the name does not resolve to a type, nothing is spawned at all.
				System.Type Type = System.Type.GetType(RequiredType);
				if(Type != null)
				{
					Object ExistObject = FindObjectOfType(Type);
					if(ExistObject)
						Debug.Log("CYESingletonObjectInstantiator: " + ExistObject + " is already exist");
					else Instantiate(ObjectPrefab);
				}
			}
			else Instantiate(ObjectPrefab);
		}
	}
}
