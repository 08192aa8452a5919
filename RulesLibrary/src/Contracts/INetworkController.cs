/*
 * Holds the networking flags, room and key, and sends the buy-tile, upgrade, downgrade and
 * pass-phase actions as network calls. The upgrade and downgrade calls take the same parameters as
 * the matching IActionExecution methods, except that type comes before riverSite.
 */
using System;
using HexGridStandard;
using RulesLibrary.Implementations;
using RulesLibrary.Rules;
using TransportTypes;
using TransportTypes.GameTypes;

namespace RulesLibrary.Contracts
{
	public interface INetworkController
	{
		bool IsNetworked { get; set; }
		bool IsHost { get; set; }
		string NetworkRoom { get; set; }
		Guid Key { get; set; }

		void BuyTileNetworkCall(ITile tile, PlayerState player);
		void UpgradeBuildingNetworkCall(ITile targetTile, PlayerState currentPlayer, BuildingType type, HexDirections? riverSite, BuildingSlot? slot, int cranesUsed);
		void DowngradeBuildingNetworkCall(ITile targetTile, PlayerState currentPlayer, BuildingType type, HexDirections? riverSite, BuildingSlot? slot, int cranesUsed);
		void PassPhaseCall();
	}
}
