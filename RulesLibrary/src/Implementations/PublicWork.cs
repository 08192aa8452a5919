/*
 * Models a public work built as a foundation, then a main phase, each a WorkComponent counting
 * stages. Advance completes stages in that order and tells the city when the main phase runs out,
 * Destroy removes the latest stage, and GetPrice prices the phase in progress.
 */
using RulesLibrary.Contracts;
using RulesLibrary.Rules;
using System;
using System.Collections.Generic;
using TransportTypes.GameTypes;

namespace RulesLibrary.Implementations
{
	public class PublicWork
	{
		public readonly PublicWorkType WorkType;
		public readonly int InfluenceBonus;
		public readonly int InfluenceStage;
		public readonly int PrestigeFoundation;
		public readonly int PrestigeStage;
		public readonly int PrestigeCompletion;

		public WorkComponent Foundation { get; set; }
		public WorkComponent MainPhase { get; set; }
		/// <summary>
		/// Finished requires Started, so the foundation must be done first.
		/// </summary>
		public bool Finished { get { return Started && MainPhase.StagesLeft == 0; } }
		public bool Started { get { return Foundation.StagesLeft == 0; } }

		public Dictionary<Guid, int> StageTracker = new Dictionary<Guid, int>();
		public PublicWork(PublicWorkType type,
			int stageInf, int bonusInf,
			int prestigeF, int prestigeS, int prestigeComp,
			WorkComponent foundation, WorkComponent mainPhase,
			WorkComponent maintenance)
		{
			this.WorkType = type;
			this.Foundation = foundation;
			this.MainPhase = mainPhase;
			this.InfluenceBonus = bonusInf;
			this.InfluenceStage = stageInf;
			this.PrestigeFoundation = prestigeF;
			this.PrestigeStage = prestigeS;
			this.PrestigeCompletion = prestigeComp;
		}

		/// <summary>
		/// The copy starts with an empty StageTracker, and maintenance is passed as null, which the
		/// constructor never stores.
		/// </summary>
		public PublicWork Copy()
		{
			return new PublicWork(WorkType,
				InfluenceStage, InfluenceBonus,
				PrestigeFoundation, PrestigeStage, PrestigeCompletion,
				Foundation.Copy(), MainPhase.Copy(), null);
		}

		public List<ResourcePriceInfo> GetPrice(IRules rules, PlayerState player, ITile tile, IGameState state)
		{
			if (Foundation.StagesLeft > 0)
				return Foundation.Price(rules, player, tile, state);
			return MainPhase.Price(rules, player, tile, state);
		}

		/// <summary>
		/// City effects are undone only for a finished work with side effects on; then one
		/// completed stage is removed, main phase first.
		/// </summary>
		public void Destroy(ICity city, bool calculateSideEffects = true)
		{
			if (Finished & calculateSideEffects)
				city.UndoWork(this);
			if (MainPhase.StagesCompleted > 0)
				MainPhase.DestroyStage();
			else if (Foundation.StagesCompleted > 0)
				Foundation.DestroyStage();
		}


		/// <summary>
		/// With one foundation and two main stages, the first call starts the work, the second
		/// leaves one main stage, and the third calls CompleteWork.
		/// </summary>
		public void Advance(ICity city, PlayerState builder, bool calculateSideEffects = true)
		{
			if (builder != null)
			{
				if (!StageTracker.ContainsKey(builder.ID))
					StageTracker.Add(builder.ID, 1);
				else
					StageTracker[builder.ID] += 1;
			}
			if (Foundation.StagesLeft > 0)
				Foundation.CompleteStage();
			else
			{
				MainPhase.CompleteStage();
				if (MainPhase.StagesLeft == 0 & calculateSideEffects)
				{
					city.CompleteWork(this);
				}
			}
		}
	}
}
