using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Assets.Extensions;
using Assets.GameBase;
using Assets.MainScene;
using Assets.SetupScene;
using Microsoft.AspNetCore.SignalR.Client;
using Newtonsoft.Json;
using RulesLibrary.Contracts;
using RulesLibrary.Implementations;
using RulesLibrary.Implementations.Base;
using RulesLibrary.Rules;
using TMPro;
using TransportTypes;
using TransportTypes.GameTypes;
using TransportTypes.Helpers;
using UnityEngine;
using UnityEngine.UI;
using Vector3 = HexGridStandard.Vector3;

/// <summary>
/// Runs the "maingame" board scene. The setup scene (or the lobby, or a load) sets Info and calls
/// SetupGame before "maingame" loads; Start then takes Info into the scene: the board, the client's
/// actions, the history and the UI subscriptions. Each frame the AI player whose turn it is acts,
/// messages received from the game hub are applied on the main thread, and the end of the game is
/// shown once.
/// </summary>
public class GameManager : MonoBehaviour, IGameUiManager
{
    #region Scene state

    /// <summary>
    /// The match being played. It is static so that it outlives the setup scene that builds it.
    /// </summary>
    public static GameInfo Info { get; set; }

    /// <summary>
    /// The tile the local player has selected, or null. Changed only through SelectTile.
    /// </summary>
    public static Tile CurrentTile { get; private set; }

    /// <summary>
    /// Which public works sub-menu (foundation, add or remove a stage) the player is in.
    /// </summary>
    public static PublicWorksSubMenu PublicWorkSubAction { get; set; }

    /// <summary>
    /// Set by the game hub's "PhaseAdvanced" message after a networked purchase; the next Update
    /// advances the phase and releases the UI hold.
    /// </summary>
    public static bool AdvancePhaseComplete { get; set; }

    /// <summary>
    /// Raised when a player leaves the match. Nothing in this client removes a player yet.
    /// </summary>
    public static event EventHandler<PlayerState> PlayerRemoved;

    /// <summary>
    /// The overlay's map, looked up in Awake so other scripts can read it from their Start.
    /// </summary>
    public UiMap UiMap { get; private set; }

    private static bool _setupPending;
    private static (Guid key, string name, string password)? _room;
    /// <summary>
    /// The game hub connection that joined the room; after a reconnect the new one joins again.
    /// </summary>
    private static string _joinedConnection;

    private bool _inScene;
    private bool _suspended;
    private bool _gameOverHandled;

    /// <summary>
    /// The states at the start of the last two human actions, as saves, for undo.
    /// </summary>
    private readonly List<string> _checkpoints = new List<string>();
    private string _undoCheckpoint;
    private bool _undoRequested;
    private readonly HashSet<Guid> _undoAcceptedBy = new HashSet<Guid>();

    /// <summary>
    /// The client's actions, for the calls that only it has (farming, one garrison change, a
    /// building's tail end); everything else goes through Info.Manager.Actions.
    /// </summary>
    private static PhaseActions ClientActions => Info.Manager.Actions as PhaseActions;

    private static readonly ActionName[] Phase2ActionNames = { ActionName.FarmResource, ActionName.PlantResource, ActionName.Garrison, ActionName.ConstructBuilding, ActionName.UpgradeBuilding, ActionName.ConvertResource };
    private static readonly ActionName[] Phase3ActionNames = { ActionName.Trade, ActionName.Pillage, ActionName.ConstructWonder, ActionName.BuildRoad, ActionName.RaidCity };

    #endregion

    #region Setup

    /// <summary>
    /// Called before "maingame" loads, once Info is set: the scene's GameManager takes Info in when
    /// it starts.
    /// </summary>
    public static void SetupGame()
    {
        _setupPending = true;
        CurrentTile = null;
        PublicWorkSubAction = PublicWorksSubMenu.None;
        AdvancePhaseComplete = false;
        ResetTrade();
    }

    /// <summary>
    /// The networked form: also records the room to join on the game hub once the scene starts.
    /// </summary>
    public static void SetupGame(Guid roomKey, string roomName, string password)
    {
        _room = (roomKey, roomName, password);
        _joinedConnection = null;
        SetupGame();
    }

    /// <summary>
    /// Stops this manager's Update, so a scene about to be replaced does not play on with the Info
    /// just loaded for the next one.
    /// </summary>
    public void SuspendUpdate()
    {
        _suspended = true;
    }

    private void Awake()
    {
        UiMap = FindObjectOfType<UiMap>();
    }

