/*
 * Drives the create-room modal: Init shows it and clears the password field, and Create sends the
 * name, password, account credentials and build version to the server's CreateRoom method.
 * UpdateRoom only records the server's answer and raises a flag. On the next frame, Update on
 * Unity's main thread consumes the flag and moves the UI to the lobby room panel.
 */
using System.Threading;
using Microsoft.AspNetCore.SignalR.Client;
using TMPro;
using TransportTypes;
using UnityEngine;

public class CreateRoomLogic : MonoBehaviour
{
    private static bool EnterRoom = false;
    /// <summary>
    /// Used as a lock around EnterRoom and Room: WaitOne blocks until the event is signalled, and
    /// it stays unsignalled until Set, so only one method touches the pair at a time.
    /// </summary>
    private static AutoResetEvent _stateLock = new AutoResetEvent(true);
    private static RoomDetails Room;
    
    public void Init()
    {
        var panel = SettingsUiMap.Instance.CreateRoomPanel;

        panel.Modal.SetActive(true);
        panel.Password.GetComponentInChildren<TMP_InputField>().text = string.Empty;
    }

    private void Update()
    {
        _stateLock.WaitOne();
        _stateLock.Reset();
        if (EnterRoom)
        {
            EnterRoom = false;
            SettingsUiMap.Instance.TransitionTo<SettingsUiMap.LobbyRoomMap>();
            SettingsUiMap.Instance.LobbyRoomPanel.Panel.GetComponent<LobbyRoomLogic>().Init(Room, true);
        }
        _stateLock.Set();
    }

    public void UpdateRoom(RoomDetails room)
    {
        _stateLock.WaitOne();
        _stateLock.Reset();
        EnterRoom = true;
        Room = room;
        _stateLock.Set();
    }

    public void Cancel()
    {
        SettingsUiMap.Instance.TransitionTo<SettingsUiMap.LobbyPanelMap>();
    }

    public async void Create()
    {
        var panel = SettingsUiMap.Instance.CreateRoomPanel;

        await SetupLogic.Connection.InvokeAsync("CreateRoom", 
            panel.Name.GetComponentInChildren<TMP_InputField>().text,
            panel.Password.GetComponentInChildren<TMP_InputField>().text,
            Account.UserName,
            Account.Pin,
             AppStartSettings.BuildVersion());
    }
}
