/*
 * Describes city-wide state. This covers rivals with their prestige, favour, traders and
 * modifiers; completed public works; and neutral and per-player campaign values for each rival.
 * Prestige changes go through SetPrestige, IncrementPrestige and ResetPrestige. The
 * PrestigeUpdated and RivalPrestigeUpdated events let observers follow those changes. Several
 * prestige methods take IRules as an argument.
 */
using System;
using System.Collections.Generic;
using RulesLibrary.Implementations;
using TransportTypes.GameTypes;

namespace RulesLibrary.Contracts
{
	public interface ICity
	{
		List<Rival> Rivals { get; }

		/// <summary>
		/// Prestige and favour default to zero when a rival is added.
		/// </summary>
		void AddRival(Rival rival, IRules rules, Bank bank, int prestige = 0, int favour = 0);

		int MaxPrestige(IRules rules);

		int GetPrestige(Rival rival, IRules rules);

		int GetFavour(Rival rival);

		int IncrementPrestige(Rival rival, IRules rules, int increment);

		Dictionary<Rival, Bank> RivalTraders { get; set; }

		Dictionary<Rival, int> RivalPrestigeModifiers { get; set; }

		Dictionary<Rival, int> RivalFavour { get; set; }

		Dictionary<PublicWorkType, PublicWork> CompletedWorks { get; set; }

		int Prestige { get; }

		void SetPrestige(int increment, PlayerState player, IGameState state);

		void ResetPrestige(int amount);

		void CompleteWork(PublicWork publicWork);

		void UndoWork(PublicWork publicWork);

		bool IsFinished(PublicWorkType type);

		event EventHandler<PrestigeArgs> PrestigeUpdated;

		event EventHandler<PrestigeArgs> RivalPrestigeUpdated;

		int RivalCurrentPrestige(Rival rival);

		ICity Copy();

		int GetNeutralCampaignValue(Rival rival);

		void AdjustNeutralCampaignValue(Rival rival, int amount);

		/// <summary>
		/// Campaign values are keyed by rival and, for players, also by player Guid.
		/// </summary>
		int GetPlayerCampaignValue(Rival rival, Guid player);

		void AdjustPlayerCampaignValue(Rival rival, Guid player, int amount);

		/// <summary>
		/// Gives per-player campaign values for a rival; fairnessAdjust (the neutral value) decides whether the neutral
		/// value is listed too.
		/// </summary>
		List<(Guid PlayerGuid, int Value)> GetAllPlayerCampaignValues(Rival forTheRival, bool fairnessAdjust = true);

		void ClearCampaignContributions();
	}
}
