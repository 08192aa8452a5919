/*
 * Carries influence before and after a change for InfluenceChanged.
 */
namespace RulesLibrary.Implementations
{
	public class PrestigeArgs
	{
		public int NewPrestige { get; set; }
		public int OldPrestige { get; set; }
	}
}
