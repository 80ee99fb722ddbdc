/*
 * Sets a Canvas's sorting order from its world position every frame, so objects lower on screen
 * draw on top.
 */
using UnityEngine;

//USED FOR LIFEBARS AND OTHERS
public class CYECanvasSorter : MonoBehaviour
{
    Canvas Rend;

    public float AddZToSorting;

    public void RefreshForEditor()
    {
        Awake();
        Start();
        Update();
    }

    void Awake()
    {
        Rend = gameObject.GetComponent<Canvas>();
        if (Rend)
        {
            // For example, y 2.5, x 3 and AddZToSorting 0 give -2500 - 1000000 = -1002500, and
            // then -3 gives -1002503.
            Rend.sortingOrder = -(int)((transform.position.y + AddZToSorting) * 1000f) - 1000000;
            Rend.sortingOrder += -(int)transform.position.x;
        }
    }

    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        if (Rend)
        {
            Rend.sortingOrder = -(int)((transform.position.y + AddZToSorting) * 1000f) - 1000000;
            Rend.sortingOrder += -(int)transform.position.x;
        }
        else
        {
            Awake();
        }
    }

    void OnDrawGizmos()
    {
    }

}
