/*
 * Holds two settable integers, prestige and favour.
 */
namespace RulesLibrary.Implementations
{
	public class RivalInfo
	{
		public int Prestige { get; set; }
		public int Favour { get; set; }
	}
}
