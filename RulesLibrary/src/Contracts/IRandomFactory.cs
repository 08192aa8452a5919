/*
 * Creates IRandom instances from an optional seed and exposes a Seed.
 */
namespace RulesLibrary.Contracts
{
	public interface IRandomFactory
	{
		int Seed { get; }

		IRandom Create(int? seed = null);
	}
}
