/*
 * Keeps a linked list of tile controllers and calls each one's UpdateTile and LateUpdateTile every
 * frame. Get returns the most recently awakened manager, or null once it is destroyed.
 */
using UnityEngine;
using System.Collections.Generic;

public class CYETilesManager : MonoBehaviour
{
    private static CYETilesManager m_Instance;

    [HideInInspector]
    public LinkedList<CYETileController> TileControllers = new LinkedList<CYETileController>();

    public static CYETilesManager Get()
    {
        return m_Instance;
    }

    void Awake()
    {
        m_Instance = this;
    }

    void OnDestroy()
    {
        if (m_Instance == this)
            m_Instance = null;
    }

    void Update()
    {
        // Next is read before the call, so a tile that removes its own node during its update does
        // not break the walk.
        LinkedListNode<CYETileController> node = TileControllers.First;
        while (node != null)
        {
            LinkedListNode<CYETileController> next = node.Next;
            if (node.Value)
                node.Value.UpdateTile();
            node = next;
        }
    }

    void LateUpdate()
    {
        LinkedListNode<CYETileController> node = TileControllers.First;
        while (node != null)
        {
            LinkedListNode<CYETileController> next = node.Next;
            if (node.Value)
                node.Value.LateUpdateTile();
            node = next;
        }
    }

    public void AddTileController(LinkedListNode<CYETileController> node)
    {
        // A node already in a list is skipped, since LinkedList refuses to add such a node.
        if (node.List == null)
            TileControllers.AddLast(node);
    }

    public void RemoveTileController(LinkedListNode<CYETileController> node)
    {
        // Only a node in this list is removed; any other node is ignored.
        if (node.List == TileControllers)
            TileControllers.Remove(node);
    }
}
