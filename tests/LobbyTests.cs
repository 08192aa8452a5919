/*
 * Drives the multiplayer scene through typed commands against a game server started in this
 * process. The other side of a room is a plain SignalR hub connection. ServerFixture starts the
 * server once for the collection, on a free loopback port, and publishes its address through
 * GAME_SERVER_ADDRESS. The tests combine Host, LogIn and JoinRoom in that order: a room is hosted,
 * this player logs in, then joins it. Other test classes reuse the same helpers. Names get random
 * suffixes because the one server keeps accounts and rooms across tests. Every wait goes through
 * RunUntil, which keeps running frames so UI and network callbacks move on.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.DependencyInjection;
using UnityEngine;
using Object = UnityEngine.Object;
using Xunit;
using static GameTests;

/// <summary>
/// The game server stand-in, started once for the tests that talk to it (the client's hub
/// connections are static and outlive a test); the client is pointed at it.
/// </summary>
[CollectionDefinition("server")]
public class ServerCollection : ICollectionFixture<ServerFixture> { }

public class ServerFixture : IDisposable
{
    readonly Microsoft.AspNetCore.Builder.WebApplication _app;
    public readonly string Address;

    public ServerFixture()
    {
        // Port 0 lets the operating system pick a free port; the Warning level keeps the server's
        // log output short.
        _app = GameServer.Server.Build(new[] { "--urls", "http://127.0.0.1:0", "--Logging:LogLevel:Default=Warning" });
        _app.StartAsync().Wait();
        // The real address, with the chosen port, is only known once the server has started.
        Address = _app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
        // Set process-wide before any test in the collection connects.
        Environment.SetEnvironmentVariable("GAME_SERVER_ADDRESS", Address);
    }

    /// <summary>
    /// Blocks until the server has stopped.
    /// </summary>
    public void Dispose() => _app.StopAsync().Wait();
}

/// <summary>
/// Accounts, rooms and chat: the intro scene's own classes driven by typed input, against the
/// server stand-in; the other room member is a plain hub connection.
/// </summary>
[Collection("server")]
public class LobbyTests
{
    readonly ServerFixture _server;
    public LobbyTests(ServerFixture server) => _server = server;

    internal static void Type(params string[] lines)
    {
        // The lines run in order with no frame in between; waits are left to the caller.
        foreach (var line in lines) Program.Handle(line);
    }

    /// <summary>
    /// Returns null when the object or its text is missing, so RunUntil can poll it before the UI
    /// exists without throwing.
    /// </summary>
    static string Shown(string name) => GameObject.Find(name)?.GetComponentInChildren<TMPro.TMP_Text>()?.text;

    /// <summary>
    /// Six hex characters of a new GUID keep names apart across tests that share the one server.
    /// </summary>
    internal static string Unique(string name) => name + Guid.NewGuid().ToString("N").Substring(0, 6);

    internal static void LogIn(string user)
    {
        // The scene is loaded fresh and given one frame so its objects exist before the clicks. A
        // new account is then created with pin 1234.
        Program.LoadScene("multiplayer");
        Program.RunFrame();
        Type("click UpdateAccountInfoButton", $"type AccountInput {user}", "type PinInput 1234", "click CreateAccountButton");
        RunUntil(() => Account.IsConnected && Account.UserName == user);
    }

    /// <summary>
    /// A second user on its own connection, hosting a room with a password when one is named. The
    /// tests wait on it synchronously: the player's frames make the test thread the main thread.
    /// </summary>
    internal static (HubConnection, BlockingCollection<object[]>) Host(string address, string user, string room = null)
    {
        var host = new HubConnectionBuilder().WithUrl(address + "/chatHub").Build();
        // Collects what arrives on this connection, so the test thread can take it with a timeout.
        var received = new BlockingCollection<object[]>();
        // Only the event name, the user and the flag are kept; the time is dropped, so records
        // compare equal to fixed arrays.
        host.On<string, bool, DateTime>("Joined", (u, j, t) => received.Add(new object[] { "Joined", u, j }));
        host.On<string, string, string, DateTime>("TransmitMessage", (u, g, m, t) => received.Add(new object[] { "TransmitMessage", u, m }));
        host.StartAsync().Wait();
        // Each call is waited on, so the user, and the room when named, exist before the test goes
        // on. Rooms made here always use the password secret.
        host.InvokeAsync("CreateUser", user, "99").Wait();
        if (room != null) host.InvokeAsync("CreateRoom", room, "secret", user, "99", AppStartSettings.BuildVersion()).Wait();
        return (host, received);
    }

    internal static void JoinRoom(string room, string password)
    {
        Type("click MultiplayerButton");
        RunUntil(() => GameObject.Find("LobbyPanel") != null);
        Type("click RefreshButton");
        // Waits first for any entry with text, then for this room by name, since the list can fill
        // before this room appears.
        RunUntil(() => GameObject.Find("LobbyListScroll").transform.childCount > 0 && Shown("LobbyListScroll") != null);
        RunUntil(() => Object.FindObjectsOfType<ServerItemClick>().Any(x => x.GetComponentInChildren<TMPro.TMP_Text>().text == room));
        Type($"click {room}", "click JoinServerButton", $"type JoinRoomPasswordInput {password}", "click RoomJoinButton");
    }

    [Fact]
    public void AccountsRefuseAWrongPinAndATakenNameAndRememberANewUser()
    {
        var taken = Unique("ann");
        // The name is made taken by creating it on a connection that is then dropped.
        Host(_server.Address, taken).Item1.DisposeAsync();
        Program.LoadScene("multiplayer");
        Program.RunFrame();

        // A wrong pin for an existing name, then an attempt to create that same name, each checked
        // by its warning text.
        Type("click UpdateAccountInfoButton", $"type AccountInput {taken}", "type PinInput 0000", "click LoginAccountButton");
        RunUntil(() => Shown("WarningText") == "Invalid credentials.");
        Type($"type AccountInput {taken}", "type PinInput 5555", "click CreateAccountButton");
        RunUntil(() => Shown("WarningText") == "User exists.");

        var user = Unique("ben");
        Type($"type AccountInput {user}", "type PinInput 4321", "toggle RememberPinToggle on", "click CreateAccountButton");
        RunUntil(() => Account.IsConnected && Account.UserName == user);
        // With the remember toggle on, the pin is written to the config.
        Assert.Equal((user, "4321"), GameConfiguration.GetUserNameAndPin());
    }

    [Fact]
    public void ARoomWithAPasswordRefusesAWrongOneAndLetsTheRightOneIn()
    {
        var room = Unique("hall");
        var (host, received) = Host(_server.Address, Unique("host"), room);
        LogIn(Unique("cleo"));

        JoinRoom(room, "wrong");
        // After a wrong password the dialog stays open, so only the password is retyped.
        RunUntil(() => GameObject.Find("LoginFailureText") != null);
        Type("type JoinRoomPasswordInput secret", "click RoomJoinButton");
        // Two members: the host and this player.
        RunUntil(() => GameObject.Find("LobbyRoomPanel") != null && GameObject.Find("LobbyMembers").transform.childCount == 2);

        // Waits up to five seconds for the host to hear the join; the record names this player
        // with the flag true.
        Assert.True(received.TryTake(out var joined, 5000));
        Assert.Equal(new object[] { "Joined", Account.UserName, true }, joined);
        host.DisposeAsync();
    }

    [Fact]
    public void ChatLinesReachTheOtherMembersOfTheRoom()
    {
        var room = Unique("hall");
        var (host, received) = Host(_server.Address, Unique("host"), room);
        LogIn(Unique("dora"));
        JoinRoom(room, "secret");
        RunUntil(() => GameObject.Find("LobbyRoomPanel") != null);

        Type("type MessageInputField good morning", "click SendMessageButton");
        RunUntil(() => received.Any(x => (string)x[0] == "TransmitMessage"));
        Assert.Equal(new object[] { "TransmitMessage", Account.UserName, "good morning" }, received.First(x => (string)x[0] == "TransmitMessage"));

        // The host's reply to the room must show up in this client's message list.
        host.InvokeAsync("MessageGroup", "host", room, Guid.Empty, "welcome", "99").Wait();
        RunUntil(() => GameObject.Find("LobbyMessageScroll").GetComponentsInChildren<TMPro.TMP_Text>().Any(x => x.text == "welcome"));
        host.DisposeAsync();
    }
}