    private void Start()
    {
        if (!_setupPending || Info?.Manager == null)
        {
            Debug.Log("No game to set up: the setup scene sets GameManager.Info and calls GameManager.SetupGame before loading maingame");
            return;
        }
        _setupPending = false;

        var manager = Info.Manager;
        var state = manager.GameState;

        // The board: a new one from the seed, or the saved tiles of a loaded game. Both clone the
        // template tile under the game board.
        var gameBoard = GameObject.Find("Gameboard");
        var boardFactory = Info.savedTiles != null
            ? new GameBoardFactoryUnity(manager.Rules, gameBoard, Info.savedTiles, state)
            : new GameBoardFactoryUnity(manager.Rules, gameBoard, new RandomFactory(Info.seed), state.NumberOfPlayers,
                new List<(TileType, float)> { (TileType.Hill, Info.hillChance), (TileType.Swamp, Info.swampChance) }, Info.seed);
        var (seed, tiles) = boardFactory.SetupBoard();
        state.GameTiles = tiles;
        if (Info.savedTiles == null)
        {
            Info.seed = seed;
            // A new game's rule state is sized by the board, so it is made once the board exists;
            // then the AI players plan their first phase on it.
            if (state.RuleStateManager == null)
            {
                state.RuleStateManager = new BasicRuleStateManager(state, state.Players[0].ID, tiles.Count);
            }
            manager.SetupPhase();
        }
        manager.GameLogger?.LogLine($"Board of {tiles.Count} tiles set up");

        manager.Actions = new PhaseActions(Info.NetworkController, FindObjectOfType<GameHub>(), this, this);
        state.History = new UnityHistory(this, $"History_{manager.GameId}", false, state.History?.Items);

        manager.CurrentPlayerChanged += OnCurrentPlayerChanged;
        manager.ActionTaken += (sender, e) => UpdateResourceLabels();
        manager.TurnEnding += OnTurnEnding;

        if (UiMap != null)
        {
            // SubscribeCity first: its first update finds the panel's map, which SubscribePlayer needs.
            var gameOverPanel = UiMap.GameOver.Modal.GetComponent<GameOverPanel>();
            if (gameOverPanel != null)
            {
                gameOverPanel.SubscribeCity(state, manager.Rules);
                foreach (var player in state.Players)
                {
                    gameOverPanel.SubscribePlayer(player as Player);
                }
            }

            UiMap.EndTurnModal.InitForPlayers(state.Players.Count);
            for (var i = 0; i < state.Players.Count; i++)
            {
                var label = UiMap.EndTurnModal.PlayerNames[i].GetComponentInChildren<TextMeshProUGUI>();
                if (label != null)
                {
                    label.text = state.Players[i].Name;
                }
            }

            UiMap.UndoButton.GetComponent<Button>().onClick.AddListener(RequestUndo);
            UiMap.UndoModal.AllowButton.GetComponent<Button>().onClick.AddListener(() => AnswerUndo(true));
            UiMap.UndoModal.DeclineButton.GetComponent<Button>().onClick.AddListener(() => AnswerUndo(false));
        }

        if (Info.savedTiles != null)
        {
            // A loaded game may resume mid-action; the phase scripts rebuild that action's menu.
            FindObjectOfType<Phase2ButtonLogic>()?.ResetAfterLoad();
            FindObjectOfType<Phase3ButtonLogic>()?.ResetAfterLoad();
        }

        if (Info.NetworkController.IsNetworked)
        {
            var hub = FindObjectOfType<GameHub>();
            if (hub != null && !hub.Connected)
            {
                hub.OpenMultiplayer();
            }
        }

        _inScene = true;
        RefreshForCurrentPlayer();
    }

    #endregion

    #region Frame

    /// <summary>
    /// Applies what the game hub sent, then either shows the end of the game once or lets the AI
    /// player whose turn it is act.
    /// </summary>
    private void Update()
    {
        if (_suspended || !_inScene)
        {
            return;
        }

        // Read before the queue is emptied: a purchase queued before the flag is applied first.
        var advance = AdvancePhaseComplete;
        while (_received.TryDequeue(out var item))
        {
            _replaying = item.replay;
            try
            {
                item.action(this);
            }
            catch (Exception e)
            {
                Debug.Log(e.Message);
                Debug.Log(e.StackTrace);
            }
            finally
            {
                _replaying = false;
            }
        }
        if (advance)
        {
            AdvancePhaseComplete = false;
            AdvancePhase();
            SetUiHoldStatus(false);
        }

        JoinRoomWhenConnected();

        if (Info.Manager.GameOver)
        {
            if (!_gameOverHandled)
            {
                FinishGame();
            }
            return;
        }

        if (Info.Manager.AiTurn)
        {
            Info.Manager.TakeAction();
        }
    }

    /// <summary>
    /// End-of-game scoring, then the winner and the scores: to the history, the log and the
    /// game-over panel, whose labels the player and city subscriptions have kept up to date.
    /// </summary>
    private void FinishGame()
    {
        _gameOverHandled = true;
        var manager = Info.Manager;
        var state = manager.GameState;

        manager.Rules.EndOfGameTriggers(state, manager.GameLogger);
        var winner = manager.WinningPlayer;
        var scores = string.Join(", ", state.Players.Select(x => $"{x.Name} {x.influence}"));
        var victory = manager.Rules.VictoryPrestige(state);

        state.History.Finish(new HistoryItem($"Game over. {winner.Name} has the most influence. Influence: {scores}"));
        manager.GameLogger?.LogLine($"Game over. Winner: {winner.Name}. Influence: {scores}. City prestige {state.City.Prestige} against {victory}");
        Debug.Log($"Game over. The winning player is {winner.Name}");
        foreach (var player in state.Players)
        {
            Debug.Log($"{player.Name}: {player.influence} influence");
        }
        Debug.Log($"City prestige {state.City.Prestige}, rival prestige {victory}: {(state.City.Prestige > victory ? "the city won" : "the city lost")}");

        if (UiMap != null)
        {
            UiMap.GameOver.Activate();
        }
    }

