using TransportTypes.GameTypes;
using RulesLibrary.Implementations;

namespace RulesLibrary.Contracts
{
	/// <summary>
	/// Text for buildings, works and rivals, with a size passed alongside.
	/// </summary>
	public interface IRuleText
	{
		/// <summary>
		/// Gets the text for building.
		/// </summary>
		/// <param name="building">The building.</param>
		string GetText(BuildingType building, float size);

		string GetText(PublicWorkType building, float size);

		RivalRuleText GetCityInfo(Rival rival, IRules rules, IGameState state);
	}
}
