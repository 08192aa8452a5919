/*
 * Builds a Vector3-keyed hex tile store, paired with an int, either by default or from given
 * terrain and resource maps.
 */
using System;
using System.Collections.Generic;
using HexGridStandard;
using TransportTypes.GameTypes;

namespace RulesLibrary.Contracts
{
	public interface IGameBoardFactory
	{
		ValueTuple<int, HexStore<Vector3, ITile>> SetupBoard();

		ValueTuple<int, HexStore<Vector3, ITile>> SetupBoard(Dictionary<Vector3, TileType> terrain, Dictionary<Vector3, ResourceType> resources);
	}
}
