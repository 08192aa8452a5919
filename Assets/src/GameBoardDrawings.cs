/*
 * Lets the local player draw freehand lines over the game board in one of three colours and
 * mirrors new points and clears to other networked clients. Update drives everything each frame:
 * local mouse and hotkey input first, then at most one queued network point update and at most one
 * queued clear. The static GetNetworkDrawData and GetNetworkClear methods only enqueue into static
 * concurrent queues, and Update applies those items to the scene. Lines are stored per player id
 * and then per line id. A set of cleared line ids stops late network updates from recreating
 * deleted lines.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System;
using System.Globalization;
using System.Linq;
using RulesLibrary.Implementations;
using UnityEngine.EventSystems;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/*
 * Apologies for the horrible quality of this script
 */

/// <summary>
/// A script for drawing coloured lines over the game board and sharing them with other clients
/// </summary>
public class GameBoardDrawings : MonoBehaviour
{
    /// <summary>
    /// Player id to line id to LineData. Entries are added by StartNewLine or HandleNetworkDraw and
    /// removed by ClearAll or a network clear.
    /// </summary>
    private Dictionary<Guid, Dictionary<Guid, LineData>> _linesByPlayer = new Dictionary<Guid, Dictionary<Guid, LineData>>();

    private bool _isDragging;
    public static bool drawMode = false;
    private static int count = 0;
    /// <summary>
    /// Id of the line that the local mouse drag appends to; it stays Guid.Empty until a line has
    /// been started.
    /// </summary>
    private Guid LineUnderEdit = Guid.Empty;
    /// <summary>
    /// Ids of deleted lines are only ever added here, so a cleared id keeps blocking network
    /// updates for that line and forces a new local line if a drag is still running.
    /// </summary>
    private HashSet<Guid> _clearedLines = new HashSet<Guid>();

    /// <summary>
    /// Minimum gap, in the board collider's local units, between consecutive points of a line.
    /// </summary>
    public float MinDistance = 0.3f;

    /// <summary>
    /// The queues are static so the static network entry points can fill them, and concurrent so
    /// they can be enqueued from any thread; Update drains them one item per frame.
    /// </summary>
    private static ConcurrentQueue<NetworkLineData> _updateQueue = new ConcurrentQueue<NetworkLineData>();
    private static ConcurrentQueue<(Guid, Guid)> _clearQueue = new ConcurrentQueue<(Guid, Guid)>(); // clearing colours, Guid comp is to make sure we are clearing the correct lines

    private bool display = true;

    private Color Colour0 = new Color32(27, 195, 191, 255);
    private Color Colour1 = new Color32(255, 1, 220,255);
    private Color Colour2 = new Color32(255, 235, 4, 255);

    private bool coloursSet = false;

    private Color _currentColour;

    public Vector3 CursorOffset = Vector3.zero;

    private GameObject _cursorAddOn = null;

    /// <summary>
    /// Creates a child object with its own LineRenderer, copying the material and sorting layer
    /// from this object's LineRenderer. Returns (Guid.Empty, null) when playerId matches no Player
    /// in the game state, so callers check Item1.
    /// </summary>
    private (Guid, LineData) CreateLineRenderer(Guid playerId, Color colour, Guid lineId, DateTime creation)
    {
        LineData data = null;
        var playerState = GameManager.Info.Manager.GameState.Players.FirstOrDefault(x => x.ID == playerId);
        if (playerState is Player player)
        {
            LineRenderer lineRenderer = GetComponent<LineRenderer>();
            var lineHolder = new GameObject();
            lineHolder.SetActive(true);
            lineHolder.transform.SetParent(this.gameObject.transform);
            // count is static, so names stay distinct across every instance of this script.
            lineHolder.name = $"Line_{count}";
            lineHolder.transform.localPosition = Vector3.zero;
            count += 1;

            var renderer = lineHolder.AddComponent<LineRenderer>();
            renderer.startColor = colour;
            renderer.endColor = colour;
            // Points are read in the holder's local space, and the holder sits at this object's
            // origin, so the lines move with this object.
            renderer.useWorldSpace = false;
            renderer.material = lineRenderer.material;
            renderer.sortingLayerID = lineRenderer.sortingLayerID;
            renderer.sortingOrder = 2500;
            renderer.startWidth = 0.4f;
            renderer.endWidth = 0.4f;
            renderer.numCapVertices = 2;
            renderer.numCornerVertices = 1;
            renderer.SetPositions(new Vector3[0]);
            renderer.positionCount = 0;

            data = new LineData(lineId, renderer, creation);
            return (data.ID, data);
        }

        return (Guid.Empty, null);
    }

