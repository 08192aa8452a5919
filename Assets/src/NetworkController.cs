using HexGridStandard;
using RulesLibrary.Contracts;
using RulesLibrary.Implementations;
using System;
using TransportTypes.GameTypes;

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

    /// <summary>
    /// This client sends its network messages from the scripts that act (PhaseActions and
    /// GameManager.SendNetworkTrigger, through GameHub), so these calls send nothing.
    /// </summary>
    public void BuyTileNetworkCall(ITile tile, PlayerState player)
    {
    }

    public void UpgradeBuildingNetworkCall(ITile targetTile, PlayerState currentPlayer, BuildingType type, HexDirections? riverSite, BuildingSlot? slot, int cranesUsed)
    {
    }

    public void DowngradeBuildingNetworkCall(ITile targetTile, PlayerState currentPlayer, BuildingType type, HexDirections? riverSite, BuildingSlot? slot, int cranesUsed)
    {
    }

    public void PassPhaseCall()
    {
    }
}
