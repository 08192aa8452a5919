/*
 * Holds the client's SignalR connection to the server's game hub and routes server messages to
 * game and UI handlers. OpenMultiplayer allows one Connect attempt at a time. Connect builds the
 * connection if needed, starts it, registers the named message handlers and only then publishes it
 * in the static _keepAlive field. A new instance adopts that live connection in Awake. The Closed
 * handler reconnects only while _keepAlive still points at the connection, so Disconnect stops
 * reconnection by clearing it.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR.Client;
using RulesLibrary.Implementations;
using TransportTypes;
using GameTypes = TransportTypes.GameTypes;
using UnityEngine;

public class GameHub : MonoBehaviour
{
    public HubConnection Connection;
    private static HubConnection _keepAlive;

    /// <summary>
    /// Backed by an int so it can be read and written through Interlocked.
    /// </summary>
    public bool Connected
    {
        // Comparing 1 with 1 never changes the field; the call is only an atomic read that returns
        // the current value.
        get { return Interlocked.CompareExchange(ref _connected, 1, 1) == 1; }
        set
        {
            // Each branch flips the flag only from the opposite state, so setting the current
            // value does nothing.
            if (value)
                Interlocked.CompareExchange(ref _connected, 1, 0);
            else
                Interlocked.CompareExchange(ref _connected, 0, 1);
        }

    }

    private int _connected;

    /// <summary>
    /// Set before Connect starts and cleared only when Connect fails, so after a success further
    /// OpenMultiplayer calls do nothing.
    /// </summary>
    private bool tryingToConnect = false;

    /// <summary>
    /// The static field outlives any single instance, so a new instance, for example after a scene
    /// reload, reuses the connection that is already live instead of opening another.
    /// </summary>
    private void Awake()
    {
        if (_keepAlive != null)
        {
            Connected = true;
            Connection = _keepAlive;
        }
    }

    public void OpenMultiplayer()
    {
        // Connect is started but not awaited; its failures are caught and logged inside it.
        if (!tryingToConnect)
        {
            tryingToConnect = true;
            Connect();
        }
    }

    private void OnApplicationQuit()
    {
        Disconnect();
    }
    
    public void Disconnect()
    {
        // Cleared first so the Closed handler sees the connection is released and does not restart
        // it after the stops below.
        _keepAlive = null;

        if (Connection != null && Connection.State == HubConnectionState.Connected)
            Connection.StopAsync();

        if (SetupLogic.Connection != null && SetupLogic.Connection.State == HubConnectionState.Connected)
            SetupLogic.Connection.StopAsync();
    }

    private void InitConnection()
    {
        Connection = new HubConnectionBuilder()
            .WithUrl(Account.HomeAddress + "/gameHub")
            .Build();
        // The client waits five minutes without server messages before it treats the link as lost.
        // It pings every ten seconds.
        Connection.ServerTimeout = TimeSpan.FromMinutes(5);
        Connection.KeepAliveInterval = TimeSpan.FromSeconds(10);
        // Unless Disconnect released the connection, reconnects after a random whole-second delay
        // of 0 to 4 seconds, since Range with ints excludes the upper bound. This spreads out
        // clients that dropped together.
        Connection.Closed += async error =>
        {
            // Checked again after the delay because Disconnect may run while the handler is
            // waiting.
            if (_keepAlive != Connection)
                return;
            await Task.Delay(UnityEngine.Random.Range(0, 5) * 1000);
            if (_keepAlive != Connection)
                return;
            await Connection.StartAsync();
        };
    }

    private async Task Connect()
    {
        try
        {
            // After a failed attempt the built connection is kept, so a retry only calls
            // StartAsync again.
            if (Connection == null)
            {
                InitConnection();
            }
            await Connection.StartAsync();
            // Handlers are registered after the start succeeds. If StartAsync throws, the catch
            // runs and none are added.
            Connected = true;
            Connection.On("Joined", GameManager.Joined);

            Connection.On("PassPhase", GameManager.PassPhaseInit);

            #region On Events

            Connection.On<string, Guid>("TileBought", GameManager.CompleteNetworkBuy);
            Connection.On("PhaseAdvanced", () =>
            {
                GameManager.AdvancePhaseComplete = true;
            });
            Connection.On<string, Guid>("NetworkResourceFarmed", GameManager.ReceiveNetworkedFarmed);
            Connection.On<string, Guid, int, string>("NetworkResourcePlanted", GameManager.ReceiveNetworkedPlanted);
            Connection.On("EndAction", GameManager.ReceiveEndAction);
            Connection.On<string, Guid, int, int, int>("NetworkBuildingBuilt", GameManager.ReceiveNetworkedBuilding);
            Connection.On<string, Guid, int, int, bool, int>("NetworkBuildingUpgraded",
                GameManager.ReceiveNetworkedUpgrade);
            // The second argument arrives as a JSON string and is deserialized into the list of
            // exchanged resources before GameManager sees it.
            Connection.On<Guid, string, bool, string>("ExchangeResources",
                (x, y, z, a) => { GameManager.ReceiveNetworkExchange(x, JsonConvert.DeserializeObject<List<ExchangeResourceInfo>>(y), z, a); });
            Connection.On<Guid, Guid, DateTime>("TradeRequestInit",
                (x, y, z) => { GameManager.ReceiveNetworkTrade(x, y, z); });
            Connection.On<Guid, bool, DateTime>("TradeRequestResponse", GameManager.HandleNetworkTradeResponse);
            Connection.On<Guid, DateTime>("CancelTradeAfterDiscussion", GameManager.ReceiveCancelTradeAfterDiscussion);
            Connection.On<int, int>("AdjustInfluence", GameManager.NetworkAdjustInfluence);

            Connection.On<GameTypes.ResourceType, GameTypes.ResourceType, int, DateTime>(
                "AdjustTradeResource", TradeModalLogic.AdjustTradeResource);
            Connection.On<GameTypes.ResourceType, GameTypes.ResourceType, int, DateTime>(
                "CreateTradeResource", TradeModalLogic.CreateTradeResource);
            Connection.On<int>("DeleteTradeResource", TradeModalLogic.DeleteTradeResource);
            Connection.On("DeleteTradeResourceAcknowledged", TradeModalLogic.ReleaseDeleteItemLock);
            Connection.On("CreateTradeResourceAcknowledged", TradeModalLogic.ReleaseAddItemLock);
            Connection.On<bool, string>("NetworkTradeAcceptDeal", TradeModalLogic.HandlePartnerChangingAcceptState);
            Connection.On<bool?>("AgreedToTrade", TradeModalLogic.HandleTradeAgreement);
            Connection.On<List<int>, List<int>, List<int>, List<int>, Guid>("GarrisonFinished",
                GameManager.AdjustNetworkGarrisons);
            Connection.On<Guid, int[]>("ConvertedResources", GameManager.NetworkConvertResources);

            Connection.On<Guid>("UndoRequested", GameManager.UndoRequested);
            Connection.On<Guid>("UndoRequestCancelled", GameManager.UndoRequestCancelled);
            Connection.On<Guid>("UndoAcceptedBy", GameManager.UndoAcceptedBy);
            Connection.On<Guid>("UndoDeclinedBy", GameManager.UndoDeclinedBy);

            Connection.On<string, string>("BuildRoadN", GameManager.NetworkBuildRoad);
            Connection.On<string, string>("BuildBridgeN", GameManager.NetworkBuildBridge);
            Connection.On<string>("UndoInitiated", GameManager.UndoInitiated);
            Connection.On<string[]>("NetworkClear", GameBoardDrawings.GetNetworkClear);
            Connection.On<Guid, Guid, string, DateTime, string[], int
            >("NetworkDraw", GameBoardDrawings.GetNetworkDrawData);

            Connection.On<Guid, string, int, string, int>("NetworkAdjustRaid", GameManager.NetworkAdjustRaid);
            Connection.On<Guid, string[], string, int>("NetworkFinishRaid", GameManager.NetworkFinishRaid);
            // This message uses the overload that takes an array of argument types. The array
            // lists the nine arguments in order: seven int lists, an int and a Guid.
            Connection.On("PillageFinished", new[]{
                typeof(List<int>),
                typeof(List<int>),
                typeof(List<int>),
                typeof(List<int>),
                typeof(List<int>),
                typeof(List<int>),
                typeof(List<int>),
                typeof(int),
                typeof(Guid)
                }, GameManager.NetworkPillage);

            Connection.On<string, Guid, int, bool, int>("BuiltWonder", GameManager.NetworkBuildWonder);

            #endregion

            // Published last, so Awake and the Closed handler only ever see a connection whose
            // start and handler registration both finished.
            _keepAlive = Connection;
        }
        catch (Exception e)
        {
            Debug.Log(e.Message);
            Debug.Log(e.StackTrace);
            // Reset so OpenMultiplayer can start another attempt.
            tryingToConnect = false;
        }
    }
}
