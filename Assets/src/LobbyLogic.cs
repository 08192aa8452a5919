/*
 * Runs the lobby screen: listing rooms, selecting and joining one, and switching panels. Requests
 * go out through SetupLogic.Connection. Replies come in through UpdateLobbyList and JoinResult,
 * which only store data and raise flags under _stateLock. Update runs each frame on Unity's main
 * thread and acts on those flags, rebuilding the room rows or finishing a join.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.AspNetCore.SignalR.Client;
using TMPro;
using TransportTypes;
using UnityEngine;
using UnityEngine.UI;

public class LobbyLogic : MonoBehaviour
{
    private static bool RefreshRooms = false;
    private static List<RoomDetails> Details = new List<RoomDetails>();
    /// <summary>
    /// Guards the static fields around it as a lock held from WaitOne to Set. Update,
    /// UpdateLobbyList and JoinResult all take it, so a reply cannot land halfway through Update's
    /// work.
    /// </summary>
    private static AutoResetEvent _stateLock = new AutoResetEvent(true);
    private static string JoinMessage = null;
    private static RoomDetails RoomToJoin = null;
    /// <summary>
    /// Raised by JoinResult; when it is raised with a null RoomToJoin, the join is treated as
    /// failed.
    /// </summary>
    private static bool UpdateJoinRoom = false;
    public string SelectedRoom;
    public bool RequiresPassword;

    // Start is called before the first frame update
    void Start()
    {

    }

    /// <summary>
    /// Builds one row from the ServerItemRow prefab under parent. If the room's HostVersion differs
    /// from this build, the name is prefixed and BlockTrigger is set on the row. Even rows get a
    /// tinted background. Scale is reset after SetParent, which by default keeps the world
    /// transform and can change the local scale.
    /// </summary>
    private void InitializeLobbyEntry(Transform parent, RoomDetails room, bool even)
    {
        var entryPrefab = Resources.Load("Prefabs/ServerItemRow");
        var go = Instantiate(entryPrefab) as GameObject;
        if (go == null) return;

        var InnerItems = go.transform.Find("RowItems");

        var compatible = room.HostVersion == AppStartSettings.BuildVersion();

        go.GetComponent<ServerItemClick>().BlockTrigger = !compatible;

        InnerItems.Find("ServerName").GetComponent<TextMeshProUGUI>().text = compatible ? room.RoomName : "(Incompatible version)" + room.RoomName;
        InnerItems.Find("HostNameItem").GetComponent<TextMeshProUGUI>().text = room.Host;
        // Members are shown against a fixed five, e.g. 3 members gives "3/5".
        InnerItems.Find("PlayerCountItem").GetComponent<TextMeshProUGUI>().text = string.Format("{0}/5", room.MemberCount);
        InnerItems.Find("PasswordEnabledItem").GetComponent<TextMeshProUGUI>().text = string.IsNullOrEmpty(room.Password) ? "No" : "Yes";
        go.GetComponent<Image>().color = even ? new Color(221 / 255f, 189 / 255f, 189 / 255f) : Color.white;
        go.transform.SetParent(parent);
        go.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);
    }

    private void Update()
    {
        _stateLock.WaitOne();
        _stateLock.Reset();
        if (RefreshRooms)
        {
            RefreshRooms = false;
            try
            {
                var parent = SettingsUiMap.Instance.LobbyPanel.LobbyListScroll.GetComponentInChildren<VerticalLayoutGroup>().transform;
                // Destroy only takes effect at the end of the frame, so the old rows still exist
                // beside the new ones until then.
                foreach (Transform t in parent)
                {
                    Destroy(t.gameObject);
                }

                int i = 0;
                foreach (var r in Details)
                {
                    InitializeLobbyEntry(parent, r, i % 2 == 0);
                    i++;
                }
            }
            catch (Exception x)
            {
                // RefreshRooms was already cleared, so a failed rebuild is not retried until
                // another list arrives.
                FindObjectOfType<InGameConsole>().LogException(x);
            }
        }
        if (UpdateJoinRoom)
        {
            UpdateJoinRoom = false;
            // A non-null room opens the lobby room panel; a null one shows the join modal's
            // failure element instead.
            if (RoomToJoin != null)
            {
                JoinMessage = null;
                SettingsUiMap.Instance.TransitionTo<SettingsUiMap.LobbyRoomMap>();
                SettingsUiMap.Instance.LobbyRoomPanel.Panel.GetComponent<LobbyRoomLogic>().Init(RoomToJoin, false);
                RoomToJoin = null;
            }
            else
            {
                SettingsUiMap.Instance.JoinRoomPanel.Failure.SetActive(true);
            }
        }
        _stateLock.Set();
    }

    public void Init()
    {
        SettingsUiMap.Instance.LobbyPanel.YourUserName.GetComponent<TextMeshProUGUI>().text = Account.UserName;
        SettingsUiMap.Instance.LobbyPanel.JoinServerButton.GetComponent<Button>().interactable = !string.IsNullOrEmpty(SelectedRoom);
    }

    public void UpdateLobbyList(List<RoomDetails> rooms)
    {
        _stateLock.WaitOne();
        _stateLock.Reset();
        RefreshRooms = true;
        Details = rooms;
        _stateLock.Set();
    }

    public void Create()
    {
        SettingsUiMap.Instance.CreateRoomPanel.Panel.GetComponent<CreateRoomLogic>().Init();
    }

    public async void Join()
    {
        // Without a password, the request goes out at once with an empty password. Otherwise the
        // join modal opens with the room name filled in, and JoinRequest sends the request later.
        if (!RequiresPassword)
        {
            await SetupLogic.Connection.InvokeAsync("JoinRoom", SelectedRoom, "", Account.UserName, Account.Pin, AppStartSettings.BuildVersion());
        }
        else
        {
            SettingsUiMap.Instance.JoinRoomPanel.Modal.SetActive(true);
            SettingsUiMap.Instance.JoinRoomPanel.Failure.SetActive(false);
            SettingsUiMap.Instance.JoinRoomPanel.RoomName.GetComponent<InputField>().text = SelectedRoom;
            SettingsUiMap.Instance.JoinRoomPanel.Password.transform.Find("Placeholder").GetComponent<Text>().text = "Enter password";
        }
    }

    public async void Refresh()
    {
        // Nothing is read back here; the list appears only once UpdateLobbyList is called.
        await SetupLogic.Connection.InvokeAsync("GetRooms");
    }

    public async void JoinRequest()
    {
        var Password = SettingsUiMap.Instance.JoinRoomPanel.Password.GetComponent<InputField>().text;
        await SetupLogic.Connection.InvokeAsync("JoinRoom", SelectedRoom, Password, Account.UserName, Account.Pin, AppStartSettings.BuildVersion());
    }

    public void JoinResult(RoomDetails room, string message)
    {
        _stateLock.WaitOne();
        _stateLock.Reset();
        RoomToJoin = room;
        JoinMessage = message;
        UpdateJoinRoom = true;
        _stateLock.Set();
    }

    public void Back()
    {
        SettingsUiMap.Instance.TransitionTo<SettingsUiMap.IntroPanelMap>();
    }

    /// <summary>
    /// Sends a farewell message and then stops the connection; an exception from either step is
    /// only written to the Unity log.
    /// </summary>
    private async System.Threading.Tasks.Task Disconnect()
    {
        try
        {
            await SetupLogic.Connection.InvokeAsync("SendMessage", Account.UserName, Account.Pin, "Disconnecting from lobby");
            await SetupLogic.Connection.StopAsync();
        }
        catch (Exception x)
        {
            Debug.Log(x.Message);
            Debug.Log(x.StackTrace);
        }
    }
}
