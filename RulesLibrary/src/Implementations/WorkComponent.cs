/*
 * Tracks one build phase: its stage count, how many stages are done, and a per-resource base cost
 * that rules adjust into a price.
 */
using RulesLibrary.Contracts;
using RulesLibrary.Rules;
using System.Collections.Generic;
using System.Linq;
using TransportTypes.GameTypes;

namespace RulesLibrary.Implementations
{
	public class WorkComponent
	{
		private int _stages;
		private readonly Dictionary<ResourceType, int> Cost;
		private int _stagesCompleted = 0;

		public int StagesLeft { get { return _stages - _stagesCompleted; } }
		public int StagesCompleted { get { return _stagesCompleted; } }
		public int Stages { get { return _stages; } set { _stages = value; } }

		public WorkComponent()
		{
		}

		/// <summary>
		/// No bound is kept here or in DestroyStage, so StagesLeft can go negative or exceed
		/// Stages.
		/// </summary>
		public void CompleteStage()
		{
			_stagesCompleted++;
		}

		/// <summary>
		/// The copy shares the same cost dictionary and keeps the completed count.
		/// </summary>
		public WorkComponent Copy()
		{
			var newComp = new WorkComponent(_stages, Cost);
			newComp._stagesCompleted = this._stagesCompleted;
			return newComp;
		}

		public void DestroyStage()
		{
			_stagesCompleted--;
		}

		/// <summary>
		/// Each cost passes through rules.AdjustPrice, and entries whose adjusted amount is zero
		/// are dropped.
		/// </summary>
		public List<ResourcePriceInfo> Price(IRules rules, PlayerState player, ITile tile, IGameState state)
		{
			return Cost.Select(x => rules.AdjustPrice(x.Key, x.Value, player, tile, state)).Where(x => x.amount != 0).ToList();
		}

		public WorkComponent(int stages, Dictionary<ResourceType, int> costs)
		{
			this._stages = stages;
			this.Cost = costs;
		}
	}
}