    /// <summary>
    /// The cursor preview object is found by name, tinted with the first colour and hidden until
    /// draw mode is turned on.
    /// </summary>
    void Start()
    {
        _cursorAddOn = GameObject.Find("CursorThing");
        _currentColour = Colour0;
        this.SetCursorPreview();
        _cursorAddOn.SetActive(false);
    }
    
    public void ToggleDrawMode()
    {
        drawMode = !drawMode;
        // Button tint shows the mode: a dark green while drawing, black otherwise.
        GameObject.Find("DrawModeButton").GetComponent<Image>().color = drawMode ? (Color)new Color32(0, 49, 3, 255) : Color.black;
        var gameManager = GameObject.FindObjectOfType<GameManager>();
        gameManager.UiMap.DrawingPanel.SetActive(drawMode);
        _cursorAddOn.SetActive(drawMode);

        // want to do this as late as possible, in theory the UI is definitely set up by now
        if (drawMode && !coloursSet)
        {
            // Colour swatches are filled in once, on the first switch into draw mode.
            SetColours(gameManager.UiMap.DrawingPanel);
        }
    }

    private void SetColours(GameObject drawingPanel)
    {
        var img_c0 = drawingPanel.FindDescendant("DrawColour0").GetComponent<Image>();
        img_c0.color = Colour0;
        var img_c1 = drawingPanel.FindDescendant("DrawColour1").GetComponent<Image>();
        img_c1.color = Colour1;
        var img_c2 = drawingPanel.FindDescendant("DrawColour2").GetComponent<Image>();
        img_c2.color = Colour2;

        coloursSet = true;
    } 

    /// <summary>
    /// Deletes every line of every player and marks each id as cleared. Sends "playerId__lineId"
    /// strings in the format GetNetworkClear splits; nothing is sent when there were no lines.
    /// </summary>
    public void ClearAll()
    {
        var dataList = new List<string>();
        foreach (var playerKvp in this._linesByPlayer)
        {
            foreach (var lineKvp in playerKvp.Value)
            {
                lineKvp.Value.Delete();
                dataList.Add($"{playerKvp.Key}__{lineKvp.Key}");
                if (!this._clearedLines.Contains(lineKvp.Key))
                {
                    this._clearedLines.Add(lineKvp.Key);
                }
            }
        }

        _linesByPlayer.Clear();

        if (GameManager.Info.NetworkController.IsNetworked && dataList.Count > 0)
        {
            ClearOnClients(dataList);
        }
    }

    /// <summary>
    /// Values other than 0, 1 or 2 keep the current colour but still refresh the preview.
    /// </summary>
    public void ChangeColourByOrder(int button)
    {
        switch (button)
        {
            case 0:
                _currentColour = Colour0;
                break;
            case 1:
                _currentColour = Colour1;
                break;
            case 2:
                _currentColour = Colour2;
                break;
        }
        this.SetCursorPreview();
    }

    private void SetCursorPreview()
    {
        _cursorAddOn.GetComponent<UnityEngine.UI.Image>().color = _currentColour;
    }

    public void ToggleDisplay()
    {
        display = !display;
        // The true argument includes inactive children, so hidden lines can be shown again. This
        // object's own renderer is also returned, and the name check skips it.
        var otherLines = this.GetComponentsInChildren<LineRenderer>(true);
        foreach (var otherLine in otherLines)
        {
            if (otherLine.name != this.name)
            {
                otherLine.gameObject.SetActive(display);
            }
        }

        var assetContainer = GameObject.Find("GameInstance").GetComponent<SpriteReferences>();
        var gameManager = GameObject.FindObjectOfType<GameManager>();
        gameManager.UiMap.DrawingPanel.FindDescendant("ToggleHideShow").GetComponent<UnityEngine.UI.Image>().sprite =
          display ? assetContainer.HideIconSprite : assetContainer.ShowIconSprite;
    }

