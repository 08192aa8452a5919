/*
 * Puts floor, absolute value, max and min for int and float behind an interface.
 */
namespace RulesLibrary.Contracts
{
	public interface IMathAbstraction
	{
		float Floor(float value);

		int FloorToInt(float value);

		int Abs(int value);

		float Abs(float value);
		int Max(int a1, int a2);
		float Max(float a1, float a2);
		int Min(int a1, int a2);
		float Min(float a1, float a2);
	}
}
