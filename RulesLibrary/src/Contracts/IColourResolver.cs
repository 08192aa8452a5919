/*
 * Converts between ColourStruct and a colour held as object, in both directions.
 */
using TransportTypes;

namespace RulesLibrary.Contracts
{
	public interface IColourResolver
	{
		object GetColour(ColourStruct st);

		ColourStruct GetColour(object st);
	}
}