    private void Update()
    {
        this.HandleLocalDrawing();

        // Only one update is applied per frame, so a burst of incoming points is drained in order
        // over several frames.
        if (!_updateQueue.IsEmpty && _updateQueue.TryDequeue(out var drawData))
        {
            this.HandleNetworkDraw(drawData);
        }

        if (!_clearQueue.IsEmpty)
        {
            Debug.Log("trying to do a network clear");
            // A clear is applied only if the line is known and not already cleared; otherwise the
            // dequeued item is dropped, not retried.
            if (_clearQueue.TryDequeue(out var clear)
                && !this._clearedLines.Contains(clear.Item2)
                && this._linesByPlayer.ContainsKey(clear.Item1)
                && this._linesByPlayer[clear.Item1].ContainsKey(clear.Item2))
            {
                this._linesByPlayer[clear.Item1][clear.Item2].Delete();
                this._linesByPlayer[clear.Item1].Remove(clear.Item2);
                if (!this._clearedLines.Contains(clear.Item2))
                {
                    this._clearedLines.Add(clear.Item2);
                }
            }
        }
    }

    /// <summary>
    /// Hotkeys are ignored while a text input field has focus, so typing p, c or h into it does
    /// nothing here.
    /// </summary>
    private void HandleKeyboard()
    {
        if (!GameBoardDrawings.IsUIElementActive())
        {
            if (Input.GetKeyUp(KeyCode.P))
            {
                this.ToggleDrawMode();
            }
            if (Input.GetKeyUp(KeyCode.C))
            {
                this.ClearAll();
            }
            if (Input.GetKeyUp(KeyCode.H))
            {
                this.ToggleDisplay();
            }
        }
    }

    /// <summary>
    /// This will start a new line for a player if necessary
    /// </summary>
    /// <param name="id"></param>
    private void StartNewLine(Guid id)
    {
        // If CreateLineRenderer fails because the player is unknown, LineUnderEdit keeps its
        // previous value.
        if (!this._linesByPlayer.ContainsKey(id))
        {
            this._linesByPlayer.Add(id, new Dictionary<Guid, LineData>());
        }
        var newLine = CreateLineRenderer(id, this._currentColour, Guid.NewGuid(), DateTime.Now);
        if (newLine.Item1 != Guid.Empty)
        {
            this._linesByPlayer[id].Add(newLine.Item1, newLine.Item2);
            this.LineUnderEdit = newLine.Item1;
        }
        
    }

