/*
 * Keeps one manager object alive across scene loads and drives every registered sprite animator
 * once per frame from LateUpdate. Animators register and unregister by passing in their own
 * linked-list nodes. Each LateUpdate walks both lists from tail to head, drops entries whose value
 * is null and calls UpdateAnimation on the rest. Get finds or creates the instance, and creates
 * nothing once the application has started quitting.
 */
using UnityEngine;
using System.Collections.Generic;

public class CYESpriteAnimatorManager : MonoBehaviour
{
   private static CYESpriteAnimatorManager Instance;
   private static GameObject Prefab = null;
   /// <summary>
   /// Set in OnApplicationQuit and cleared in Awake, so Get does not build a new manager during
   /// shutdown.
   /// </summary>
   private static bool WasQuit = false;
   private bool WasFirstLateUpdate = false;

   // The single instance of this class.
   public static CYESpriteAnimatorManager Get()
   {
      if (WasQuit == false && Instance == null)
      {
         Instance = (CYESpriteAnimatorManager)FindObjectOfType(typeof(CYESpriteAnimatorManager));

         if (Instance)
         {
            DontDestroyOnLoad(Instance.gameObject);
            return Instance;
         }

         // A new manager is only looked up by name or built from the prefab when
         // CYEWorldController.Get() returns an object.
         if (CYEWorldController.Get() && Instance == null)
         {
            GameObject go = GameObject.Find("CYESPRITEANIMATORMANAGER");
            if (!go)
            {
               Prefab = Resources.Load("CYESPRITEANIMATORMANAGER") as GameObject;
               if (Prefab)
               {
                  go = (GameObject)Instantiate(Prefab);
                  // Renamed so the GameObject.Find above matches this object on a later call.
                  go.name = "CYESPRITEANIMATORMANAGER";
               }
            }

            if (go)
            {
               DontDestroyOnLoad(go);
               Instance = go.GetComponent<CYESpriteAnimatorManager>();
            }
         }
      }
      return Instance;
   }

   void Awake()
   {
      WasQuit = false;
   }

   void OnApplicationQuit()
   {
      WasQuit = true;
   }

   private LinkedList<CYESpriteAnimator> AllSpriteAnimators = new LinkedList<CYESpriteAnimator>();
   private LinkedList<CYEComplexSpriteAnimator> AllComplexSpriteAnimators = new LinkedList<CYEComplexSpriteAnimator>();

   /// <summary>
   /// The caller owns the node; LinkedList throws if the node already belongs to a list, so an
   /// animator must be removed before it is added again.
   /// </summary>
   public void AddSpriteAnimator(LinkedListNode<CYESpriteAnimator> animator)
   {
      AllSpriteAnimators.AddLast(animator);
   }

   /// <summary>
   /// LinkedList throws if the node is not in this list.
   /// </summary>
   public void RemoveSpriteAnimator(LinkedListNode<CYESpriteAnimator> animator)
   {
      AllSpriteAnimators.Remove(animator);
   }

   public void AddComplexSpriteAnimator(LinkedListNode<CYEComplexSpriteAnimator> animator)
   {
      AllComplexSpriteAnimators.AddLast(animator);
   }

   public void RemoveComplexSpriteAnimator(LinkedListNode<CYEComplexSpriteAnimator> animator)
   {
      AllComplexSpriteAnimators.Remove(animator);
   }

   void LateUpdate()
   {
      // Previous is read before the current node is handled, so removing the current node does not
      // break the walk.
      LinkedListNode<CYESpriteAnimator> curr = AllSpriteAnimators.Last;
      LinkedListNode<CYESpriteAnimator> next = curr;
      while (next != null)
      {
         curr = next;
         next = curr.Previous;
         CYESpriteAnimator currItem = curr.Value;

         // Unity's overloaded null check makes destroyed animators test as null, so they are
         // pruned here.
         if (currItem == null)
         {
            AllSpriteAnimators.Remove(curr);
         }
         else
         {
            currItem.UpdateAnimation();
         }
      }

      LinkedListNode<CYEComplexSpriteAnimator> currComplex = AllComplexSpriteAnimators.Last;
      LinkedListNode<CYEComplexSpriteAnimator> nextComplex = currComplex;
      while (nextComplex != null)
      {
         currComplex = nextComplex;
         nextComplex = currComplex.Previous;
         CYEComplexSpriteAnimator currComplexItem = currComplex.Value;

         if (currComplexItem == null)
         {
            AllComplexSpriteAnimators.Remove(currComplex);
         }
         else
         {
            currComplexItem.UpdateAnimation();
         }
      }

      if (!WasFirstLateUpdate)
      {
         WasFirstLateUpdate = true;
      }
   }
}
