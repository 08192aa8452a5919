// Stand-in for the game's server: not a rebuild of it, only the two SignalR hubs the client
// connects to, /chatHub (accounts, lobby, rooms, chat) and /gameHub (a room's game messages), kept
// in memory. Each hub method is one the client invokes; it answers with the handler the client
// registers for it. Start it with --urls http://127.0.0.1:PORT and point the client at it with
// GAME_SERVER_ADDRESS.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.DependencyInjection;
using TransportTypes;

namespace GameServer
{
    public static class Server
    {
        public static void Main(string[] args) => Build(args).Run();

        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            // An undo checkpoint or a saved game is a whole save, over SignalR's 32 KB default.
            builder.Services.AddSignalR(o => o.MaximumReceiveMessageSize = 16 * 1024 * 1024);
            var app = builder.Build();
            app.MapHub<ChatHub>("/chatHub");
            app.MapHub<GameHub>("/gameHub");
            return app;
        }
    }

    /// <summary>Accounts (name and PIN), rooms and chat.</summary>
    public class ChatHub : Hub
    {
        static readonly Dictionary<string, string> Users = new Dictionary<string, string>();
        static readonly Dictionary<string, RoomDetails> Rooms = new Dictionary<string, RoomDetails>();
        static readonly object Gate = new object();

        static bool Known(string user, string pin)
        {
            lock (Gate) return user != null && Users.TryGetValue(user, out var known) && known == pin;
        }

        public Task CreateUser(string user, string pin)
        {
            bool created;
            lock (Gate) created = !string.IsNullOrWhiteSpace(user) && Users.TryAdd(user, pin);
            return Clients.Caller.SendAsync("ValidateUserCreation", created ? 1 : 0);
        }

        public Task ValidateLogin(string user, string pin) => Clients.Caller.SendAsync("ValidateLoginResponse", Known(user, pin));

        public Task AskForLogin(string user, string pin, string version) => Clients.Caller.SendAsync("AskForLoginResponse", Known(user, pin));

        public Task GetRooms()
        {
            List<RoomDetails> rooms;
            lock (Gate) rooms = Rooms.Values.Select(x => x.Clone()).ToList();
            return Clients.Caller.SendAsync("GetRooms", rooms);
        }

        public async Task CreateRoom(string name, string password, string user, string pin, string version)
        {
            var room = new RoomDetails { RoomName = name, Password = password ?? "", Host = user, HostVersion = version, MemberCount = 1 };
            room.Members.Add(new MemberDetails(user) { Version = version });
            lock (Gate)
            {
                if (!Known(user, pin) || string.IsNullOrWhiteSpace(name) || !Rooms.TryAdd(name, room)) room = null;
                else room = room.Clone();
            }
            if (room == null) return;
            await Groups.AddToGroupAsync(Context.ConnectionId, name);
            await Clients.Caller.SendAsync("RoomCreated", room);
        }

        public async Task JoinRoom(string name, string password, string user, string pin, string version)
        {
            RoomDetails room = null;
            lock (Gate)
            {
                if (Known(user, pin) && Rooms.TryGetValue(name ?? "", out var found) && found.Password == (password ?? ""))
                {
                    if (found.Members.All(x => x.Name != user)) found.Members.Add(new MemberDetails(user) { Version = version });
                    found.MemberCount = found.Members.Count;
                    room = found.Clone();
                }
            }
            if (room == null)
            {
                await Clients.Caller.SendAsync("JoinResult", null, "Could not join the room.");
                return;
            }
            await Groups.AddToGroupAsync(Context.ConnectionId, name);
            await Clients.Caller.SendAsync("JoinResult", room, "Joined.");
            await Clients.OthersInGroup(name).SendAsync("Joined", user, true, DateTime.Now);
        }

        public async Task LeaveRoom(string name, string user, string pin, string version)
        {
            lock (Gate)
            {
                if (Rooms.TryGetValue(name ?? "", out var room))
                {
                    room.Members.RemoveAll(x => x.Name == user);
                    room.MemberCount = room.Members.Count;
                    if (room.MemberCount == 0) Rooms.Remove(name);
                }
            }
            await Groups.RemoveFromGroupAsync(Context.ConnectionId, name);
            await Clients.Group(name).SendAsync("Joined", user, false, DateTime.Now);
        }

        public Task MessageGroup(string user, string room, Guid key, string message, string pin) =>
            Clients.OthersInGroup(room).SendAsync("TransmitMessage", user, room, message, DateTime.Now);

        public Task SendMessage(string user, string pin, string message) => Clients.Others.SendAsync("ReceiveMessage", user, message);

        public Task StartNetworkGame(string room, string details, int seed, string guid)
        {
            lock (Gate) if (Rooms.TryGetValue(room, out var found)) found.GameStarted = true;
            return Clients.OthersInGroup(room).SendAsync("SetupNetworkedGame", room, details, seed, guid);
        }

        public Task StartSavedNetworkGame(string room, string game)
        {
            lock (Gate) if (Rooms.TryGetValue(room, out var found)) found.GameStarted = true;
            return Clients.OthersInGroup(room).SendAsync("SetupSavedNetworkedGame", room, game);
        }

        public void HeartbeatResponse(string user) { }
    }

    /// <summary>
    /// A room's game: each move is relayed to the room under the name of the handler the client
    /// registers for it. A trailing bool says who gets it: true (drawings) the whole room, the
    /// sender too; false (moves) the others only. It is not relayed.
    /// </summary>
    public class GameHub : Hub
    {
        Task Relay(string room, bool all, string handler, params object[] args) =>
            (all ? Clients.Group(room) : Clients.OthersInGroup(room)).SendCoreAsync(handler, args);

        public async Task JoinGame(string room, Guid key, string password, string user)
        {
            await Groups.AddToGroupAsync(Context.ConnectionId, room);
            await Clients.Caller.SendAsync("Joined");
        }

        public async Task BuyTile(string room, Guid key, string tile, Guid player)
        {
            await Clients.OthersInGroup(room).SendAsync("TileBought", tile, player);
            await Clients.Group(room).SendAsync("PhaseAdvanced");
        }

        public Task PassPhase(string room, Guid key, bool all) => Relay(room, all, "PassPhase");
        public Task EndAction(string room, Guid key, bool all) => Relay(room, all, "EndAction");
        public Task PlantedResource(string room, Guid key, object tile, object player, object resource, object source, bool all) => Relay(room, all, "NetworkResourcePlanted", tile, player, resource, source);
        public Task FarmedResource(string room, Guid key, object tile, object player, bool all) => Relay(room, all, "NetworkResourceFarmed", tile, player);
        public Task BuiltBuilding(string room, Guid key, object tile, object player, object type, object slot, object cranes, bool all) => Relay(room, all, "NetworkBuildingBuilt", tile, player, type, slot, cranes);
        public Task UpgradedBuilding(string room, Guid key, object tile, object player, object type, object slot, object housing, object cranes) => Relay(room, false, "NetworkBuildingUpgraded", tile, player, type, slot, housing, cranes);
        public Task BuiltWonder(string room, Guid key, object tile, object player, object type, object foundation, object cranes, bool all) => Relay(room, all, "BuiltWonder", tile, player, type, foundation, cranes);
        public Task ConvertedResources(string room, Guid key, object player, object amounts, bool all) => Relay(room, all, "ConvertedResources", player, amounts);
        public Task GarrisonFinished(string room, Guid key, object x, object y, object z, object count, object player, bool all) => Relay(room, all, "GarrisonFinished", x, y, z, count, player);
        public Task PillageFinished(string room, Guid key, object x, object y, object z, object attackers, object lost, object loot, object counts, object score, object player, bool all) => Relay(room, all, "PillageFinished", x, y, z, attackers, lost, loot, counts, score, player);
        public Task AdjustRaid(string room, Guid key, object player, object tile, object direction, object rival, object contributions, bool all) => Relay(room, all, "NetworkAdjustRaid", player, tile, direction, rival, contributions);
        public Task FinishRaid(string room, Guid key, object player, object tiles, object rival, object contributions, bool all) => Relay(room, all, "NetworkFinishRaid", player, tiles, rival, contributions);
        public Task BuildRoad(string room, Guid key, object from, object to, bool all) => Relay(room, all, "BuildRoadN", from, to);
        public Task BuildBridge(string room, Guid key, object from, object to, bool all) => Relay(room, all, "BuildBridgeN", from, to);
        public Task AdjustInfluence(string room, Guid key, object x, object y, bool all) => Relay(room, all, "AdjustInfluence", x, y);
        public Task ExchangeResources(string room, Guid key, object player, object exchange, object selling, object rival) => Relay(room, false, "ExchangeResources", player, exchange, selling, rival);

        public Task TradeRequestInit(string room, Guid key, object target, object trade, object time) => Relay(room, false, "TradeRequestInit", target, trade, time);
        public Task TradeRequestResponse(string room, Guid key, object trade, object accepted, object time) => Relay(room, false, "TradeRequestResponse", trade, accepted, time);
        public Task CancelTradeAfterDiscussion(string room, Guid key, object trade, object time) => Relay(room, false, "CancelTradeAfterDiscussion", trade, time);
        public Task AdjustTradeResource(string room, Guid key, object from, object to, object amount, object time) => Relay(room, false, "AdjustTradeResource", from, to, amount, time);
        public Task CreateTradeResource(string room, Guid key, object from, object to, object amount, object time) => Relay(room, false, "CreateTradeResource", from, to, amount, time);
        public Task DeleteTradeResource(string room, Guid key, object index) => Relay(room, false, "DeleteTradeResource", index);
        public Task DeleteTradeResourceAcknowledged(string room, Guid key, bool all) => Relay(room, all, "DeleteTradeResourceAcknowledged");
        public Task CreateTradeResourceAcknowledged(string room, Guid key, bool all) => Relay(room, all, "CreateTradeResourceAcknowledged");
        public Task NetworkTradeAcceptDeal(string room, Guid key, object accept, object user) => Relay(room, false, "NetworkTradeAcceptDeal", accept, user);
        public Task AgreedToTrade(string room, Guid key, object agree) => Relay(room, false, "AgreedToTrade", agree);

        public Task RequestUndo(string room, Guid key, object player, bool all) => Relay(room, all, "UndoRequested", player);
        public Task CancelUndoRequest(string room, Guid key, object player, bool all) => Relay(room, all, "UndoRequestCancelled", player);
        public Task AcceptUndo(string room, Guid key, object player, bool all) => Relay(room, all, "UndoAcceptedBy", player);
        public Task DeclineUndo(string room, Guid key, object player, bool all) => Relay(room, all, "UndoDeclinedBy", player);
        public Task InitiateUndo(string room, Guid key, object checkpoint, bool all) => Relay(room, all, "UndoInitiated", checkpoint);

        public Task DrawStart(string room, Guid key, object player, object id, object colour, object created, object points, object index, bool all) => Relay(room, all, "NetworkDraw", player, id, colour, created, points, index);
        public Task DrawClear(string room, Guid key, object lines, bool all) => Relay(room, all, "NetworkClear", lines);
    }
}
