/*
 * Zooms the main orthographic camera with the mouse wheel while the application has focus and the
 * pointer is off the UI, and keeps the zoom in a static field so a newly started instance restores
 * it until ResetCameras clears it. Separately, it waits until the BoardSpace rect reports the same
 * size on two consecutive frames, then has GameBoardMovement fit the board to that size once.
 */
using HexGridStandard;
using RulesLibrary.Implementations;
using UnityEngine;
using UnityEngine.EventSystems;

public class CameraControls : MonoBehaviour
{
    public float Scale = .1f;

    public float MinSize = 1f;
    public float MaxSize = 50f;

    private static float? _cameraSize;
    private bool isFocused = true;

    void Start()
    {
        if (_cameraSize.HasValue)
        {
            Camera.main.orthographicSize = _cameraSize.Value;
        }
    }

    public static void ResetCameras()
    {
        _cameraSize = null;
    }


    private bool initialCameraResizeDoneForBoard = false;
    private Vector2 lastBoardSpaceDimensions = Vector2.zero;
    // Update is called once per frame
    void Update()
    {
        if (isFocused && AreWeFirstInLine())
        {
            // Scrolling up (positive y) shrinks the size and zooms in; e.g. size 5, Scale 0.1 and
            // delta 1 give 4.9, clamped to MinSize..MaxSize.
            Camera.main.orthographicSize = Mathf.Clamp(Camera.main.orthographicSize - Scale * Input.mouseScrollDelta.y, MinSize, MaxSize);
            _cameraSize = Camera.main.orthographicSize;
        }

        //for redimensioning after the screen is resized - dirty but ok
        if (!initialCameraResizeDoneForBoard)
        {
            var boardSpace = GameObject.Find("BoardSpace").GetComponent<RectTransform>();
            var boardSpaceDimensions = new Vector2(boardSpace.GetWidth(), boardSpace.GetHeight());
            // A changed size is only recorded, so the fit runs on the first frame whose size
            // matches the previous one, after layout has settled.
            if (lastBoardSpaceDimensions != boardSpaceDimensions)
            {
                lastBoardSpaceDimensions = boardSpaceDimensions;
                return;
            }

            UnityEngine.Object.FindObjectOfType<GameBoardMovement>().ReconfigureBoardToFitInitial(lastBoardSpaceDimensions);

            initialCameraResizeDoneForBoard = true;
        }
    }

    //Ignores zooming while the pointer is over a UI element
    private bool AreWeFirstInLine()
    {
        return !EventSystem.current.IsPointerOverGameObject();
    }

    private void OnApplicationFocus(bool focus)
    {

        isFocused = focus;
    }
}