    #endregion

    #region Turn flow

    public void PassPhase()
    {
        if (Info.NetworkController.IsNetworked)
        {
            SendNetworkTrigger("PassPhase", false);
        }
        Info.Manager.PassPhase();
    }

    /// <summary>
    /// Ends the current player's action. fromNetwork is true when another client ended it, so it
    /// is not sent back.
    /// </summary>
    public void EndAction(bool fromNetwork = false)
    {
        if (!fromNetwork && Info.NetworkController.IsNetworked)
        {
            SendNetworkTrigger("EndAction", false);
        }
        Info.Manager.EndAction();
    }

    /// <summary>
    /// Moves on after a purchase; unlike EndAction, the current action is kept.
    /// </summary>
    public void AdvancePhase()
    {
        Info.Manager.AdvancePhase();
    }

    /// <summary>
    /// Covers the overlay while a networked move waits for the server.
    /// </summary>
    public void SetUiHoldStatus(bool hold)
    {
        if (UiMap != null)
        {
            UiMap.NetworkUiDisable.SetActive(hold);
        }
    }

    /// <summary>
    /// Passing is open to a human player on their own turn who has not exchanged in this action.
    /// </summary>
    public void CheckPassButtons()
    {
        if (UiMap == null)
        {
            return;
        }
        var state = Info.Manager.GameState;
        var canPass = !Info.Manager.AiTurn && IsItMyTurn() && !state.RuleStateManager.MadeExchangeThisAction(state.CurrentPlayer);
        UiMap.Phase2PassButton.GetComponent<Button>().interactable = canPass;
        UiMap.Phase3PassButton.GetComponent<Button>().interactable = canPass;
    }

    private void OnCurrentPlayerChanged(object sender, TurnArgs e)
    {
        RefreshForCurrentPlayer();
    }

    private void OnTurnEnding(object sender, EndTurnArgs e)
    {
        if (UiMap != null)
        {
            UiMap.EndTurnModal.Render(e, Info.Manager.Rules.TradeableResources);
        }
    }

    /// <summary>
    /// A new action starts: nothing selected, the current phase's panels for the player whose turn
    /// it is, their resource amounts, and a checkpoint for undo.
    /// </summary>
    private void RefreshForCurrentPlayer()
    {
        SelectTile(null);
        PublicWorkSubAction = PublicWorksSubMenu.None;
        ShowPhasePanels();
        CheckPassButtons();
        ActionManager.RefreshActions();
        UpdateResourceLabels();
        TakeCheckpoint();
    }

    /// <summary>
    /// The resource labels show the current player's amounts.
    /// </summary>
    private static void UpdateResourceLabels()
    {
        foreach (var label in FindObjectsOfType<ResourceLabelControl>())
        {
            label.UpdateAmount(Info.Manager.GameState.CurrentPlayerIndex);
        }
    }

    /// <summary>
    /// Shows the button panels whose actions the rules offer in the current phase; in a networked
    /// game only on this player's turn.
    /// </summary>
    private void ShowPhasePanels()
    {
        if (UiMap == null)
        {
            return;
        }
        var phase = Info.Manager.GameState.CurrentPhase;
        var phases = Info.Manager.Rules.Phases;
        var names = phase < phases.Count ? phases[phase].Actions.Select(x => x.Name).ToList() : new List<ActionName>();
        var mine = IsItMyTurn();

        UiMap.BuyTileInfo.SetActive(mine && names.Contains(ActionName.BuyTile));
        UiMap.Phase2Buttons.SetActive(mine && names.Any(x => Phase2ActionNames.Contains(x)));
        UiMap.Phase3Buttons.SetActive(mine && names.Any(x => Phase3ActionNames.Contains(x)));
        UiMap.Phase2SubActions.SetActive(false);
        UiMap.Phase3SubActions.SetActive(false);
    }

    /// <summary>
    /// An action button (or the planting choice) starts an action: its arguments become the
    /// current action's. A phase action marked to execute immediately runs on the selected tile.
    /// </summary>
    public static void ChangePhaseAction(object sender, ActionArgs args)
    {
        var current = Info.Manager.CurrentAction;
        if (args.Info == null)
        {
            args.Info = current?.Parameters?.Info;
        }
        Info.Manager.CurrentAction = new ActionState
        {
            Active = current == null || current.Active == ActionStateValue.Inactive ? ActionStateValue.Active : current.Active,
            Parameters = args
        };
        if (args.ExecuteImmediately && args.PhaseAction != null && CurrentTile != null)
        {
            args.PhaseAction(Info.Manager.Rules, CurrentTile, Info.Manager.GameState.CurrentPlayer);
        }
    }

