/*
 * Building tiers One to Three, plus All; IRules building lists take this value.
 */
namespace RulesLibrary.Implementations.Base
{
	public enum BuildingLevel
	{
		One,
		Two,
		Three,
		All
	}
}
