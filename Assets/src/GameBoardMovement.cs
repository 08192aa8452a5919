using System;
using System.Collections.Generic;
using System.Linq;
using RulesLibrary.Implementations;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Random = UnityEngine.Random;

/// <summary>
/// A rubbish script for moving the board around.
/// </summary>
public class GameBoardMovement : MonoBehaviour
{
    private bool _isDragging;
    private Vector3 _lastPosition;

    // a field to track the last position the board was moved to, and if we should use it
    private static Vector3? _transformPosition = null;
    private bool doneInitial = false;

    void Start()
    {
        if (_transformPosition != null)
        {
            this.transform.position = (Vector3)_transformPosition;
            doneInitial = true;
        }
        
    }

    /// <summary>
    /// Clears the remembered position so the next board is fitted again.
    /// </summary>
    public static void Reset()
    {
        _transformPosition = null;
    }

    private bool IsEdgeOfScreen(Vector3 mousePosition)
    {
        // Presses within 10% of any screen edge do not start a drag, e.g. on a 1920 wide screen x
        // below 192 or above 1728.
        const float width = 0.1f;
        if (mousePosition.x < width * Screen.width)
        {
            return true;
        }

        if (mousePosition.x > (1 - width) * Screen.width)
        {
            return true;
        }

        if (mousePosition.y < width * Screen.height)
        {
            return true;
        }

        if (mousePosition.y > (1 - width) * Screen.height)
        {
            return true;
        }

        return false;
    }

    // for checking we are not about to interact with a panel or anything instead
    private bool AreWeFirstInLine()
    {
        return !EventSystem.current.IsPointerOverGameObject();
    }

    void Update()
    {
        // Board panning is off while drawing, so the same left drag draws instead of moving the
        // board.
        if (GameBoardDrawings.drawMode)
        {
            _isDragging = false;
            return;
        }
        // clickity click click
        var position = new Vector3(Input.mousePosition.x, Input.mousePosition.y, 10f);
        if (Input.GetMouseButtonDown(0) && !this.IsEdgeOfScreen(position) && AreWeFirstInLine())
        {
            _isDragging = true;
            _lastPosition = Camera.main.ScreenToWorldPoint(position);
        }

        // unclick clickity
        if (Input.GetMouseButtonUp(0))
        {
            _isDragging = false;
        }

        if (_isDragging)
        {
            var newPosition = Camera.main.ScreenToWorldPoint(position);

            // click
            var offset = newPosition - _lastPosition;
            transform.position += offset;
            _transformPosition = transform.position;
            _lastPosition = newPosition;
        }
    }

    /// <summary>
    /// This is a horrible way to get it to draw the screen nicely
    /// </summary>
    /// <param name="dimensions"></param>
    public void ReconfigureBoardToFitInitial(Vector2 dimensions)
    {
        // i'm getting all the tiles in the board
        List<GameObject> board = GameObject.FindObjectOfType<GameBoardMovement>().GetComponentsInChildren<Tile>().Select(x => x.gameObject).ToList();

        EnsureFit(dimensions, board);
    }

    /// <summary>
    /// So this just resizes the board to fit.
    /// The board midpoint basically is always (because the Gameboard is offset) at the center of the board panel
    /// From there I move the entire board centeris, then I offset it to accommodate the left panel (and the right one 50% too)
    /// </summary>
    private void EnsureFit(Vector2 dimensions, List<GameObject> board)
    {
        // The fit runs only once, and never after a remembered position was restored, so it cannot
        // undo the player's panning.
        if (doneInitial)
        {
            return;
        }

        Vector3? topmost = null;
        Vector3? bottommost = null;
        Vector3? leftmost = null;
        Vector3? rightmost = null;

        //loop through the tiles on those gameobjects
        foreach (var g in board)
        {
            #region compare points
            var bounds = g.GetComponent<Renderer>().bounds;
            var left = bounds.center - new Vector3(bounds.extents.x, 0, 0);
            var right = bounds.center + new Vector3(bounds.extents.x, 0, 0);
            var top = bounds.center + new Vector3(0, bounds.extents.y, 0);
            var bottom = bounds.center - new Vector3(0, bounds.extents.y, 0);


            if (topmost == null || topmost.Value.y < top.y) topmost = top;
            if (bottommost == null || bottommost.Value.y > bottom.y) bottommost = bottom;

            if (leftmost == null || leftmost.Value.x > left.x) leftmost = left;
            if (rightmost == null || rightmost.Value.x < right.x) rightmost = right;
            #endregion
        }

        //very similar but sets up variables that tell me how tall the board is, and how wide
        float boardHeight = topmost.Value.y - bottommost.Value.y;
        float boardWidth = rightmost.Value.x - leftmost.Value.x;

        float idealProportion = dimensions.x / dimensions.y;
        float actualProportion = boardWidth / boardHeight;

        //this compares it so that it the board is entirely contained within the viewable space
        if (idealProportion >= actualProportion)
        {
            Camera.main.orthographicSize = 1.05f*(boardHeight / 2);
        }
        else
        {
            // For example a board 20 wide and 10 tall in a 16:9 area gives 2.0 / 1.78 ≈ 1.125, so
            // the size is 1.05 × 5 × 1.125 ≈ 5.9.
            float proportionalConst = actualProportion / idealProportion;
            Camera.main.orthographicSize = 1.05f*(boardHeight / 2) * proportionalConst;
        }

        //magic for placing board center in right space
        float boardPersVerticalMidpoint = topmost.Value.y - (boardHeight / 2);
        float boardPersHorizontalMidpoint = rightmost.Value.x - (boardWidth / 2);
        float verticalDistance = this.transform.position.y - boardPersVerticalMidpoint;
        float horizontalDistance = this.transform.position.x - boardPersHorizontalMidpoint;
        // The board is first centred on its own position, then shifted so its centre sits under
        // the middle of the board space instead of the screen middle.
        var offset = new Vector3(horizontalDistance + GetBoardSpaceOffset(), verticalDistance, 0);

        this.transform.position += offset;

        doneInitial = true;
    }

    private float GetBoardSpaceOffset()
    {
        var leftPanel = GameObject.Find("LeftPanel").GetComponent<RectTransform>();
        var boardSpace = GameObject.Find("BoardSpace").GetComponent<RectTransform>();
        var bottomPanel = GameObject.Find("BottomInfoPanel").GetComponent<RectTransform>();

        var totalWidth = bottomPanel.GetWidth();
        var leftProportion = leftPanel.GetWidth() / totalWidth;
        var boardProportion = boardSpace.GetWidth() / totalWidth;

        // Half the visible world width for an orthographic camera, e.g. size 5 on 1920x1080 gives
        // about 8.9.
        var distFromCamToMidline = Screen.width * Camera.main.orthographicSize / Screen.height;
        var totalDist = 2 * distFromCamToMidline;

        var distFromLeftToBoardSpace = leftProportion * totalDist;
        var distFromLeftToBoardMidline = boardProportion * totalDist;

        // The result is the world x of the board space centre measured from the screen centre,
        // using each panel's share of the full-width bottom panel.
        return distFromLeftToBoardSpace + distFromLeftToBoardMidline / 2 - distFromCamToMidline;
    }
}
