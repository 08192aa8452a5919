/*
 * Builds the legal-move menu for a computer player and leaves the choice of move to subclasses,
 * which implement TakeAction and SetupPhase. PossibleMoves picks a generator by game phase, and
 * each generator asks Rules about every tile, building type or public work, returning moves
 * grouped under their MoveType. Initialize must run before any of this, because it stores the
 * player, game state and rules that every method reads. When a build, upgrade, foundation or stage
 * is short of exactly one resource, CanAffordWithGlobalMoves looks for a single bank sale or rival
 * trade that covers it and attaches it to the move as RequiredMoves. EvaluateTrade separately
 * values offered trades in ducats.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HexGridStandard;
using RulesLibrary.Contracts;
using RulesLibrary.Implementations;
using RulesLibrary.Implementations.AI;
using RulesLibrary.Implementations.Base;
using RulesLibrary.Rules;
using TransportTypes.GameTypes;

namespace DalnoLix.AI.Framework
{
    public abstract class BaseAI : IBaseAI
    {
        /// <summary>
        /// Player this AI acts for; set in Initialize and read by EvaluateTrade, while the move
        /// generators take their player as a parameter.
        /// </summary>
        protected PlayerState _player;
        protected IGameLogicLogger _logger;

        public IGameState GameState { get; set; }
		public IRules Rules { get; set; }

		protected string name;

		public bool Tracked { get; protected set; } = false;

		/// <summary>
		/// Cached by Initialize from ConversionsSupported and checked by GetConvertMoves before it
		/// asks Rules for conversions.
		/// </summary>
		private bool _conversionsSupported = false;

		public BaseAI(IGameLogicLogger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Must be called before EvaluateTrade or PossibleMoves, since both read Rules and
        /// GameState, which stay unset until here.
        /// </summary>
        public virtual void Initialize(IGameState state,IRules rules, PlayerState player)
        {
            _player = player;
            name = player.Name;
			GameState = state;
			Rules = rules;
			this._conversionsSupported = this.ConversionsSupported();
		}

        public bool EvaluateTrade(PlayerState partner, List<(ResourceType, int)> fromPartner, List<(ResourceType, int)> toPartner)
        {
			// Ducats count at face value; any other resource counts as the absolute bank rate for
			// it times the quantity, so negative rates still give positive worth. Example: a bank
			// rate of -4 for Wheat makes 3 Wheat worth 12.
			Func<(ResourceType, int), int> getValue = x => x.Item1 == ResourceType.Ducat ? x.Item2 : Math.Abs(Rules.GetBankRate(x.Item1, _player, GameState, false, Rules.BankInitialSellRate(x.Item1), 0)) * x.Item2;
			// Accepts when what the partner gives is worth at least what it receives, ties
			// included. Two empty lists both sum to 0, so the trade is accepted. Continuing the
			// example, 3 Wheat (12) for 10 Ducats is accepted.
			return fromPartner.Sum(x => getValue(x)) >= toPartner.Sum(x => getValue(x));
        }

        public abstract void TakeAction();
        public abstract void SetupPhase();
        // The game manager advances phases and players; nothing asks the AI to, so these do nothing.
        public virtual void AdvancePhase() { }
        public virtual void SwitchPlayer(int whereToStart) { }

        /// <summary>
        /// Returns moves keyed by MoveType for the state's current phase; a key can map to an empty
        /// list.
        /// </summary>
        public Dictionary<MoveType, List<Move>> PossibleMoves(PlayerState player, IGameState state)
        {
            switch(state.CurrentPhase)
            {
                case Phases.PhaseOne:
                    return GetPhaseOneMoves(player, state);
                case Phases.PhaseTwo:
                    return GetPhaseTwoMoves(player, state);
                case Phases.PhaseThree:
                    return GetPhaseThreeMoves(player, state);
                default:
                    // Any phase other than the three handled here throws.
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Adds the Pass option in place. Dictionary.Add throws on a duplicate key, so the input
        /// must not already hold a Pass entry.
        /// </summary>
        protected Dictionary<MoveType, List<Move>> AppendGlobalMoves(Dictionary<MoveType, List<Move>> input)
        {
			input.Add(MoveType.Pass, new List<Move>() { MoveFactory.CreatePassMove() });
			return input;
        }

        // tiles, pass
        private Dictionary<MoveType, List<Move>> GetPhaseOneMoves(PlayerState player,IGameState state)
        {
            // Every tile on the board is tested, and each purchasable one becomes a BuyTile move
            // carrying its purchase price for this player.
            IEnumerable<ITile> purchasable = state.GameTiles.All().Where(x => Rules.CanPurchaseTile(x, player,true,state,out _, out _));
	        List<Move> buyableMoves = purchasable.Select(x => MoveFactory.CreateBuyTileMove(x.coordinate, Rules.GetPurchasePrice(x, player))).ToList();

	        // Pass is offered only once the player owns at least one tile, so a player with no
	        // tiles can only buy. The BuyTile key is present even when its list is empty.
	        if (player.OwnedTiles.Count > 0)
	        {
				return AppendGlobalMoves(new Dictionary<MoveType, List<Move>>
				{
					{ MoveType.BuyTile, buyableMoves }
				});
	        }

	        return new Dictionary<MoveType, List<Move>>
	        {
		        {MoveType.BuyTile, buyableMoves},
	        };
		}

        // garrison, convert, building, upgrading, planting, tradeing pass
        private Dictionary<MoveType, List<Move>> GetPhaseTwoMoves(PlayerState player, IGameState state)
        {
	        // All six keys are always present, each possibly with an empty list, and Pass is
	        // appended afterwards.
	        var moves = new Dictionary<MoveType, List<Move>>
	        {
	            {MoveType.GarrisonTile,  GetGarrisonMoves(player,state)},
	            {MoveType.ConvertResources, GetConvertMoves(player, state)},
	            {MoveType.BuildBuilding, GetBuildingMoves(player,state)},
	            {MoveType.UpgradeBuilding,GetUpgradeMoves(player,state)},
	            {MoveType.PlantResource, GetPlantingMoves(player,state)},
	            {MoveType.TradeInfluence, GetInfluenceTradeMoves(player, state)}
	        };
	        return AppendGlobalMoves(moves);
        }

	    // Project: completeStage, Project: Start, Project: continue, pillage, pass
        private Dictionary<MoveType, List<Move>> GetPhaseThreeMoves(PlayerState player, IGameState state)
        {
	        // End and Pass are always offered in this phase, next to the foundation, stage and
	        // pillage lists.
	        Dictionary<MoveType, List<Move>> moves = new Dictionary<MoveType, List<Move>>
	        {
	            {MoveType.End, new List<Move> {new Move { Type = MoveType.End}}},
	            {MoveType.BuildFoundation, GetFoundationMoves(player, state).ToList()},
	            {MoveType.BuildStage,  GetStageMoves(player,state)},
	            {MoveType.Pillage, GetPillageMoves(player,state)}
	        };
	        return AppendGlobalMoves(moves);
        }

        /// <summary>
        /// A work counts as active once its foundation has no stages left and it is not finished.
        /// Each active work yields at most one Move.
        /// </summary>
        protected List<Move> GetStageMoves(PlayerState player, IGameState state)
        {
            List<Move> moves = new List<Move>();
            IEnumerable<KeyValuePair<PublicWorkType, PublicWork>> activePublicWorks = state.PublicWorks.Where(x => x.Value.Foundation.StagesLeft == 0 && !x.Value.Finished);

	        foreach (KeyValuePair<PublicWorkType, PublicWork> activePublicWork in activePublicWorks)
	        {
		        Move buildMove = new Move
		        {
			        PublicWorkType = activePublicWork.Key,
			        Parameters = new List<Parameter>(),
			        Type = MoveType.BuildStage
		        };
		        foreach (ITile tile in state.GameTiles.All())
		        {
			        // Price depends on the tile, so each tile is priced separately.
			        List<ResourcePriceInfo> prices = activePublicWork.Value.GetPrice(Rules, player, tile, state);
			        // Null RequiredMoves marks a tile the player can pay for now. Otherwise it
			        // holds the single bank or rival move that makes the payment possible.
			        List<Move> requiredMoves = null;
			        if (!player.CanAfford(prices))
			        {
				        requiredMoves = CanAffordWithGlobalMoves(player, state, prices);
				        if (requiredMoves == null)
				        {
					        continue;
				        }
			        }

			        buildMove.Parameters.Add(new Parameter {TargetTile = tile.coordinate, RequiredMoves = requiredMoves});
		        }

		        // A work with no tile that can be paid for is left out entirely rather than
		        // returned with no parameters.
		        if (buildMove.Parameters.Count > 0)
					moves.Add(buildMove);
	        }
	        return moves;
        }

        protected List<Move> GetFoundationMoves(PlayerState player, IGameState state)
        {
	        List<Move> moves = new List<Move>();
	        // These are works whose foundation still has stages left. Tiles are priced and
	        // filtered the same way as in GetStageMoves.
	        IEnumerable<KeyValuePair<PublicWorkType, PublicWork>> publicWorksToStartFoundation = state.PublicWorks.Where(x => x.Value.Foundation.StagesLeft != 0);
	        foreach (KeyValuePair<PublicWorkType, PublicWork> publicWorkToStartFoundation in publicWorksToStartFoundation)
	        {
		        Move buildMove = new Move{
                    PublicWorkType = publicWorkToStartFoundation.Key,
			        Type = MoveType.BuildFoundation,
			        Parameters = new List<Parameter>()
		        };
		        foreach (ITile tile in state.GameTiles.All())
                {
					List<ResourcePriceInfo> prices = publicWorkToStartFoundation.Value.GetPrice(Rules, player, tile, state);
					List<Move> requiredMoves = null;
					if (!player.CanAfford(prices))
					{
						requiredMoves = CanAffordWithGlobalMoves(player, state, prices);
						if (requiredMoves == null)
						{
							continue;
						}
					}

					buildMove.Parameters.Add(new Parameter {TargetTile = tile.coordinate, RequiredMoves = requiredMoves});
					
				}
		        if (buildMove.Parameters.Count > 0)
					moves.Add(buildMove);
	        }
	        return moves;
        }

        /// <summary>
        /// Rules is queried with amount 0, and every tile that passes becomes a garrison move at
        /// this player's garrison price.
        /// </summary>
        private List<Move> GetGarrisonMoves(PlayerState player, IGameState state)
        {
            int existingGarrison = 0;
            List<Move> moves = new List<Move>();
            foreach (ITile tile in state.GameTiles.All())
            {
                if (Rules.GarrisonTile(tile, player, 0, true, out _))
                {
                    // Sums the garrison already on those tiles; it is used only for the check
                    // below.
                    existingGarrison += tile.GetDefensiveness().Garrison;
                    moves.Add(MoveFactory.CreateGarrisonMove(tile.coordinate, Rules.GetGarrisonPrice(player)));
                }
            }
            // With no garrison on any qualifying tile and no weapons in stock, no garrison move is
            // offered.
            if (existingGarrison == 0 && player.GetAmount(ResourceType.Weapons) == 0) return new List<Move>();
            return moves;
        }

        private bool ConversionsSupported()
        {
	        return false;
        }

        /// <summary>
        /// Groups every convertible amount by its (source, target) pair, keeping only the values
        /// for which the third item of Rules.ConversionAmount is true. It returns an empty list
        /// whenever _conversionsSupported is false.
        /// </summary>
        protected List<Move> GetConvertMoves(PlayerState player, IGameState state)
        {
	        if (!_conversionsSupported) return new List<Move>();

	        // Find all conversions that this player can do
            List<ConversionInfo<int>> list = Rules.GetConversions(player, state);

            // Find all combinations that are possible
	        Dictionary<(ResourceType, ResourceType), List<int>> tradeWithQuantity = new Dictionary<(ResourceType, ResourceType), List<int>>();
            foreach (ConversionInfo<int> conversionInfo in list)
            {
                foreach (int value in conversionInfo.Values)
                {
                    if (Rules.ConversionAmount(conversionInfo.Resource, value, conversionInfo.Target, player, state).Item3)
                    {
                        // Creates the list for a pair on first use, so repeated pairs across
                        // ConversionInfo entries merge into one list.
                        if (!tradeWithQuantity.ContainsKey((conversionInfo.Resource, conversionInfo.Target))) tradeWithQuantity.Add((conversionInfo.Resource, conversionInfo.Target), new List<int>());
                        tradeWithQuantity[(conversionInfo.Resource, conversionInfo.Target)].Add(value);
                    }
                }
            }

	        return MoveFactory.CreateConvertMoves(tradeWithQuantity);
        }

        /// <summary>
        /// Chooses how to sell a resource to the first rival trader. true means bank, false means
        /// rival, and null means neither has room. CostPerOne is int.MinValue when the result is
        /// null.
        /// </summary>
        private (bool? UseBank, int CostPerOne) UseBankOrRivalToSell(PlayerState player, IGameState state, ResourceType resource)
        {
	        // (1, int.MinValue) is the fallback when the player's exchange rates have no rival
	        // rate for this resource.
	        var rivalCost = player.ExchangeRates.RivalRateTypes().Contains(resource) ? player.ExchangeRates.Rate(resource) : (1,int.MinValue);
	        // The same fallback applies when the player holds fewer units than the rival rate's
	        // first item.
	        if (player.GetAmount(resource) < rivalCost.Item1) rivalCost = (1, int.MinValue);
	        // The trader's rate is asked for the quantity in the rival rate's first item, which is
	        // 1 under the fallback.
	        int bankCost = state.City.RivalTraders[state.City.Rivals[0]].GetRate(resource, player, state, rivalCost.Item1);
	        bool hasEnoughMoney = state.City.RivalTraders[state.City.Rivals[0]].Ducats >= bankCost;
	        bool rivalHasRemainingActions = player.ExchangeRates.ActionCount(resource) < Rules.GetRivalLimit(state.City.Rivals[0], resource, player);
	        bool? useBank = false;
	        // Trader has the ducats: when the rival still has actions, the bank wins if its rate
	        // is higher than the rival's; when the rival has none left, the bank wins anyway.
	        // Under the int.MinValue fallback, almost any bank rate beats the rival.
	        if (hasEnoughMoney)
	        {
		        if (rivalHasRemainingActions)
		        {
			        useBank = bankCost > rivalCost.Item2;
		        }
		        else
			        useBank = true;
	        }
	        else
	        {
		        // Trader lacks the ducats: the result is false while the rival still has actions
		        // and null once it has none left.
		        if (!rivalHasRemainingActions)
			        useBank = null;
	        }
	        int cost = useBank.HasValue ? (useBank.Value ? bankCost : rivalCost.Item2) : int.MinValue;

            return (useBank, cost);
	    }

        /// <summary>
        /// Only level-one building types are offered, skipping None and InnovationGuild. Each type
        /// becomes one move listing every tile it can go on.
        /// </summary>
        protected List<Move> GetBuildingMoves(PlayerState player, IGameState state)
        {
	        List<Move> moves = new List<Move>();
	        foreach (BuildingType buildingType in Rules.Buildings(BuildingLevel.One)){
                if (buildingType == BuildingType.None || buildingType == BuildingType.InnovationGuild) continue;
                List<ValueTuple<Vector3, List<Move>, int>> positions = new List<ValueTuple<Vector3, List<Move>, int>>();
                foreach (ITile tile in state.GameTiles.All())
                {
                    // A null argument and slot index 0 are passed here. On refusal,
                    // canPlaceBuilding and cost explain why and what is needed.
                    bool allowed =   Rules.AllowedToPlaceBuilding(buildingType, tile, player, state, null, BuildingSlot.Building, 0, out ActionResult canPlaceBuilding, out List<ResourcePriceInfo> cost);
                    // The third tuple item is always 0 here, and null RequiredMoves means the
                    // building can be placed as is.
                    if (allowed) positions.Add((tile.coordinate,null,0));
	                else if (canPlaceBuilding.Warning == ActionWarning.NoResources)
	                {
						List<Move> requiredMoves = CanAffordWithGlobalMoves(player, state, cost);
		                if (requiredMoves != null) positions.Add((tile.coordinate, requiredMoves, 0));
	                }
                }
                if (positions.Count > 0) moves.Add(MoveFactory.CreateBuildingMove(buildingType, positions));
            }
            return moves;
        }

	    protected List<Move> GetUpgradeMoves(PlayerState player, IGameState state)
	    {
		    List<Move> moves = new List<Move>();
		    // Targets are level-two and level-three types. Only tiles owned by the player that
		    // already hold a building are tried.
		    foreach (var buildingType in Rules.Buildings(BuildingLevel.Two).Concat(Rules.Buildings(BuildingLevel.Three)))
		    {
				if (buildingType == BuildingType.None) continue;
				List<ValueTuple<Vector3,List<Move>, int>> positions = new List<ValueTuple<Vector3, List<Move>, int>>();
				foreach (ITile tile in state.GameTiles.All().Where(x => x.BuildingType != BuildingType.None && x.Owner == player.ID))
				{
					bool allowed = Rules.AllowedToUpgradeBuilding(buildingType,tile,BuildingSlot.Building,player, state,null,0,out ActionResult canPlaceBuilding, out List<ResourcePriceInfo> cost);
					if (allowed) positions.Add((tile.coordinate,null,0));
					else if (canPlaceBuilding.Warning == ActionWarning.NoResources)
					{
						List<Move> requiredMoves = CanAffordWithGlobalMoves(player, state, cost);
						if (requiredMoves != null) positions.Add((tile.coordinate, requiredMoves, 0));
					}
                }
				if (positions.Count > 0) moves.Add(MoveFactory.CreateUpgradeMove(buildingType, positions));
		    }
		    return moves;
	    }

		/// <summary>
		/// Lists every influence trade amount. Selling gives one move per amount from 1 to the
		/// player's influence, for ducats. Buying gives one move per whole token the ducats can pay
		/// for.
		/// </summary>
		protected List<Move> GetInfluenceTradeMoves(PlayerState player, IGameState state)
		{
			List<Move> moves = new List<Move>();

			if (player.influence > 0)
			{
				for (int i = 0; i < player.influence; i++)
				{
					moves.Add(new Move {Type = MoveType.TradeInfluence, Parameters = new List<Parameter>{new Parameter{Amount = i + 1, Output = ResourceType.Ducat}}});
				}
			}

			if (player.GetAmount(ResourceType.Ducat) >= Rules.DucatsToBuyOneInflunce)
			{
				int total = player.GetAmount(ResourceType.Ducat);
				// i tracks ducats spent and quantity tracks tokens bought. Example: at 3 ducats
				// per token and 10 ducats, i runs 3, 6, 9, giving quantities 1, 2 and 3.
				for (int i = Rules.DucatsToBuyOneInflunce, quantity = 1; i <= total; i += Rules.DucatsToBuyOneInflunce, quantity++)
				{
					moves.Add(new Move{Type = MoveType.TradeInfluence, Resource = ResourceType.Ducat, Parameters = new List<Parameter>{new Parameter{Amount = quantity, Output = ResourceType.InfluenceToken}}});
				}
			}

			return moves;
		}

	    /// <summary>
	    /// For each tile, tries planting from every tile on the radius-1 ring around it. Every tile
	    /// is scanned once per tile, so the work grows with the square of the board size.
	    /// </summary>
	    protected List<Move> GetPlantingMoves(PlayerState player, IGameState state)
	    {
			List<Move> moves = new List<Move>();
		    foreach (ITile tile in state.GameTiles.All())
		    {
			    if (tile == null || player == null) continue;

			    HexGrid<CubeCoordinate> grid = new HexGrid<CubeCoordinate>();
			    foreach (ITile neighbour in state.GameTiles.All())
			    {
				    // OnRing with radius 1 keeps only direct neighbours of the target tile.
				    if (!grid.OnRing(neighbour.coordinate, 1, tile.coordinate)) continue;

				    // The move plants the neighbour's resource type onto the tile.
				    if (Rules.CanPlantResource(tile, player, neighbour, true, state, out _, out _))
					    moves.Add(MoveFactory.CreatePlantingMove(neighbour.ResourceType, tile.coordinate, neighbour.coordinate));
			    }
		    }
			return moves;
	    }

	    /// <summary>
	    /// Each tile that can be pillaged gets one move, defaulting to 1 weapon and allowing from 1
	    /// up to the maximum Rules reports for that tile.
	    /// </summary>
	    private List<Move> GetPillageMoves(PlayerState player, IGameState state)
	    {
		    List<Move> moves = new List<Move>();
		    foreach (ITile iTile in state.GameTiles.All())
		    {
			    if (Rules.CanPillageThisTile(player, iTile, state, out int max))
				    moves.Add(new Move
				    {
					    Type = MoveType.Pillage,
					    TargetTile = iTile.coordinate,
					    Parameters = new List<Parameter>
					    {
						    new Parameter {Amount = 1, MaxAmount = max, MinAmount = 1, Resource = ResourceType.Weapons}
					    }
				    });
		    }

		    return moves;
	    }

	    /// <summary>
	    /// Scales every quantity, e.g. [(Stone, 2)] by 3 gives [(Stone, 6)].
	    /// </summary>
	    private List<(ResourceType, int)> MultipleOf(List<(ResourceType, int)> input, int multiplyBy)
	    {
		    return input.Select(item => (item.Item1, item.Item2 * multiplyBy)).ToList();
	    }

	    /// <summary>
	    /// Returns null when the cost cannot be met with one helper move, an empty list when
	    /// nothing is missing, and otherwise a list with one bank or rival move covering the single
	    /// shortage.
	    /// </summary>
	    protected List<Move> CanAffordWithGlobalMoves(PlayerState player, IGameState state, List<ResourcePriceInfo> cost)
	    {
		    // The copy is used only to check workers, so the real player's worker pool is left
		    // untouched.
		    PlayerState inventory = Inventory(player, Rules);

		    (ResourceType resource, int amount) ducat = (ResourceType.Ducat, 0);
		    List<(ResourceType, int)> shortageCalculation = new List<(ResourceType, int)>();

		    (ResourceType resource, int amount) shortage = (default(ResourceType), 0);
		    int numberOfResourceShortage = 0;

		    foreach (var costItem in cost)
		    {
			    if (costItem.resource == ResourceType.Workers)
			    {
				    // Workers cannot be traded for, so a worker shortfall ends the search at once.
				    if (!inventory.UseWorkers(costItem.amount, false)) return null;
				    continue;
			    }

			    // Positive diff is surplus and negative diff is shortfall. Every non-worker line
			    // is kept, because surpluses pay for ducat shortfalls below.
			    int diff = player.GetAmount(costItem.resource) - costItem.amount;
			    shortageCalculation.Add((costItem.resource,diff));
			    if (costItem.resource == ResourceType.Ducat)
			    {
				    // Ducats left after paying this cost. It stays 0 when the cost has no ducat
				    // line, and the bank and rival checks below measure against it.
				    ducat = (ResourceType.Ducat, diff);
			    }
			    if (diff < 0)
			    {
				    shortage = (costItem.resource, diff);
				    numberOfResourceShortage++;
			    }

			    // Two or more short resources cannot be fixed by one move, so the search stops.
			    if (numberOfResourceShortage >= 2)
				    return null;
		    }

		    if (numberOfResourceShortage == 0)
			    return new List<Move>();

		    // Ducats are missing, so sell the smallest quantity of one surplus resource whose bank
		    // revenue covers the gap. Example: 5 ducats missing and 3 spare Wheat paying 2, 4 and
		    // 6 for 1, 2 and 3 units gives a sale of 3 Wheat.
		    if (shortage.resource == ResourceType.Ducat)
		    {
			    int missingDucats = System.Math.Abs(shortage.amount);
			    ResourceType resourceToSell = default(ResourceType);
			    int amountToSell = int.MaxValue;
			    foreach (var surplus in shortageCalculation)
			    {
				    if (surplus.Item2 <= 0) continue;
				    for (int amount = 1; amount <= surplus.Item2; amount++)
				    {
					    int revenue = System.Math.Abs(state.City.RivalTraders[state.City.Rivals[0]].GetRate(surplus.Item1, player, state, amount));
					    // Only a strictly smaller quantity replaces an earlier pick, so ties keep
					    // the resource found first.
					    if (revenue >= missingDucats && amount < amountToSell)
					    {
						    resourceToSell = surplus.Item1;
						    amountToSell = amount;
					    }
				    }
			    }

			    if (resourceToSell != default(ResourceType))
				    return new List<Move> {MoveFactory.CreateBankMove(resourceToSell, amountToSell, state.City.Rivals[0])};
			    return null;
		    }
		    else
		    {
			    // Another resource is missing, so both sources are priced and one whose price fits
			    // the remaining ducats is picked.
			    int bankCost;
			    var (rivalAmount,rivalCost) = (0,0);
			    var rivalHasThisResource = player.ExchangeRates.RivalRateTypes().Contains(shortage.resource);
				if (rivalHasThisResource)
				{
					var rivalExchangeRate = player.ExchangeRates.Rate(shortage.resource);
					// Rival trades come in batches: with a rate of (3, 2) and 5 missing, it takes
					// ceil(5 / 2) = 3 trades costing 3 × 3 = 9 ducats.
					rivalAmount = (int)System.Math.Ceiling((float)System.Math.Abs(shortage.amount) / rivalExchangeRate.Item2);
					rivalCost = rivalAmount * rivalExchangeRate.Item1;
					rivalHasThisResource = rivalCost <= ducat.amount;
				}
				
				// shortage.amount is negative here, and the absolute value of the rate for that
				// quantity is taken as the bank cost.
				bankCost = System.Math.Abs(state.City.RivalTraders[state.City.Rivals[0]].GetRate(shortage.resource, player, state, shortage.amount));
	            bool hasEnoughDucatsForBank = bankCost <= ducat.amount;

	            if (hasEnoughDucatsForBank & rivalHasThisResource)
	            {
		            // When both sources fit, the rival is chosen only if strictly cheaper, so a
		            // tie goes to the bank.
		            if (rivalCost < bankCost)
		            {
			            return new List<Move> {MoveFactory.CreateRivalTradeMove(shortage.resource, rivalAmount)};
		            }
		            else
		            {
			            return new List<Move> {MoveFactory.CreateBankMove(shortage.resource, shortage.amount, state.City.Rivals[0])};
		            }
	            }
	            else if (hasEnoughDucatsForBank)
		            return new List<Move> {MoveFactory.CreateBankMove(shortage.resource, shortage.amount, state.City.Rivals[0])};
	            else if (rivalHasThisResource)
		            return new List<Move> {MoveFactory.CreateRivalTradeMove(shortage.resource, rivalAmount)};
			    return null;
		    }
	    }

	    private PlayerState Inventory(PlayerState player, IRules rules)
	    {
		    PlayerState copy = player.Copy(null);
		    copy.IncrementAmount(ResourceType.Ducat, player.GetAmount(ResourceType.Ducat), false);
		    copy.IncrementAmount(ResourceType.Gold, player.GetAmount(ResourceType.Gold), false);
		    copy.IncrementAmount(ResourceType.Iron, player.GetAmount(ResourceType.Iron), false);
		    copy.IncrementAmount(ResourceType.Jewellery, player.GetAmount(ResourceType.Jewellery), false);
		    copy.IncrementAmount(ResourceType.Planks, player.GetAmount(ResourceType.Planks), false);
		    copy.IncrementAmount(ResourceType.Scaffolds, player.GetAmount(ResourceType.Scaffolds), false);
		    copy.IncrementAmount(ResourceType.Sculpture, player.GetAmount(ResourceType.Sculpture), false);
		    copy.IncrementAmount(ResourceType.Stone, player.GetAmount(ResourceType.Stone), false);
		    copy.IncrementAmount(ResourceType.Tools, player.GetAmount(ResourceType.Tools), false);
		    copy.IncrementAmount(ResourceType.Timber, player.GetAmount(ResourceType.Timber), false);
		    copy.IncrementAmount(ResourceType.Weapons, player.GetAmount(ResourceType.Weapons), false);
		    copy.IncrementAmount(ResourceType.Wheat, player.GetAmount(ResourceType.Wheat), false);
			copy.AdjustWorkers(WorkerPoolType.Ready, player.GetAmount(ResourceType.Workers));
		    copy.AdjustInfluence(player.influence);
			
		    return copy;
	    }
    }
}