    /// <summary>
    /// A new action of the given kind; Idle (or a name that is not known) gives the idle state.
    /// </summary>
    public static ActionState CreateActionState(ActionName name)
    {
        var idle = name == null || name == ActionName.Idle;
        return new ActionState
        {
            Active = idle ? ActionStateValue.Inactive : ActionStateValue.Active,
            Parameters = new ActionArgs { Info = new ActionInfo { Name = idle ? ActionName.Idle : name } }
        };
    }

    #endregion

    #region Tiles and players

    /// <summary>
    /// Selects tile and deselects the previous one; null deselects. With raiseEvent the selection
    /// raises the game's tile-selected event, whose handler hands it to the current action as a
    /// click (a click on the tile, or a refresh of the selected tile's panel); the actions' own
    /// panel code selects without it, since it runs within that handler.
    /// </summary>
    public static void SelectTile(Tile tile, bool raiseEvent = false)
    {
        var previous = CurrentTile;
        if (previous != null)
        {
            previous.Deselect();
        }

        CurrentTile = tile;
        if (CurrentTile != null)
        {
            CurrentTile.Select();
            if (raiseEvent)
            {
                OnTileSelected(CurrentTile);
            }
        }
    }

    /// <summary>
    /// The handler of the tile-selected event: the click goes to the current action.
    /// </summary>
    private static void OnTileSelected(Tile tile)
    {
        ActionManager.MapAction(new ActionParameters
        {
            Interaction = InteractionType.ClickTile,
            Tile = tile,
            Player = Info.Manager.GameState.CurrentPlayer,
            GameState = Info.Manager.GameState
        });
    }

    /// <summary>
    /// The positions of the tiles that carry a public work; the callbacks are run on the tiles with
    /// one and on the others.
    /// </summary>
    public static HashSet<Vector3> TilesWithPublicWorks(Action<Tile> withWork = null, Action<Tile> withoutWork = null)
    {
        var positions = new HashSet<Vector3>();
        foreach (var tile in Info.Manager.GameState.GameTiles.All().OfType<Tile>())
        {
            if (tile.PublicWorkType != PublicWorkType.None)
            {
                withWork?.Invoke(tile);
                positions.Add(tile.coordinate);
            }
            else
            {
                withoutWork?.Invoke(tile);
            }
        }
        return positions;
    }

    public static PlayerState GetPlayer(Guid? id)
    {
        return Info.Manager.GameState.Players.FirstOrDefault(x => x.ID == id);
    }

    /// <summary>
    /// The player this client plays: in a networked game the one named after the account,
    /// otherwise the player whose turn it is.
    /// </summary>
    public static PlayerState MyPlayer()
    {
        var state = Info.Manager.GameState;
        return Info.NetworkController.IsNetworked ? state.Players.FirstOrDefault(x => x.Name == Account.UserName) : state.CurrentPlayer;
    }

    public static int MyPlayerIndex()
    {
        var state = Info.Manager.GameState;
        return Info.NetworkController.IsNetworked ? state.Players.FindIndex(x => x.Name == Account.UserName) : state.CurrentPlayerIndex;
    }

    /// <summary>
    /// Always true offline, where every player shares this client.
    /// </summary>
    public static bool IsItMyTurn()
    {
        return !Info.NetworkController.IsNetworked || Info.Manager.GameState.CurrentPlayer.ID == MyPlayer()?.ID;
    }

    private static Tile TileNamed(string name)
    {
        return Info.Manager.GameState.GameTiles.All().FirstOrDefault(x => x.Name == name) as Tile;
    }

    /// <summary>
    /// The tile at a coordinate written as "x,y,z" (or "x;y;z;..." with the given separator).
    /// </summary>
    private static Tile TileAt(string coordinates, char separator)
    {
        var parts = coordinates.Split(separator).Select(int.Parse).ToArray();
        return Info.Manager.GameState.GameTiles[new Vector3(parts[0], parts[1], parts[2])] as Tile;
    }

    #endregion

    #region Trades between players

    // Hub method names that the trade dialog sends through SendNetworkTrigger.
    public const string TradeRequestResponse = nameof(TradeRequestResponse);
    public const string AgreedToTrade = nameof(AgreedToTrade);
    public const string NetworkTradeAcceptDeal = nameof(NetworkTradeAcceptDeal);
    public const string DeleteTradeResource = nameof(DeleteTradeResource);
    public const string DeleteTradeResourceAcknowledged = nameof(DeleteTradeResourceAcknowledged);
    public const string CreateTradeResourceAcknowledged = nameof(CreateTradeResourceAcknowledged);

    private static Guid? _tradeId;
    private static Guid? _tradeHost;
    private static Guid? _tradeTarget;
    private static bool _tradeAccepted;

