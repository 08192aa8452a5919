/*
 * Plays networked games in which this process is one client and a plain SignalR connection on the
 * game hub acts as the other. StartNetworkedGame has a host open a room, and this player logs in
 * and joins it. It then connects the other connection to the game hub with three listened events.
 * Finally the host starts the game, with this player at seat 0 and the host at seat 1. Each test
 * then acts on one side and checks that the other side got the move exactly once, with nothing
 * echoed back. The last test instead hosts a saved game from this side and checks that both
 * members get the same game.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Assets.GameBase;
using Microsoft.AspNetCore.SignalR.Client;
using Newtonsoft.Json;
using RulesLibrary.Implementations;
using TransportTypes;
using UnityEngine;
using Xunit;
using static GameTests;
using static LobbyTests;
using Object = UnityEngine.Object;

/// <summary>
/// A networked game: this process's player joins a room and its game is started by the room's
/// host, a plain hub connection that stands for the other client's process.
/// </summary>
[Collection("server")]
public class NetworkTests
{
    readonly ServerFixture _server;
    /// <summary>
    /// xUnit makes a new instance for each test, so every test gets its own room name.
    /// </summary>
    readonly string _room = Unique("hall");
    HubConnection _other;
    /// <summary>
    /// Holds each listened event's name and arguments in arrival order. Handlers run off the test
    /// thread, so the collection is thread-safe.
    /// </summary>
    readonly BlockingCollection<(string, object[])> _received = new BlockingCollection<(string, object[])>();

    public NetworkTests(ServerFixture server) => _server = server;

    /// <summary>
    /// Logs in, joins the host's room, and plays the game the host starts: this player first, the
    /// host second, then any guests. The host's game connection records what reaches it.
    /// </summary>
    void StartNetworkedGame(int guests = 0)
    {
        var hostName = Unique("host");
        var (chat, _) = Host(_server.Address, hostName, _room);
        LogIn(Unique("eve"));
        JoinRoom(_room, "secret");
        RunUntil(() => GameObject.Find("LobbyRoomPanel") != null);

        _other = new HubConnectionBuilder().WithUrl(_server.Address + "/gameHub").Build();
        // Handlers are registered before StartAsync, so no event that arrives early goes unheard.
        foreach (var (name, types) in new[] { ("PassPhase", System.Type.EmptyTypes), ("TradeRequestInit", new[] { typeof(Guid), typeof(Guid), typeof(DateTime) }), ("UndoInitiated", new[] { typeof(string) }) })
            _other.On(name, types, args => { _received.Add((name, args)); return System.Threading.Tasks.Task.CompletedTask; });
        _other.StartAsync().Wait();
        // Joined under the host's name before the game starts, so the listeners are in place for
        // the first move.
        _other.InvokeAsync("JoinGame", _room, Guid.Empty, "", hostName).Wait();

        var details = new Dictionary<int, PlayerDetails> { { 0, new PlayerDetails(Account.UserName, "Knight") }, { 1, new PlayerDetails(hostName, "Knight") } };
        // Guests take seats 2 onward; for example, guests: 3 gives five players.
        for (var i = 0; i < guests; i++) details.Add(i + 2, new PlayerDetails("guest" + i, "Knight"));
        chat.InvokeAsync("StartNetworkGame", _room, JsonConvert.SerializeObject(details), 7, Guid.NewGuid().ToString()).Wait();
        // Waits for board tiles and for this client's own game hub connection ID, then runs one
        // more frame so the board is ready.
        RunUntil(() => GameManager.Info?.Manager?.GameState?.GameTiles != null && Object.FindObjectOfType<GameHub>()?.Connection?.ConnectionId != null);
        Program.RunFrame();
    }

    /// <summary>
    /// The index is the seat in the game's player list.
    /// </summary>
    static PlayerState Player(int index) => GameManager.Info.Manager.GameState.Players[index];

    [Fact]
    public void AMoveReachesTheOtherClientAndTheirsIsAppliedHereOnce()
    {
        StartNetworkedGame();
        Type("PassPhase");
        RunUntil(() => _received.Any(x => x.Item1 == "PassPhase"));
        // After this player passes, the turn is with seat 1.
        Assert.Equal(Player(1), GameManager.Info.Manager.GameState.CurrentPlayer);

        // The other client's pass is applied here and moves the game to phase 1. A single
        // PassPhase record shows that applying it did not send it back out.
        _other.InvokeAsync("PassPhase", _room, Guid.Empty, false).Wait();
        RunUntil(() => GameManager.Info.Manager.GameState.CurrentPhase == 1);
        Assert.Single(_received, x => x.Item1 == "PassPhase");
    }

    [Fact]
    public void ATradeRequestReachesTheOtherClientOnceAndTheirsIsTakenInWithoutALoop()
    {
        StartNetworkedGame();
        var trade = Guid.NewGuid();
        // Argument 1 of the TradeRequestInit that goes out is this trade's ID, passed second in
        // the call.
        GameManager.SetNetworkTrade(Player(1).ID, trade, DateTime.Now);
        RunUntil(() => _received.Any(x => x.Item1 == "TradeRequestInit"));
        Assert.Equal(trade, (Guid)_received.Single().Item2[1]);

        // Now the other player's turn: their request, to this player.
        Type("PassPhase");
        // It is now seat 1's turn, and the other client asks this player to trade.
        _other.InvokeAsync("TradeRequestInit", _room, Guid.Empty, Player(0).ID, Guid.NewGuid(), DateTime.Now).Wait();
        RunUntil(() => GameManager.GetTradePartner() == Player(1));
        // Still one record: taking the request in sent nothing back.
        Assert.Single(_received, x => x.Item1 == "TradeRequestInit");
    }

    [Fact]
    public void AnUndoCheckpointOfAWholeGameReachesTheOtherClient()
    {
        StartNetworkedGame(guests: 3);
        // The five-seat game is built into its save form and serialised as the checkpoint.
        var checkpoint = JsonConvert.SerializeObject(new GameManagerFactory().Build(Object.FindObjectOfType<GameManager>()));
        // As a hub argument the save is a quoted string: over SignalR's default 32 KB message.
        Assert.True(JsonConvert.SerializeObject(checkpoint).Length > 32 * 1024);

        GameManager.SendNetworkTrigger("InitiateUndo", checkpoint, false);
        RunUntil(() => _received.Any(x => x.Item1 == "UndoInitiated"));
        // The checkpoint must arrive unchanged, even though it is larger than the default message
        // size.
        Assert.Equal(checkpoint, _received.Single().Item2[0]);
    }

    [Fact]
    public void ASavedGameStartsInItsRoomForEveryMember()
    {
        // The game is first started locally with both names, then built into a save that is
        // replayed in a room.
        var (me, other) = (Unique("fay"), Unique("gus"));
        var details = new Dictionary<int, PlayerDetails> { { 0, new PlayerDetails(me, "Knight") }, { 1, new PlayerDetails(other, "Knight") } };
        GameTests.StartGame(details);
        var saved = new GameManagerFactory().Build(Object.FindObjectOfType<GameManager>());

        // This player hosts the room; the other joins it.
        var (chat, _) = Host(_server.Address, other);
        string received = null;
        // The other member only records the saved-game text it is sent.
        chat.On<string, string>("SetupSavedNetworkedGame", (room, game) => received = game);
        LogIn(me);
        Type("click MultiplayerButton");
        RunUntil(() => GameObject.Find("LobbyPanel") != null);
        // A room left before: its members are not counted in the next one.
        Type("click CreateServerButton", $"type RoomNameInput {_room}-before", "type RoomPasswordInput secret", "click RoomCreateButton");
        RunUntil(() => GameObject.Find("LobbyRoomPanel") != null);
        Type("click QuitServerButton");
        RunUntil(() => GameObject.Find("LobbyRoomPanel") == null);
        Type("click CreateServerButton", $"type RoomNameInput {_room}", "type RoomPasswordInput secret", "click RoomCreateButton");
        RunUntil(() => GameObject.Find("LobbyRoomPanel") != null);
        // The other member joins this player's room with the same password, making two members.
        chat.InvokeAsync("JoinRoom", _room, "secret", other, "99", AppStartSettings.BuildVersion()).Wait();
        RunUntil(() => GameObject.Find("LobbyMembers").transform.childCount == 2);

        // The save is handed to the room's logic under the name "saved" before Start is clicked.
        Object.FindObjectOfType<LobbyRoomLogic>().InitNetworkedSave("saved", saved);
        Type("click StartGameButton");
        RunUntil(() => received != null && GameManager.Info?.Manager?.GameState?.GameTiles != null && Object.FindObjectOfType<GameHub>()?.Connection?.ConnectionId != null);
        // The other member's copy and this client's running game must both carry the saved game's
        // ID.
        Assert.Equal(saved.GameId, JsonConvert.DeserializeObject<GameManagerStruct>(received).GameId);
        Assert.Equal(saved.GameId, GameManager.Info.Manager.GameId.ToString());
        Assert.True(GameManager.Info.NetworkController.IsNetworked);
    }
}
