using RulesLibrary.Contracts;
using System;

public class NetworkController : INetworkController
{
    public bool IsNetworked { get; set; }
    public string NetworkRoom { get; set; }
    public bool IsHost { get; set; }
    public Guid Key { get; set; }

    /// <summary>
    /// Only copies the arguments; all four properties stay publicly settable afterwards.
    /// </summary>
    public NetworkController(bool isHost, bool isnetworked, string roomName, Guid roomKey)
    {
        IsHost = isHost;
        IsNetworked = isnetworked;
        NetworkRoom = roomName;
        Key = roomKey;
    }
}
