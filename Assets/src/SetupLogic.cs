/*
 * Drives the main menu's mode choices and the network side of the lobby. Connect creates the
 * shared static HubConnection on first use, re-registers every inbound handler so that none is
 * bound twice, and starts the connection; EnterLobby, CheckUser and CreateUser all go through it.
 * Login and UpdateLobbyList store the hub's results, and Update reads them each frame to request
 * rooms, show the account warning or switch to the lobby panel.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR.Client;
using Newtonsoft.Json;
using TMPro;
using TransportTypes;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// Menu actions and the SignalR hub connection. The hub callbacks run off the main thread, so their
/// results are handed to Update through fields guarded by _stateLock.
/// </summary>
public class SetupLogic : MonoBehaviour
{
    public static HubConnection Connection;

    private LobbyLogic _logic;

    private Guid ID = Guid.NewGuid();

    /// <summary>
    /// Starts signalled. WaitOne takes the signal so only one caller goes on at a time, and Set
    /// passes it to the next caller.
    /// </summary>
    private AutoResetEvent _stateLock = new AutoResetEvent(true);
    private bool closed;

    /// <summary>
    /// Null means no login answer is waiting. True or false is the server's AskForLoginResponse,
    /// which Update reads and then clears.
    /// </summary>
    private bool? CanLogin;

    /// <summary>
    /// When not null, rooms have arrived and Update still has to bring up the lobby panel.
    /// </summary>
    private List<RoomDetails> UpdateLobby;

    // Start is called before the first frame update
    void Start()
    {
        GameBoardMovement.Reset();
        _logic = SettingsUiMap.Instance.LobbyPanel.Panel.GetComponent<LobbyLogic>();
    }

    public void EnterLobby()
    {
        if (Connection?.State == HubConnectionState.Connected && Account.IsConnected)
        {
            // Connect(false) is not awaited. When the connection is already Connected it reaches
            // no await, so the handlers are registered before the two InvokeAsync calls below, and
            // no error modal is shown on failure.
            Connect(false);
            Connection.InvokeAsync("SendMessage", Account.UserName, Account.Pin, "Connected to lobby");

            // The server answers through AskForLoginResponse, which Login receives.
            Connection.InvokeAsync("AskForLogin", Account.UserName, Account.Pin, AppStartSettings.BuildVersion());
        }
        else
        {
            // When there is no live connection or no logged-in account, the account form opens
            // instead.
            GameObject.FindObjectOfType<Account>().Open(false);
        } 
    }
    /// <summary>
    /// The result arrives later through ValidateLoginResponse and goes to Account, not back through
    /// this task.
    /// </summary>
    public async Task CheckUser(string user, string pin)
    {
        await Connect();
        await Connection.InvokeAsync("ValidateLogin",
            user,
            pin);
    }

    public async Task CreateUser(string user,  string pin)
    {
        await Connect();
        Debug.Log("call create user");
        await Connection.InvokeAsync("CreateUser",
            user,
            pin);
    }

    /// <summary>
    /// SinglePlayer is static, so its value survives the load of the setup2 scene.
    /// </summary>
    public void OpenHotSeat()
    {
        SetupGame.SinglePlayer = false;
        SceneManager.LoadScene("setup2");
    }
    public void OpenSinglePlayer()
    {
        SetupGame.SinglePlayer = true;
        SceneManager.LoadScene("setup2");
    }
    public void Exit()
    {
        Application.Quit();
    }

    /// <summary>
    /// Runs on the hub's callback thread and only records the answer under the lock for Update to
    /// act on.
    /// </summary>
    private void Login(bool state)
    {
        _stateLock.WaitOne();
        _stateLock.Reset();

        CanLogin = state;
        _stateLock.Set();
    }

    // Update is called once per frame
    public void Update()
    {
        _stateLock.WaitOne();
        _stateLock.Reset();

        if (CanLogin.HasValue)
        {
            var state = CanLogin.Value;
            CanLogin = null;
            // True requests the room list, whose reply comes back through GetRooms into
            // UpdateLobbyList. False shows the name-in-use warning.
            if (state)
            {
                Connection.InvokeAsync("GetRooms");
            }
            else
            {
                SettingsUiMap.Instance.AccountWarning.Modal.SetActive(true);
                SettingsUiMap.Instance.AccountWarning.Text.GetComponent<Text>().text = "Account name already in use, please use a different account.";
            }
        }

        //Make sure room loads if within lobby
        if (UpdateLobby != null && !_logic.gameObject.activeSelf)
         {
            // The finally block clears UpdateLobby even when the transition throws, so a failure
            // is logged once rather than on every frame.
            try
            {
                SettingsUiMap.Instance.TransitionTo<SettingsUiMap.LobbyPanelMap>();
            }
            catch (Exception e)
            {
                GameObject.FindObjectOfType<InGameConsole>().LogException(e);
            }
            finally
            {
                UpdateLobby = null;
            }
        }
        
        _stateLock.Set();

        //Handle a closed connection to server
        if (closed)
        {
            closed = false;
        }
    }

    private void InitConnection()
    {
        Connection = new HubConnectionBuilder()
            .WithUrl($"{Account.HomeAddress}/chatHub")
            .Build();

        // Allows up to five minutes without a server message before the connection is considered
        // lost, and sends a keep-alive every ten seconds.
        Connection.ServerTimeout = TimeSpan.FromMinutes(5);
        Connection.KeepAliveInterval = TimeSpan.FromSeconds(10);
        
        Connection.Closed += async (error) =>
        {
            // Random.Range with integer arguments returns 0 to 4, so the client waits 0, 1, 2, 3
            // or 4 whole seconds before reconnecting.
            await Task.Delay(UnityEngine.Random.Range(0,5) * 1000);
            closed = true;
            await Connection.StartAsync();
        };
        
    }
    void OnApplicationQuit()
    {
        Disconnect();
    }

    public void Disconnect()
    {
        if (Connection != null)
        {
            if (Connection.State == HubConnectionState.Connected)
            {
                // StopAsync is started without being awaited, and the application goes on quitting
                // straight away.
                Connection.StopAsync();
            }
        }
    }


    /// <summary>
    /// Called by the hub with the room list. It passes the list to LobbyLogic immediately and
    /// records it so that Update switches to the lobby panel.
    /// </summary>
    public void UpdateLobbyList(List<RoomDetails> rooms)
    {
        _stateLock.WaitOne();
        _stateLock.Reset();
        try
        {
            UpdateLobby = rooms;
            _logic.UpdateLobbyList(UpdateLobby);
        }
        finally
        {
            _stateLock.Set();
        }
    }
    private async Task Connect(bool showError = true)
    {
        try
        {
            if (Connection == null)
            {
                InitConnection();
            }

            // Removing every handler first keeps repeated Connect calls from stacking duplicate
            // callbacks for the same message.
            Connection.Remove("GetRooms");
            Connection.Remove("TransmitMessage");
            Connection.Remove("RoomCreated");
            Connection.Remove("JoinResult");
            Connection.Remove("ReceiveMessage");
            Connection.Remove("Joined");
            Connection.Remove("SetupNetworkedGame");
            Connection.Remove("SetupSavedNetworkedGame");
            Connection.Remove("AskForLoginResponse");
            Connection.Remove("ValidateLoginResponse");
            Connection.Remove("ValidateUserCreation");
            Connection.Remove("Heartbeat");

            var room = SettingsUiMap.Instance.LobbyRoomPanel.Panel.GetComponent<LobbyRoomLogic>();
            var creator = SettingsUiMap.Instance.CreateRoomPanel.Panel.GetComponent<CreateRoomLogic>();
            var account = GameObject.FindObjectOfType<Account>();
            //Inbound messages
            Connection.On<List<RoomDetails>>("GetRooms", UpdateLobbyList);
            Connection.On<string, string, string, DateTime>("TransmitMessage", (u, g, m, t) => room.TextToUpdate(u, g, m, t));
            Connection.On<RoomDetails>("RoomCreated", (x) => creator.UpdateRoom(x));
            Connection.On<RoomDetails, string>("JoinResult", (x, y) => _logic.JoinResult(x, y));
            Connection.On<string, string>("ReceiveMessage", (x, y) => room.ServerUpdate(x, y));
            Connection.On<string, bool, DateTime>("Joined", (x, y, z) => room.UserJoined(x, y, z));
            // The second string is deserialised as a dictionary of PlayerDetails keyed by int, and
            // the first argument is ignored.
            Connection.On<string, string, int, string>("SetupNetworkedGame", (x, y, z, guid) => room.TriggerSetup(JsonConvert.DeserializeObject<Dictionary<int, PlayerDetails>>(y), z, guid));
            Connection.On<string, string>("SetupSavedNetworkedGame", (x, y) => room.TriggerSetup(JsonConvert.DeserializeObject<GameManagerStruct>(y)));
            Connection.On<bool>("AskForLoginResponse", Login);
            Connection.On<bool>("ValidateLoginResponse", account.ValidateLoginResponse);
            Connection.On<int>("ValidateUserCreation", account.ValidateUserCreation);
            // Each server heartbeat is answered with HeartbeatResponse carrying the current user
            // name.
            Connection.On("Heartbeat", () => Connection.SendAsync("HeartbeatResponse", Account.UserName));

            // The connection is started only when it is not already connected, so calling Connect
            // again only refreshes the handlers.
            if (Connection.State != HubConnectionState.Connected)
            {
                await Connection.StartAsync();
            }
            
        }
        catch (Exception ex)
        {
            // EnterLobby passes false, so its connection failures are only logged and no warning
            // is shown.
            if (showError)
            {
                SettingsUiMap.Instance.AccountWarning.Modal.SetActive(true);
                SettingsUiMap.Instance.AccountWarning.Text.GetComponent<Text>().text = "Failed to connect. Please try again.";
            }
            Debug.Log(ex.Message);
            Debug.Log(ex.StackTrace);
        }
    }
}
