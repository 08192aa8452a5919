/*
 * A random source that exposes its seed, bounded ints and a double.
 */
namespace RulesLibrary.Contracts
{
	public interface IRandom
	{
		int Seed { get; }

		int Next(int minValue, int maxValue);

		double Next();
	}
}
