/*
 * Sizes an orthographic camera so a fixed tile area fits the screen at a whole or half-step scale,
 * animates an optional zoom toward the mouse, and records how far the camera moved each frame.
 * OnGUI flags screen-size changes, and LateUpdate consumes the flag by calling UpdateScale. Update
 * advances any zoom and handles the zoom keys, calling UpdateScale so the scale follows the zoom
 * curve. UpdateScale stores its divisor in Multiplier for other code to read.
 */
using UnityEngine;
using UnityEngine.UI;

public class CYECameraController : MonoBehaviour { 
    /// <summary>
    /// Set by OnGUI on a size change and cleared by LateUpdate after rescaling.
    /// </summary>
    [HideInInspector] public bool wasScreenResize;
    [HideInInspector] public bool wasJustScreenUpdate;
    private Vector2 lastScreenSize;
    [HideInInspector] public Vector3 OffsetPosition = Vector3.zero;
    [HideInInspector] public Vector3 LastPosition;
    /// <summary>
    /// Final divisor of the orthographic size: at 1 a world unit spans 50 screen pixels, and at 3.5
    /// it spans 175.
    /// </summary>
    public float Multiplier = 1f;
    public int MaxTileCountX = 10;
    public int MaxTileCountY = 6;
    public int MinPixelMarginX = 15;
    public int MinPixelMarginY = 20;
    public int TileSizeInPixels = 50;
    public int ZoomCameraMultiplier = 10;
    public bool ScaleUI = false;
    public bool EnableZooming = false;
    /// <summary>
    /// Whether the camera sits at the zoomed-in scale; EnableZooming only gates the keys.
    /// </summary>
    private bool ZoomEnabled = false;
    private Vector3 ZoomCameraPos;
    public float ZoomTime = 0f;
    private float CurrentZoomTime = 0f;
    private enum ZOOMSTATE { DISABLED, ZOOMIN, ZOOMOUT };
    private ZOOMSTATE CurrentZoomState = ZOOMSTATE.DISABLED;
    public AnimationCurve ZoomPositionCurve;
    public AnimationCurve ZoomScaleCurve;
    void Start () {
        UpdateScale();
        LastPosition = transform.position;
    }
    void UpdateScale(){
        gameObject.GetComponent<Camera>().orthographicSize = (Screen.height / 2f) / 50f;
        float Calculation = 1f;
        int ItemBoundsX = (MaxTileCountX * TileSizeInPixels) + MinPixelMarginX;
        int ItemBoundsY = (MaxTileCountY * TileSizeInPixels) + MinPixelMarginY;
        // Example with the default fields on a 1920x1080 screen: the tile area is 515x320 pixels,
        // and the loop stops at 3 because 4 × 515 exceeds 1920. The overshoot is 140/515 ≈ 0.27,
        // so divider ≈ 0.73 and Calculation becomes 3.5.
        while(ItemBoundsX * (Calculation + 1) <= Screen.width && ItemBoundsY * (Calculation + 1) <= Screen.height)
            ++Calculation;
        // A divider above 0.6 means the next whole step overshoots the width by less than 40% of a
        // tile area; only the X axis is measured.
        float divider = (ItemBoundsX * (Calculation+1) - Screen.width) / ItemBoundsX;
        divider = 1f - divider;
        // Scaling Logic from Camera.
        if (divider > 0.6f)
            Calculation += 0.5f;

        switch (CurrentZoomState)
        {
            case ZOOMSTATE.DISABLED:
                if (ZoomEnabled)
                    Calculation = ZoomCameraMultiplier;
                break;
            case ZOOMSTATE.ZOOMIN:
                {
                    // T runs from 0 to 1 over ZoomTime; the keys enter a zoom state only when
                    // ZoomTime is above zero.
                    float T = (CurrentZoomTime / ZoomTime);
                    T = ZoomScaleCurve.Evaluate(T);
                    Calculation = ZoomCameraMultiplier * T + Calculation * (1f - T);
                }
                break;
            case ZOOMSTATE.ZOOMOUT:
                {
                    float T = (CurrentZoomTime / ZoomTime);
                    T = ZoomScaleCurve.Evaluate(T);
                    Calculation = ZoomCameraMultiplier * (1f - T) + Calculation * T;
                }
                break;
        }
        
        // Multiplier is taken before the second half-step, so in the 1920x1080 example the camera
        // divisor is 3.5 while the canvases get scale factor 4.
        Multiplier = Calculation;
        gameObject.GetComponent<Camera>().orthographicSize /= Calculation;
        if (divider > 0.6f)
            Calculation += 0.5f;
        // Canvases are rescaled only when the camera is neither zoomed nor zooming, so zoom leaves
        // the UI size alone.
        if (ScaleUI && !ZoomEnabled && CurrentZoomState == ZOOMSTATE.DISABLED)
        {
            //Resize Canvas
            CanvasScaler[] canvasList = Object.FindObjectsOfType<CanvasScaler>();
            foreach (CanvasScaler canvasd in canvasList)
            {
                canvasd.referencePixelsPerUnit = TileSizeInPixels;
                canvasd.scaleFactor = Calculation;
            }
        }
    }
    void OnGUI(){
        Vector2 currentScreenSize = new Vector2(Screen.width,Screen.height);
        if (lastScreenSize!= currentScreenSize){
            lastScreenSize = currentScreenSize;
            wasScreenResize = true;
        }
    }
    void Update(){
        switch (CurrentZoomState)
        {
            case ZOOMSTATE.ZOOMIN:
                CurrentZoomTime += Time.deltaTime;
                // Clamping to ZoomTime makes the last frame evaluate the curves at exactly 1
                // before the state ends.
                if (CurrentZoomTime > ZoomTime)
                {
                    CurrentZoomTime = ZoomTime;
                    CurrentZoomState = ZOOMSTATE.DISABLED;
                    ZoomEnabled = true;
                }
                {
                    float T = (CurrentZoomTime / ZoomTime);
                    T = ZoomPositionCurve.Evaluate(T);
                    // Position runs from the world origin toward the zoom point; zoom-out mirrors
                    // this back to the origin.
                    transform.position = new Vector3(ZoomCameraPos.x * T, ZoomCameraPos.y * T, transform.position.z);
                }
                UpdateScale();
                break;
            case ZOOMSTATE.ZOOMOUT:
                CurrentZoomTime += Time.deltaTime;
                if (CurrentZoomTime > ZoomTime)
                {
                    CurrentZoomTime = ZoomTime;
                    CurrentZoomState = ZOOMSTATE.DISABLED;
                    ZoomEnabled = false;
                }
                {
                    float T = (CurrentZoomTime / ZoomTime);
                    T = ZoomPositionCurve.Evaluate(T);
                    transform.position = new Vector3(ZoomCameraPos.x * (1f - T), ZoomCameraPos.y * (1f - T), transform.position.z);
                }
                UpdateScale();
                break;
        }

        
        if( EnableZooming ){
            
            if (Input.GetKeyDown(KeyCode.Alpha1) && !ZoomEnabled)
            {
                ZoomCameraPos = gameObject.GetComponent<Camera>().ScreenToWorldPoint(Input.mousePosition);
                
                // With no positive ZoomTime, the zoom is applied at once instead of being
                // animated.
                if (ZoomTime > 0f)
                {
                    CurrentZoomTime = 0;
                    CurrentZoomState = ZOOMSTATE.ZOOMIN;
                }
                else
                {
                    ZoomEnabled = true;
                    transform.position = new Vector3(ZoomCameraPos.x, ZoomCameraPos.y, transform.position.z);
                }
                
                UpdateScale();
            }
            if (Input.GetKeyDown(KeyCode.Alpha2) && ZoomEnabled)
            {
                if (ZoomTime > 0f)
                {
                    CurrentZoomTime = 0;
                    CurrentZoomState = ZOOMSTATE.ZOOMOUT;
                }
                else
                {
                    transform.position = new Vector3(0f, 0f, transform.position.z);
                    ZoomEnabled = false;
                }

                UpdateScale();
            }
        }
    }
    void LateUpdate(){

        wasJustScreenUpdate = false;
        //Someone resized the window.
        if (wasScreenResize){
            UpdateScale();
            if (CYEWaterRender.Get())
                CYEWaterRender.Get().ReBuildTextureTarget();
            wasJustScreenUpdate = true;
            wasScreenResize = false;
        }

        if (CYEWorldController.Get())
        {
            // While a story map exists but is not initialised, LastPosition is frozen, so the
            // first tracked frame afterwards reports all the movement since then.
            if (!CYEWorldController.Get().StoryMapController || CYEWorldController.Get().StoryMapController.IsInitialized())
            {
                OffsetPosition = transform.position - LastPosition;
                LastPosition = transform.position;
            }
        }
    }
    void Awake()
    {
        UpdateScale();
        // Storing the size here keeps OnGUI from flagging a resize on the first frame.
        lastScreenSize = new Vector2(Screen.width, Screen.height);
    }
}