    private static TradeModalLogic TradeLogic(GameManager manager)
    {
        return manager.UiMap != null ? manager.UiMap.TradeModal.GetComponent<TradeModalLogic>() : null;
    }

    public static void ResetTrade()
    {
        _tradeId = null;
        _tradeHost = null;
        _tradeTarget = null;
        _tradeAccepted = false;
    }

    /// <summary>
    /// The current player asks target for a trade: recorded here and sent to the other clients.
    /// </summary>
    public static void SetNetworkTrade(Guid target, Guid tradeId, DateTime time)
    {
        StartTrade(target, tradeId);
        SendNetworkTrigger("TradeRequestInit", target, tradeId, time);
    }

    /// <summary>
    /// Another client's trade request ("TradeRequestInit"), applied on the main thread and not
    /// sent on.
    /// </summary>
    public static void ReceiveNetworkTrade(Guid target, Guid tradeId, DateTime time)
    {
        Post(m =>
        {
            StartTrade(target, tradeId);
            TradeLogic(m)?.ShowWaitingResponse(GetPlayer(_tradeHost)?.Name, GetPlayer(target)?.Name, Account.UserName, tradeId);
        });
    }

    private static void StartTrade(Guid target, Guid tradeId)
    {
        _tradeId = tradeId;
        _tradeHost = Info.Manager.GameState.CurrentPlayer.ID;
        _tradeTarget = target;
        _tradeAccepted = false;
    }

    public static void RespondToNetworkTrade(bool accept)
    {
        _tradeAccepted = accept;
        SendNetworkTrigger(TradeRequestResponse, _tradeId, accept, DateTime.Now);
    }

    public static void HandleNetworkTradeResponse(Guid tradeId, bool accepted, DateTime time)
    {
        Post(m =>
        {
            if (_tradeId != tradeId) return;
            var logic = TradeLogic(m);
            var host = MyPlayer()?.ID == _tradeHost;
            if (accepted)
            {
                _tradeAccepted = true;
                if (host)
                    logic?.InitNetworkTradePanel(_tradeTarget);
                else if (!AmIInvolvedInTrade())
                    logic?.HandleAcceptForObserver(_tradeTarget);
            }
            else
            {
                logic?.HandleDeclineByTarget(host, _tradeTarget);
                ResetTrade();
            }
        });
    }

    public static bool AmIInvolvedInTrade()
    {
        var me = MyPlayer()?.ID;
        return _tradeId.HasValue && me.HasValue && (me == _tradeHost || me == _tradeTarget);
    }

    /// <summary>
    /// The other side of the trade this client is in, or null.
    /// </summary>
    public static PlayerState GetTradePartner()
    {
        if (!AmIInvolvedInTrade()) return null;
        return GetPlayer(MyPlayer().ID == _tradeHost ? _tradeTarget : _tradeHost);
    }

    /// <summary>
    /// True while this client is in an accepted trade, so leaving it must tell the partner.
    /// </summary>
    public static bool ValidTradePartner()
    {
        return _tradeAccepted && AmIInvolvedInTrade();
    }

    public static void CancelNetworkTrade()
    {
        SendNetworkTrigger("CancelTradeAfterDiscussion", _tradeId, DateTime.Now);
    }

    public static void ReceiveCancelTradeAfterDiscussion(Guid tradeId, DateTime time)
    {
        Post(m =>
        {
            if (_tradeId != tradeId) return;
            if (AmIInvolvedInTrade())
                TradeLogic(m)?.NetworkCancelTrade();
            ResetTrade();
        });
    }


    #endregion

    #region Game hub

    /// <summary>
    /// Messages from the game hub arrive on its threads; they are queued here and applied by
    /// Update. Replayed moves (replay true) send nothing on, since the sender already told everyone.
    /// </summary>
    private static readonly ConcurrentQueue<(Action<GameManager> action, bool replay)> _received = new ConcurrentQueue<(Action<GameManager>, bool)>();
    private static bool _replaying;

    private static void Post(Action<GameManager> action) => _received.Enqueue((action, false));
    private static void Replay(Action<GameManager> action) => _received.Enqueue((action, true));

    /// <summary>
    /// Invokes the game hub method with the room name and key first, then the arguments given.
    /// Nothing is sent while a received move is being replayed.
    /// </summary>
    public static void SendNetworkTrigger(string method, params object[] args)
    {
        if (_replaying) return;
        // A lone null argument arrives as a null array.
        args = args ?? new object[] { null };

        var hub = FindObjectOfType<GameHub>();
        if (hub == null || hub.Connection == null)
        {
            Debug.Log($"Not connected to the game hub: {method} was not sent");
            return;
        }

        var network = Info.NetworkController;
        var all = new object[args.Length + 2];
        all[0] = network.NetworkRoom;
        all[1] = network.Key;
        args.CopyTo(all, 2);
        hub.Connection.InvokeCoreAsync(method, all).ContinueWith(t => Debug.Log($"{method} failed: {t.Exception?.GetBaseException().Message}"), TaskContinuationOptions.OnlyOnFaulted);
    }

