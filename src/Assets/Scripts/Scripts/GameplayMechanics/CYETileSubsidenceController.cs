/*
 * Singleton that holds tunable float settings, and tile lockers copy UnachievableTileDarkening
 * onto the tiles they block. Get first looks for an existing instance in the scene; if there is
 * none, it adds a disabled one to the GameObject named Tiles, and with neither available it
 * returns null.
 */
using UnityEngine;

public class CYETileSubsidenceController : MonoBehaviour {

    public float MoveDownSpeed = 1f;
    public float MoveUpSpeed = 1.5f;

    public float DepthForWater = -0.3f;
    public float DepthForBuildings = -0.2f;
    public float DepthForSquads = -0.15f;
    public float DepthForDistantAttackArea = -0.1f;

    public float UnachievableTileDarkening = 0.2f;

    // Static singleton instance
    private static CYETileSubsidenceController m_Instance = null;

    /// Static singleton property
    public static CYETileSubsidenceController Get()
    {
        // Instantiate if needed
        if (m_Instance == null)
        {
            m_Instance = (CYETileSubsidenceController)FindObjectOfType(typeof(CYETileSubsidenceController));
        }
        if (m_Instance == null)
        {
            GameObject TilesRootGO = GameObject.Find("Tiles");
            if (TilesRootGO)
            {
                m_Instance = TilesRootGO.AddComponent<CYETileSubsidenceController>();
                // The added instance is disabled and keeps its field defaults.
                m_Instance.enabled = false;
            }
        }
        return m_Instance;
    }

    // Use this for initialization
    void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