    /// <summary>
    /// this mess handles the actual drawing aspect, it is horrid.
    /// hotkeys for easier dev, these can come out:
    /// p to toggle drawing
    /// c to clear all drawings
    /// h to toggle display of drawings
    /// </summary>
    private void HandleLocalDrawing()
    {
        // Hotkeys are checked every frame, even outside draw mode.
        this.HandleKeyboard();
        if (drawMode)
        {
            // The preview follows the mouse in screen coordinates, shifted by CursorOffset.
            _cursorAddOn.transform.position = Input.mousePosition + this.CursorOffset;
        }
        if (drawMode && this.display)
        {
            // get the ID of me!
            var localPlayerId = GameManager.Info.Manager.GameState.CurrentPlayer.ID;
            // left clickity
            if (Input.GetMouseButtonDown(0))
            {
                _isDragging = true;
                // Each press of the left button begins a fresh line.
                this.StartNewLine(localPlayerId);
            }

            //unclickity
            if (Input.GetMouseButtonUp(0))
            {
                _isDragging = false;
            }

            // clickity and dragging
            if (_isDragging)
            {
                // if the line under edit is already cleared, start a new one
                if (this._clearedLines.Contains(this.LineUnderEdit))
                {
                    // ClearAll during a drag removes LineUnderEdit from the map, so a new line is
                    // needed for the lookup below to find an entry.
                    this.StartNewLine(localPlayerId);
                }

                // A zero-direction raycast returns every collider under the cursor; only the one
                // named "Gameboard" adds points.
                var hits = Physics2D.RaycastAll(Camera.main.ScreenToWorldPoint(Input.mousePosition), Vector2.zero);
                foreach (var hit in hits)
                {
                    if (hit.collider.name =="Gameboard")
                    {
                        Vector3 relativePos = hit.collider.transform.InverseTransformPoint(hit.point);
                        var newPoint = new Vector3(relativePos.x, relativePos.y, -10f);

                        // if the line is being actively modified, and we are adding on a point far enough away, add it
                        var line = this._linesByPlayer[localPlayerId][this.LineUnderEdit];
                        // This local count hides the static field of the same name.
                        int count = line.Count();

                        // The first point is always taken. Example with MinDistance 0.3: last
                        // point (1, 1, -10) and new point (1.2, 1.1, -10) are about 0.224 apart,
                        // so the new point is skipped.
                        if (count == 0 || Vector3.Distance(line.Last(), newPoint) > MinDistance) 
                        {
                            var points = new List<Vector3> { newPoint };
                            // count is the index where the new point goes, which is the current
                            // end of the line.
                            line.AddPoints(count, points);

                            // if this is a networked game, we should push local changes out to other clients
                            if (GameManager.Info.NetworkController.IsNetworked)
                            {
                                // Only the new point and its start index are sent, so receivers
                                // extend the line piece by piece.
                                UpdateClients(localPlayerId, line, points, count, count == 0);
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Pew pew let it all hang out, but remember flags. Shouldn't be sending data if it's a local trigger, though there's a tiny redundancy in the processing side to ensure that sending data to oneself wouldn't create duplicates
    /// </summary>
    private void UpdateClients(Guid playerId, LineData data, List<Vector3> points, int updateIndex, bool initial)
    {
        // Sends player id, line id, colour string, creation time, points and index, the same order
        // in which GetNetworkDrawData receives them.
        GameManager.SendNetworkTrigger("DrawStart", playerId, data.ID, data.Colour.AsString(), data.Created, PointsForNetwork(points), updateIndex, true);
    }

    private void ClearOnClients(List<string> lines)
    {
        GameManager.SendNetworkTrigger("DrawClear", lines.ToArray(), true);
    }

    public static void GetNetworkDrawData(Guid playerId, Guid lineId, string colour, DateTime created, string[] points, int updateIndex)
    {
        // The colour string is turned back into a Color here, and Update builds the line later.
        _updateQueue.Enqueue(new NetworkLineData(playerId, colour.ToColor(), lineId, created, points, updateIndex));
    }

    public static void GetNetworkClear(string[] clearGuids)
    {
        foreach(var guid in clearGuids)
        {
            // Each entry is "playerGuid__lineGuid" as built in ClearAll. A malformed entry makes
            // Guid.Parse throw, so entries after it in the array are not queued.
            var split = guid.Split(new string[] { "__" }, options:StringSplitOptions.RemoveEmptyEntries);
            _clearQueue.Enqueue((Guid.Parse(split[0]), Guid.Parse(split[1])));
        }
    }

    /// <summary>
    /// Updates for cleared lines are ignored so late packets cannot bring them back. A line seen
    /// for the first time is created with the sender's colour and creation time, then the points
    /// are written at the sender's index.
    /// </summary>
    private void HandleNetworkDraw(NetworkLineData data)
    {
        Debug.Log("trying to do a network draw");
        if (this._clearedLines.Contains(data.lineId))
        {
            return;
        }

        if (!this._linesByPlayer.ContainsKey(data.playerId))
        {
            this._linesByPlayer.Add(data.playerId, new Dictionary<Guid, LineData>());
        }

        if (!this._linesByPlayer[data.playerId].ContainsKey(data.lineId))
        {
            // this one shouldn't be null if the other flag list only has cleared ones on it
            var newLine = CreateLineRenderer(data.playerId, data.colour, data.lineId, data.created);
            // A new line starts hidden if drawings are currently hidden, matching ToggleDisplay.
            newLine.Item2.SetVisibility(display);
            this._linesByPlayer[data.playerId].Add(newLine.Item1, newLine.Item2);
        }

        this._linesByPlayer[data.playerId][data.lineId].AddPoints(data.updateIndex, PointsFromNetwork(data.points));
    }

    private string[] PointsForNetwork(List<Vector3> points)
    {
        // Invariant culture keeps '.' as the decimal mark on every locale, so the '_' separators
        // stay unambiguous; (1.5, -2, -10) becomes "1.5_-2_-10".
        return points.Select(v => string.Format(CultureInfo.InvariantCulture, "{0}_{1}_{2}", v.x, v.y, v.z)).ToArray();
    }

    private List<Vector3> PointsFromNetwork(string[] points)
    {
        return points.Select(v =>
        {
            // Reverses PointsForNetwork: three '_'-separated floats parsed with the same invariant
            // culture.
            var elems = v.Split('_');
            return new Vector3(float.Parse(elems[0], CultureInfo.InvariantCulture), float.Parse(elems[1], CultureInfo.InvariantCulture), float.Parse(elems[2], CultureInfo.InvariantCulture));
        }).ToList();
    }

    public static bool IsUIElementActive()
    {
        // True only when the focused UI object carries a TMP_InputField; with nothing focused the
        // result is false.
        if (EventSystem.current.currentSelectedGameObject != null)
        {
            TMP_InputField inputField = EventSystem.current.currentSelectedGameObject.GetComponent<TMP_InputField>();
            return inputField != null;
        }

        return false;
    }
}
