/*
 * Maps each public work type to its display name. Any type without a case throws
 * ArgumentOutOfRangeException, and the message names the enum value.
 */
using TransportTypes.GameTypes;

public static class PublicWorkHelper {
	public static string GetName(PublicWorkType work) {
		switch (work) {
			case PublicWorkType.CityHall:
				return "City Hall";
			case PublicWorkType.Kronborg:
				return "Kronborg";
			case PublicWorkType.Rotonda:
				return "La Rotonda";
			case PublicWorkType.Marciana:
				return "Biblioteka Marciana";
			case PublicWorkType.MontorioFountain:
				return "San Pietro In Montorio";
			case PublicWorkType.Carrariae:
				return "Carrariae";
			case PublicWorkType.Temple:
				return "Temple";
			case PublicWorkType.Duomo:
				return "Duomo";
			case PublicWorkType.TownSquare:
				return "Town Square";
			default:
				// Enum.GetName returns the member's name, or null when the value matches no
				// defined member.
				throw new System.ArgumentOutOfRangeException(nameof(work), $"Public work {System.Enum.GetName(work.GetType(), work)} not implemented");
		}
	}
}