    private void JoinRoomWhenConnected()
    {
        if (_room == null || !Info.NetworkController.IsNetworked) return;
        var hub = FindObjectOfType<GameHub>();
        var connection = hub != null && hub.Connected ? hub.Connection.ConnectionId : null;
        if (connection == null || connection == _joinedConnection) return;

        _joinedConnection = connection;
        var room = _room.Value;
        hub.Connection.InvokeAsync("JoinGame", room.name, room.key, room.password, Account.UserName);
    }

    public static void Joined()
    {
        Post(m => Debug.Log($"Joined game room {_room?.name}"));
    }

    public static void PassPhaseInit()
    {
        Replay(m => m.PassPhase());
    }

    public static void ReceiveEndAction()
    {
        Replay(m => m.EndAction(true));
    }

    /// <summary>
    /// Another client bought a tile; its "PhaseAdvanced" message then advances the phase.
    /// </summary>
    public static void CompleteNetworkBuy(string tileName, Guid playerId)
    {
        Replay(m =>
        {
            if (playerId == MyPlayer()?.ID) return;
            var tile = TileNamed(tileName);
            Info.Manager.Actions.BuyTile(tile, GetPlayer(playerId), null);
        });
    }

    public static void ReceiveNetworkedFarmed(string tileName, Guid playerId)
    {
        Replay(m =>
        {
            var tile = TileNamed(tileName);
            ClientActions.FarmResource(tile, GetPlayer(playerId));
        });
    }

    /// <summary>
    /// The resource planted and the tile it is planted from (none for a forest from nothing), as
    /// the sender planted it.
    /// </summary>
    public static void ReceiveNetworkedPlanted(string tileName, Guid playerId, int resource, string sourceName)
    {
        Replay(m => Info.Manager.Actions.PlantResource(TileNamed(tileName), GetPlayer(playerId), sourceName == null ? null : TileNamed(sourceName)));
    }

    public static void ReceiveNetworkedBuilding(string tileName, Guid playerId, int building, int riverSite, int cranesUsed)
    {
        Replay(m =>
        {
            var tile = TileNamed(tileName);
            var player = GetPlayer(playerId);
            var site = Utils.ConvertHexDirections(riverSite);
            if (Info.Manager.Actions.BuildBuilding(tile, player, site, BuildingSlot.Building, cranesUsed, (BuildingType)building).Result == PhaseActionResult.Success)
            {
                Info.Manager.GameState.RuleStateManager.BuildBuilding(player);
            }
        });
    }

    public static void ReceiveNetworkedUpgrade(string tileName, Guid playerId, int building, int riverSite, bool housing, int cranesUsed)
    {
        Replay(m =>
        {
            var tile = TileNamed(tileName);
            Info.Manager.Actions.UpgradeBuilding(tile, GetPlayer(playerId), Utils.ConvertHexDirections(riverSite), housing ? BuildingSlot.House : BuildingSlot.Building, cranesUsed, (BuildingType)building);
        });
    }

    public static void ReceiveNetworkExchange(Guid playerId, List<ExchangeResourceInfo> exchange, bool success, string rival)
    {
        Replay(m =>
        {
            if (!success) return;
            var player = GetPlayer(playerId);
            var state = Info.Manager.GameState;
            foreach (var item in exchange)
            {
                Info.Manager.Rules.AdjustBasedOnResourceExchange(item, player, state);
            }
            state.RuleStateManager.MakeExchange(player);
            m.CheckPassButtons();
        });
    }

    /// <summary>
    /// The current player sold (negative) or bought (positive) influence; ducats is what the gold
    /// side changed by.
    /// </summary>
    public static void NetworkAdjustInfluence(int influence, int ducats)
    {
        Replay(m =>
        {
            var state = Info.Manager.GameState;
            var player = state.CurrentPlayer;
            if (influence < 0)
            {
                Info.Manager.Rules.SellInfluenceForGold(-influence, player, null);
                state.History.Add(new HistoryItem(player.ID, $"{player.Name} sold {-influence} influence", DateTime.Now));
            }
            else
            {
                Info.Manager.Rules.BuyInfluenceWithGold(influence, player, null);
                state.History.Add(new HistoryItem(player.ID, $"{player.Name} bought {influence} influence", DateTime.Now));
            }
            state.RuleStateManager.MakeExchange(player);
            m.CheckPassButtons();
        });
    }

    /// <summary>
    /// A finished garrison action: per tile (x, y, z) the change in garrison, then the payment.
    /// </summary>
    public static void AdjustNetworkGarrisons(List<int> x, List<int> y, List<int> z, List<int> changes, Guid playerId)
    {
        Replay(m =>
        {
            var state = Info.Manager.GameState;
            var player = GetPlayer(playerId);
            for (var i = 0; i < changes.Count; i++)
            {
                var tile = state.GameTiles[new Vector3(x[i], y[i], z[i])];
                ClientActions.Garrison(tile, player, changes[i]);
                var garrison = tile.GetDefensiveness().Garrison;
                state.History.Add(new HistoryItem(player.ID, $"{player.Name} changed garrison from {garrison - changes[i]} to {garrison} on tile {tile.Name}", DateTime.Now));
            }
            Info.Manager.Rules.PayForGarrisonAction(player, false);
        });
    }

