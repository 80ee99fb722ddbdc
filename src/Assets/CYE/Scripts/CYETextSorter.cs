/*
 * Orders a TextMesh by setting offsetZ to AddZToSorting minus its world x. This runs every frame,
 * and also in Awake so the value is set before the first frame.
 */
using UnityEngine;

public class CYETextSorter : MonoBehaviour
{
    private TextMesh Rend;

    public float AddZToSorting = 0.0f;

    public void RefreshForEditor()
    {
        Awake();
        Start();
        Update();
    }

    void Awake()
    {
        Rend = this.gameObject.GetComponent<TextMesh>();

        Update();
    }

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        Rend.offsetZ = AddZToSorting;

        Rend.offsetZ += -this.transform.position.x;
    }

    void OnDrawGizmos()
    {
    }
}
