/*
 * Tracks buildings by type. It can build one, upgrade one type into another, count, copy, and
 * export or import the counts as a type-to-count dictionary.
 */
using System.Collections.Generic;
using TransportTypes.GameTypes;

namespace RulesLibrary.Contracts
{
	public interface IBuildingManager
	{
		// Methods
		void Build(BuildingType build);

		int Count(params BuildingType[] buildings);

		int[] SeparateCount(params BuildingType[] buildings);

		void Upgrade(BuildingType old, BuildingType newBuild);

		Dictionary<BuildingType, int> Export();

		void Import(Dictionary<BuildingType, int> import);

		IBuildingManager Copy();
	}
}
