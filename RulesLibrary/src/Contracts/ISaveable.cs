using RulesLibrary.Implementations;
using RulesLibrary.Implementations.AI;

namespace RulesLibrary.Contracts
{
	/// <summary>
	/// Two-way mapping between a game type and its transport form. Build flattens the game object,
	/// and AdjustFromSave applies a transport back with the game state at hand.
	/// </summary>
	public interface ISaveable<TGameType, TTransportType>
	{

		/// <summary>
		/// Takes a t type and returns either a new t type
		/// with the information from the save type or
		/// changes the supplied t type adding the information
		/// from the save type. It is expected that this type
		/// implements the rules of the game and 
		/// does not do anything that violates naming conventions.
		/// </summary>
		/// <param name="t">the t type to be adjusted, either a changed t type or new t type</param>
		/// <param name="s">the transport type with the information to be added to the t type</param>
		/// <returns>a t type, new or changed</returns>
		TGameType AdjustFromSave( TGameType t, TTransportType s, IGameState state );

		/// <summary>
		/// Takes the type and uses the information
		/// from it to create a transport interface
		/// </summary>
		/// <param name="s">the s type to deconstruct into a transport type</param>
		/// <returns>a build </returns>
		TTransportType Build( TGameType s );
	}

}