    /// <summary>
    /// Conversions as a flat array of (input, output, amount) triples.
    /// </summary>
    public static void NetworkConvertResources(Guid playerId, int[] conversions)
    {
        Replay(m =>
        {
            var wanted = new List<(ResourceType, ResourceType, int)>();
            for (var i = 0; i + 2 < conversions.Length; i += 3)
            {
                wanted.Add(((ResourceType)conversions[i], (ResourceType)conversions[i + 1], conversions[i + 2]));
            }
            Info.Manager.Rules.ConvertResources(wanted, GetPlayer(playerId), Info.Manager.GameState);
        });
    }

    public static void NetworkBuildRoad(string from, string to)
    {
        Replay(m =>
        {
            var state = Info.Manager.GameState;
            var tile1 = TileAt(from, ',');
            var tile2 = TileAt(to, ',');
            if (Info.Manager.Rules.BuildRoad(tile1, tile2, state.CurrentPlayer, state, out _, out _))
            {
                tile1.EnableRoadUi(tile2);
                tile2.EnableRoadUi(tile1);
            }
        });
    }

    public static void NetworkBuildBridge(string from, string to)
    {
        Replay(m =>
        {
            var state = Info.Manager.GameState;
            var tile1 = TileAt(from, ',');
            var tile2 = TileAt(to, ',');
            if (Info.Manager.Rules.BuildBridge(tile1, tile2, state.CurrentPlayer, state, out _, out _))
            {
                tile1.ClearBridgePreviewUI(null);
                tile1.EnableRoadUi(tile2);
                tile2.ClearBridgePreviewUI(null);
                tile2.EnableRoadUi(tile1);
            }
        });
    }

    public static void NetworkBuildWonder(string tileName, Guid playerId, int work, bool foundation, int cranesUsed)
    {
        Replay(m =>
        {
            var tile = TileNamed(tileName);
            Info.Manager.Actions.BuildWonder(tile, GetPlayer(playerId), Info.Manager.GameState.PublicWorks[(PublicWorkType)work], cranesUsed, null, foundation);
        });
    }

    /// <summary>
    /// One weapon moved (direction 1) to or (-1) from a raid campaign on the tile at "x,y,z".
    /// </summary>
    public static void NetworkAdjustRaid(Guid playerId, string coordinates, int direction, string rival, int total)
    {
        Replay(m =>
        {
            var tile = TileAt(coordinates, ',');
            tile.AdjustGarrison(-direction);
            tile.CampaignCommitment += direction;
        });
    }

    /// <summary>
    /// A confirmed raid: the player's contribution to the rival's campaign, and per tile
    /// ("x;y;z;garrison") the garrison left.
    /// </summary>
    public static void NetworkFinishRaid(Guid playerId, string[] tiles, string rival, int contributions)
    {
        Replay(m =>
        {
            var city = Info.Manager.GameState.City;
            city.AdjustPlayerCampaignValue(city.Rivals.FirstOrDefault(x => x.Name == rival) ?? Rival.GetRival(rival), playerId, contributions);
            foreach (var entry in tiles)
            {
                var tile = TileAt(entry, ';');
                tile.SetGarrison(int.Parse(entry.Split(';')[3]));
                tile.CampaignCommitment = 0;
            }
        });
    }

    /// <summary>
    /// A pillage, as x, y and z lists of tiles (the target first, then the attacking tiles), the
    /// weapons each attacking tile committed, the losses (the target's first), the loot as resource
    /// and count lists, the raid score and the attacker.
    /// </summary>
    public static Task NetworkPillage(object[] args)
    {
        var x = (List<int>)args[0];
        var y = (List<int>)args[1];
        var z = (List<int>)args[2];
        var involved = (List<int>)args[3];
        var losses = (List<int>)args[4];
        var lootTypes = (List<int>)args[5];
        var lootCounts = (List<int>)args[6];
        var raidScore = (int)args[7];
        var playerId = (Guid)args[8];

        Replay(m =>
        {
            var state = Info.Manager.GameState;
            var rules = Info.Manager.Rules;
            var attacker = GetPlayer(playerId);
            var target = state.GameTiles[new Vector3(x[0], y[0], z[0])];
            var owner = GetPlayer(target.Owner);

            var attackingTiles = new List<(ITile defTile, int useSpent, int casualties)>();
            for (var i = 1; i < x.Count; i++)
            {
                attackingTiles.Add((state.GameTiles[new Vector3(x[i], y[i], z[i])], involved[i], losses[i]));
            }
            var result = new PillageResult(rules.GetAttackValues(attacker, target, state).Total, rules.GetDefendValues(owner, target, state).Total,
                attackingTiles.Sum(t => t.useSpent), target.GetDefensiveness().Garrison);
            var loot = lootTypes.Select((t, i) => new ResourcePriceInfo((ResourceType)t, lootCounts[i], 0)).ToList();

            rules.PillageTile(target, attacker, result, attackingTiles, loot, state);
            rules.AdjustScoresAfterPillage(raidScore, attacker, owner, state);
            state.History.Add(new HistoryItem(attacker.ID, attacker.Name + " pillaged " + target.Name + " for " + string.Join(", ", loot.Where(l => l.amount > 0).Select(l => $"{l.amount} {ResourceTypeHelper.GetName(l.resource, false)}")), DateTime.Now));
        });
        return Task.CompletedTask;
    }

