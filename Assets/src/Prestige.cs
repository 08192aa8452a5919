/*
 * An immutable set of military, social and economic prestige values.
 */
using TransportTypes.GameTypes;

public class Prestige {
	public readonly int Military, Social, Economic;
	public Prestige(int mil, int soc, int econ) {
		Military = mil;
		Social = soc;
		Economic = econ;
	}
}
