using System;

namespace RulesLibrary.Contracts
{
	/// <summary>
	/// Internal, so these end-of-game prestige and influence values for school, college and
	/// university are visible only inside this assembly.
	/// </summary>
	internal interface IRulesConstants
	{
		/// <summary>
		/// The prestige in the end of game calculation that a player gets for having a school
		/// </summary>
		Int32 SchoolPrestige { get; }

		/// <summary>
		/// The influence in the end of game calculation that a player gets for having a school
		/// </summary>
		Int32 SchoolInfluence { get; }

		/// <summary>
		/// The prestige in the end of game calculation that a player gets for having a college
		/// </summary>
		Int32 CollegePrestige { get; }

		/// <summary>
		/// The influence in the end of game calculation that a player gets for having a college
		/// </summary>
		Int32 CollegeInfluence { get; }

		/// <summary>
		/// The prestige in the end of game calculation that a player gets for having a university
		/// </summary>
		Int32 UniversityPrestige { get; }

		/// <summary>
		/// The influence in the end of game calculation that a player gets for having a university
		/// </summary>
		Int32 UniversityInfluence { get; }
	}
}