    #endregion

    #region Undo

    /// <summary>
    /// Keeps the state at the start of the last two human actions (only with the overlay, which
    /// holds the undo button).
    /// </summary>
    private void TakeCheckpoint()
    {
        if (UiMap == null || Info.Manager.AiTurn) return;
        try
        {
            _checkpoints.Add(JsonConvert.SerializeObject(new GameManagerFactory().Build(this)));
            if (_checkpoints.Count > 2)
            {
                _checkpoints.RemoveAt(0);
            }
        }
        catch (Exception e)
        {
            Debug.Log(e.Message);
        }
    }

    /// <summary>
    /// Undoes the last action: back to the older checkpoint. Offline at once; online once every
    /// other player has allowed it.
    /// </summary>
    private void RequestUndo()
    {
        if (_checkpoints.Count == 0) return;
        var checkpoint = _checkpoints[0];
        if (!Info.NetworkController.IsNetworked)
        {
            LoadCheckpoint(checkpoint);
            return;
        }

        _undoCheckpoint = checkpoint;
        _undoRequested = true;
        _undoAcceptedBy.Clear();
        SendNetworkTrigger("RequestUndo", MyPlayer().ID, false);
        ShowUndoModal("Waiting for the other players to allow the undo", false);
    }

    /// <summary>
    /// The modal's buttons: allow or decline another player's request, or (Decline) withdraw
    /// this client's own.
    /// </summary>
    private void AnswerUndo(bool allow)
    {
        UiMap.UndoModal.Container.SetActive(false);
        if (_undoRequested)
        {
            _undoRequested = false;
            SendNetworkTrigger("CancelUndoRequest", MyPlayer().ID, false);
            return;
        }
        SendNetworkTrigger(allow ? "AcceptUndo" : "DeclineUndo", MyPlayer().ID, false);
    }

    private void ShowUndoModal(string text, bool canAllow)
    {
        if (UiMap == null) return;
        UiMap.UndoModal.Container.SetActive(true);
        UiMap.UndoModal.AllowButton.SetActive(canAllow);
        var label = UiMap.UndoModal.Text.GetComponentInChildren<TextMeshProUGUI>();
        if (label != null)
        {
            label.text = text;
        }
    }

    private void HideUndoModal()
    {
        if (UiMap != null)
        {
            UiMap.UndoModal.Container.SetActive(false);
        }
    }

    /// <summary>
    /// Loads a checkpoint into a fresh "maingame", keeping this client's network connection.
    /// </summary>
    private void LoadCheckpoint(string checkpoint)
    {
        var saveLoad = UiMap != null ? UiMap.SaveLoadMap.Panel.GetComponent<SaveLoadManager>() : null;
        if (saveLoad == null)
        {
            Debug.Log("No save panel in the scene: the undo was not loaded");
            return;
        }
        saveLoad.Load(checkpoint, Info.NetworkController);
    }

    public static void UndoRequested(Guid playerId)
    {
        Post(m => m.ShowUndoModal($"{GetPlayer(playerId)?.Name} asks to undo the last action", true));
    }

    public static void UndoRequestCancelled(Guid playerId)
    {
        Post(m => m.HideUndoModal());
    }

    public static void UndoAcceptedBy(Guid playerId)
    {
        Post(m =>
        {
            if (!m._undoRequested) return;
            m._undoAcceptedBy.Add(playerId);
            var me = MyPlayer().ID;
            if (Info.Manager.GameState.Players.Where(x => x.ID != me).All(x => m._undoAcceptedBy.Contains(x.ID)))
            {
                m._undoRequested = false;
                SendNetworkTrigger("InitiateUndo", m._undoCheckpoint, false);
                m.LoadCheckpoint(m._undoCheckpoint);
            }
        });
    }

    public static void UndoDeclinedBy(Guid playerId)
    {
        Post(m =>
        {
            m.HideUndoModal();
            if (!m._undoRequested) return;
            m._undoRequested = false;
            Debug.Log($"{GetPlayer(playerId)?.Name} declined the undo");
            SendNetworkTrigger("CancelUndoRequest", MyPlayer().ID, false);
        });
    }

    public static void UndoInitiated(string checkpoint)
    {
        Post(m => m.LoadCheckpoint(checkpoint));
    }

    #endregion
}
