/*
 * Runs a computer player that picks one game move at a time and carries it out. On the first
 * TakeAction call it works out its desires and starts a move search on a copy of the game state,
 * either inline or on a background task. A later call, once the search has flagged completion,
 * ranks the found moves by the current phase and applies the chosen one through the game manager's
 * actions. Build, upgrade, plant and wonder moves repeat, regenerating and re-ranking same-kind
 * moves after each one. Counters for tile buying, hospital pressure, raid scores, greed and
 * rival-trade prestige feed the ranking comparers, and Export and Reload copy them and the desire
 * targets to and from a GreedyAIStruct.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DalnoLix.AI.Framework;
using RulesLibrary.Contracts;
using RulesLibrary.Extensions;
using RulesLibrary.Implementations;
using RulesLibrary.Implementations.AI;
using RulesLibrary.Implementations.Base;
using RulesLibrary.Rules;
using TransportTypes;
using TransportTypes.AI;
using TransportTypes.GameTypes;

namespace DalnoLix.AI
{
    public class GreedyAI : BaseAI
    {
        /// <summary>
        /// Holds the target building, public work and wanted resources. It is only created in
        /// Initialize, so Reload, SetupPhase and any ranking need Initialize to have run first.
        /// </summary>
        protected Desires _desires;
        /// <summary>
        /// Supplies the Actions object through which every chosen move is applied to the live game.
        /// </summary>
        readonly IGameManager _manager;
        /// <summary>
        /// When true, the move search runs on a thread-pool task after a one-second pause; when
        /// false, it runs inside the TakeAction call that starts it.
        /// </summary>
        private readonly bool _runLogicOnThread;

        public GreedyAI(IGameManager manager, IGameLogicLogger logger, bool runLogicOnThread)
            : base(logger)
        {
            _manager = manager;
            _runLogicOnThread = runLogicOnThread;
        }
        /// <summary>
        /// Restores the counters and desire targets that Export writes. It reads the same fields
        /// Export fills, so an export followed by a reload keeps the AI's plan.
        /// </summary>
        public void Reload(GreedyAIStruct str)
        {
            tilesBought = str.tilesBought;
            moneySpentOnTiles = str.moneySpentOnTiles;
            startingGoldForPhase = str.startingGoldForPhase;
            hospitalPressure = str.hospitalPressure;
            cumulativeRaidScores = str.cumulativeRaidScores;
            greedFactor = str.greedFactor;
            prestigeGainedSellingToRival = str.prestigeGainedSellingToRival;
            prestigeLostBuyingFromRival = str.prestigeLostBuyingFromRival;

            _desires.Reload(str.desiredBuilding, str.desiredPublicWork, str.desiredResources);
        }
        /// <summary>
        /// Takes _desires._desiredResources as it stands next to the two targets, matching the
        /// three arguments Reload hands to _desires.Reload.
        /// </summary>
        public GreedyAIStruct Export()
        {
            return new GreedyAIStruct()
            {
                tilesBought = tilesBought,
                moneySpentOnTiles = moneySpentOnTiles,
                startingGoldForPhase = startingGoldForPhase,
                hospitalPressure = hospitalPressure,
                cumulativeRaidScores = cumulativeRaidScores,
                greedFactor = greedFactor,
                prestigeGainedSellingToRival = prestigeGainedSellingToRival,
                prestigeLostBuyingFromRival = prestigeLostBuyingFromRival,
                desiredBuilding = _desires.TargetBuilding,
                desiredPublicWork = _desires.TargetPublicWork,
                desiredResources = _desires._desiredResources

            };
        }

        /// <summary>
        /// Sets the phase-one budget baseline: the first rival's price for every held natural
        /// resource and good, plus ducats. For example, goods worth 30 and 20 ducats give 50, so
        /// RankPhaseOneMoves stops buying once spending would pass 30 (0.6 of 50).
        /// </summary>
        public override void SetupPhase()
        {
            startingGoldForPhase = GetTotalValue() + _player.GetAmount(ResourceType.Ducat);
            tilesBought = 0;
            moneySpentOnTiles = 0;
            _desires.Clear();
        }
        /// <summary>
        /// Desires is built from the rules, player and state that the base call stores, so it has
        /// to come after base.Initialize.
        /// </summary>
        public override void Initialize(IGameState state, IRules rules, PlayerState player)
        {
            base.Initialize(state, rules, player);
            _desires = new Desires(Rules, _player, GameState);
        }
        /// <summary>
        /// Clears only the tile counters; desires and the phase baseline stay as they are.
        /// </summary>
        public void EndPhase()
        {
            tilesBought = 0;
            moneySpentOnTiles = 0;
        }

        public void EndTurnPostProcessing()
        {
            // While units are busy, pressure rises by 4 per busy unit; for example, a busyPool of
            // 3 adds 12. With no unit busy, it halves.
            if (_player.busyPool == 0) { if (hospitalPressure != 0) hospitalPressure /= 2; }
            else hospitalPressure += 4 * _player.busyPool;
            // Greed falls by one over the maximum turn count on each call. With 20 maximum turns
            // it drops by 0.05, reaching 0 after 20 calls from its starting value of 1.
            greedFactor -= 1 / (float)Rules.GetMaxTurns(GameState.NumberOfPlayers);
        }

        /// <summary>
        /// Carries out, in list order, the trades a move needs before it can be placed. Move types
        /// other than the three handled here are skipped.
        /// </summary>
        private void ExecuteRequiredMoves(List<Move> moves)
        {
            for (var index = 0; index < moves.Count; index++)
            {
                var requiredMove = moves[index];
                switch (requiredMove.Type)
                {
                    case MoveType.TradeInfluence:
                        Rules.SellInfluenceForGold(requiredMove.Parameters[0].Amount, _player, null);
                        break;
                    case MoveType.TradeWithRival:
                        // Prestige is read before and after the exchange. A rise adds to the
                        // selling total and a fall adds to the buying total, so both stay
                        // positive: 10 to 13 adds 3 to gained, and 10 to 8 adds 2 to lost.
                        // GetExchangeRateDesire compares the two totals.
                        var old = GameState.City.MaxPrestige(Rules);
                        // The amount is passed as its absolute value, so the parameter's sign
                        // never reaches ExchangeResources.
                        Rules.ExchangeResources(new List<(ResourceType, int)>()
                        {
                            (requiredMove.Parameters[0].Resource, Math.Abs(requiredMove.Parameters[0].Amount))
                        }, _player, null, GameState);
                        var diff = GameState.City.MaxPrestige(Rules) - old;
                        if (diff > 0)
                            prestigeGainedSellingToRival += diff;
                        else
                            prestigeLostBuyingFromRival -= diff;
                        break;
                    case MoveType.TradeWithBank:
                        // Bank trades go through the rival trader keyed by the move's Rival, with
                        // the signed amount passed unchanged.
                        GameState.City.RivalTraders[requiredMove.Rival].Exchange(new List<ValueTuple<ResourceType, int>>() { (requiredMove.Parameters[0].Resource, requiredMove.Parameters[0].Amount) }, _player, GameState, null, requiredMove.Rival, false);
                        break;
                }
            }
        }

        /// <summary>
        /// Rate types whose rate is already at maximum score 0; the rest score one plus their
        /// pressure. If the top type has positive pressure it is returned. For example, unmaxed A
        /// with pressure 0 and B with pressure 3 score 1 and 4, so B is returned. Otherwise the
        /// same ordering is done using held amounts.
        /// </summary>
        private ResourceType GetMarketRateDesire()
        {
            var sellValue = _player.ExchangeRates.RivalRateTypes().OrderByDescending(x => _player.ExchangeRates.Max(x) ? 0 : 1 + _desires.Pressure(x)).Select(y => new ValueTuple<ResourceType, int>(y, _desires.Pressure(y))).First();
            if (sellValue.Item2 > 0)
                return sellValue.Item1;
            var buyValue = _player.ExchangeRates.RivalRateTypes().OrderByDescending(x => _player.ExchangeRates.Max(x) ? 0 : 1 + _player.GetAmount(x))
                .Select(y => new ValueTuple<ResourceType, int>(y, _player.GetAmount(y)))
                .First();
            return buyValue.Item1;
        }
        /// <summary>
        /// If either side is already at maximum, the other side is chosen. Otherwise it sells when
        /// prestige gained selling to the rival exceeds prestige lost buying; a tie goes to Buy.
        /// </summary>
        private ExchangeType GetExchangeRateDesire()
        {
            if (_player.ExchangeRates.Max(ExchangeType.Buy))
                return ExchangeType.Sell;
            else if (_player.ExchangeRates.Max(ExchangeType.Sell))
                return ExchangeType.Buy;
            if (prestigeGainedSellingToRival > prestigeLostBuyingFromRival)
                return ExchangeType.Sell;
            return ExchangeType.Buy;
        }
        /// <summary>
        /// The search runs on a copy, so the wait does not touch the live state.
        /// _finishedProcessing is set only after _moves is assigned, and TakeAction polls that
        /// flag. In threaded mode the method returns to its caller at the await; in inline mode it
        /// finishes before returning.
        /// </summary>
        private async void RunThreadedLogic()
        {
            var copy = GameState.Copy(Rules);
                if (_runLogicOnThread)
                {
                    _moves = await Task.Run(() =>
                    {
                        Thread.Sleep(1000);
                        return PossibleMoves(_player, copy);
                    }
                    );
                }
                else _moves = PossibleMoves(_player, copy);

            _finishedProcessing = true;
        }
        /// <summary>
        /// Handshake between TakeAction and RunThreadedLogic: _startedProcessing stops a second
        /// search from starting, and _finishedProcessing says _moves is ready. Both are reset once
        /// a move is picked.
        /// </summary>
        private Dictionary<MoveType, List<Move>> _moves;
        private bool _startedProcessing = false;
        private bool _finishedProcessing = false;

        /// <summary>
        /// Phase-one budget state. RankPhaseOneMoves checks tilesBought and moneySpentOnTiles
        /// against startingGoldForPhase.
        /// </summary>
        private int tilesBought = 0;
        private float moneySpentOnTiles = 0;
        private float startingGoldForPhase = 0;
        /// <summary>
        /// These three values are passed into every BuildingComparer, so they shape both
        /// CalculateDesires and building choices.
        /// </summary>
        private int hospitalPressure = 0;
        private int cumulativeRaidScores = 0;
        private float greedFactor = 1;
        /// <summary>
        /// Running positive totals kept by ExecuteRequiredMoves and compared in
        /// GetExchangeRateDesire.
        /// </summary>
        private int prestigeLostBuyingFromRival = 0;
        private int prestigeGainedSellingToRival = 0;

        /// <summary>
        /// Meant to be called repeatedly. The first call computes desires and starts the search,
        /// and a call after completion picks and executes a move. In inline mode both happen in the
        /// same call.
        /// </summary>
        public override void TakeAction()
        {
            if (!_startedProcessing)
            {
                _startedProcessing = true;
                _logger?.LogLine("GreedyAI starting action",LogLevel.Normal);
                CalculateDesires();
                RunThreadedLogic();
            }

            if (_finishedProcessing)
            {
                if (_moves == null)
                    throw new TaskSchedulerException("Didn't finish calculating moves before trying to select one");
                var m = NextMove(_moves);
                // Flags are reset before the move runs, so the next TakeAction call starts a fresh
                // search on the updated state.
                _startedProcessing = false;
                _finishedProcessing = false;

                List<Move> moveList;
                switch (m.Type)
                {
                    // The first parameter's amount is the price and counts toward the 0.6 budget.
                    // This branch returns without EndAction.
                    case MoveType.BuyTile:
                        moneySpentOnTiles += m.Parameters[0].Amount;
                        tilesBought++;
                        _manager.Actions.BuyTile(GameState.GameTiles[m.TargetTile.Value], _player, null);
                        return;
                    // SellTiles, GrantInfluence and Pass all end the phase and return without
                    // EndAction.
                    case MoveType.SellTiles:
                        var tilesToBeSold = m.Parameters.Where(x => x.Resource == ResourceType.TilesToBeSold).ToList();
                        _manager.Actions.PassPhase(_player, null, false, null);
                        return;
                    case MoveType.Pass:
                        _manager.Actions.PassPhase(_player, null, false, null);
                        return;
                    case MoveType.BuildBuilding:

                        // After each build, building moves are regenerated from the live GameState
                        // and ranked together with the global moves. The loop continues while any
                        // building moves remain and the pick is not Pass.
                        do
                        {
                            if (m.Parameters[0].RequiredMoves != null && m.Parameters[0].RequiredMoves.Count > 0)
                                ExecuteRequiredMoves(m.Parameters[0].RequiredMoves);
                            var t = GameState.GameTiles[m.Parameters[0].TargetTile];
                            // BuildBuilding resolves the placement; these rules ask no market or
                            // exchange choice after it.
                            _manager.Actions.BuildBuilding(t, _player, null, BuildingSlot.Building, m.Parameters[0].Cranes, m.Building);
                            moveList = GetBuildingMoves(_player, GameState);
                            var afterMove = new Dictionary<MoveType, List<Move>>()
                            {
                               {MoveType.BuildBuilding,  moveList}
                            };
                            m = NextMove(AppendGlobalMoves(afterMove));
                            if (m.Type == MoveType.Pass)
                                break;
                        } while (moveList.Count > 0);
                        break;
                    case MoveType.UpgradeBuilding:
                        // Same loop shape as building: upgrade, regenerate upgrade moves, re-rank,
                        // and stop on Pass or an empty list.
                        do
                        {
                            if (m.Parameters[0].RequiredMoves != null && m.Parameters[0].RequiredMoves.Count > 0)
                                ExecuteRequiredMoves(m.Parameters[0].RequiredMoves);
                            var t = GameState.GameTiles[m.Parameters[0].TargetTile];
                            // These rules ask no market or exchange choice after an upgrade.
                            _manager.Actions.UpgradeBuilding(t, _player, null, BuildingSlot.Building, m.Parameters[0].Cranes, m.Building);
                            moveList = GetUpgradeMoves(_player, GameState);
                            var afterMove = new Dictionary<MoveType, List<Move>>()
                            {
                                { MoveType.UpgradeBuilding, moveList}
                            };
                            m = NextMove(AppendGlobalMoves(afterMove));
                            if (m.Type == MoveType.Pass)
                                break;
                        } while (moveList.Count > 0);

                        break;
                    // Unlike the other loops, this one has no Pass check and stops only when no
                    // planting moves remain.
                    case MoveType.PlantResource:

                        do
                        {
                            if (m.RequiredMoves != null && m.RequiredMoves.Count > 0)
                                ExecuteRequiredMoves(m.RequiredMoves);
                            // Plants onto the target tile, using the first origin tile listed on
                            // the move.
                            _manager.Actions.PlantResource(GameState.GameTiles[m.TargetTile.Value], _player, GameState.GameTiles[m.OriginTiles[0]]);
                            moveList = GetPlantingMoves(_player, GameState);
                            var afterMove = new Dictionary<MoveType, List<Move>>()
                            {
                                { MoveType.PlantResource, moveList}
                            };
                            m = NextMove(AppendGlobalMoves(afterMove));
                        } while (moveList.Count > 0);

                        break;
                    case MoveType.GrantInfluence:
                        _manager.Actions.PassPhase(_player, null, false, null);
                        return;
                    case MoveType.Pillage:
                        {
                            // The raid score comes from the attack and defend totals, plus the
                            // garrisons of this player's tiles next to the target versus the
                            // target's own garrison. Each raid score is added to
                            // cumulativeRaidScores, which later feeds BuildingComparer.
                            var tileToBePillaged = GameState.GameTiles[m.TargetTile.Value];
                            var attackValues = Rules.GetAttackValues(_player, tileToBePillaged, GameState);
                            var owner = GameState.Players.First(x => x.ID == tileToBePillaged.Owner);
                            var defendValues = Rules.GetDefendValues(owner, tileToBePillaged, GameState);
                            var neighboringTiles = tileToBePillaged.Neighbours(GameState.GameTiles).Where(x => x.Owner is { } && x.Owner == _player.ID).ToList();
                            int[] losses = new int[neighboringTiles.Count];
                            int attackingWeapons = neighboringTiles.Sum(x => x.GetDefensiveness().Garrison);
                            var result = new PillageResult(attackValues.Total, defendValues.Total, attackingWeapons, tileToBePillaged.GetDefensiveness().Garrison);
                            cumulativeRaidScores += result.RaidScore;
                            // Attacker losses are spread round-robin over the neighbouring tiles;
                            // 5 losses over 2 tiles give 3 and 2.
                            for (int i = 0; i < result.AttackersLost; i++)
                                losses[i % neighboringTiles.Count]++;
                            // Spoils go to desired resources first, in the order Sorted gives,
                            // each capped by what the owner holds and by the raid score left. With
                            // a score of 6 and the owner holding 4 and 5 of the first two, it
                            // takes 4 then 2.
                            var resourcesLeft = result.RaidScore;
                            var resources = _desires.Sorted((x, y) =>
                            {
                                if (resourcesLeft <= 0)
                                    return 0;
                                var toTake = Math.Min(owner.GetAmount(y), resourcesLeft);
                                resourcesLeft -= toTake;
                                return toTake;
                            });
                            var leftover = resourcesLeft;
                            // Any score still left is taken from tradeable resources with zero
                            // pressure, in rules order, until it is used up.
                            if (leftover > 0)
                            {
                                foreach (var item in Rules.TradeableResources)
                                {
                                    if (_desires.Pressure(item) == 0)
                                    {
                                        var toTake = Math.Min(owner.GetAmount(item), leftover);
                                        resources.Add(new ResourcePriceInfo(item, toTake, 0));
                                        leftover -= toTake;
                                        if (leftover <= 0)
                                            break;
                                    }
                                }
                            }
                            var losta = new List<(ITile, int)>();
                            for (int i = 0; i < neighboringTiles.Count; i++)
                                losta.Add((neighboringTiles[i], losses[i]));

                            throw new NotImplementedException("we will need to figure out how to get the used attacks for AIs now. Shouldn't break anything, but eventually the AIs will need to learn");
                        }
                    // Foundation and stage moves share one loop: both kinds are regenerated after
                    // each build and ranked together.
                    case MoveType.BuildStage:
                    case MoveType.BuildFoundation:

                        do
                        {
                            var currentTile = GameState.GameTiles[m.Parameters[0].TargetTile];
                            if (m.Parameters[0].RequiredMoves != null && m.Parameters[0].RequiredMoves.Count > 0)
                                ExecuteRequiredMoves(m.Parameters[0].RequiredMoves);
                            // The final argument is true for a foundation and false for a stage.
                            _manager.Actions.BuildWonder(currentTile, _player, GameState.PublicWorks[m.PublicWorkType],
                                m.Parameters[0].Cranes, null, m.Type == MoveType.BuildFoundation);
                            var foundationMoves = GetFoundationMoves(_player, GameState);
                            var stageMoves = GetStageMoves(_player, GameState);
                            moveList = foundationMoves.Concat(stageMoves).ToList();
                            var afterMove = new Dictionary<MoveType, List<Move>>()
                            {
                                { MoveType.BuildFoundation, foundationMoves},
                                { MoveType.BuildStage, stageMoves}
                            };
                            m = NextMove(AppendGlobalMoves(afterMove));
                            if (m.Type == MoveType.Pass)
                                break;
                        } while (moveList.Count > 0);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
                // Reached only after the build, upgrade, plant and wonder branches; the purchase
                // and pass branches return earlier.
                _manager.Actions.EndAction(_player, null);
            }
        }

        /// <summary>
        /// Any phase other than the three listed throws.
        /// </summary>
        public Move NextMove(Dictionary<MoveType, List<Move>> moves)
        {
            switch (GameState.CurrentPhase)
            {
                case Phases.PhaseOne:
                    return RankPhaseOneMoves(moves);
                case Phases.PhaseTwo:
                    return RankPhaseTwoMoves(moves);
                case Phases.PhaseThree:
                    return RankPhaseThreeMoves(moves);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Candidates are unique level-three buildings that no player owns yet. The comparer's top
        /// pick becomes the desired building, and with no candidates the current desire is kept.
        /// </summary>
        private void CalculateDesires()
        {
            var targets = Rules.UniqueBuildings(BuildingLevel.Three)
                .Where(x => !GameState.Players.Any(y => y.Buildings.Count((x)) > 0))
                .Select(x => new Move
                {
                    Building = x,
                }).OrderByDescending(x => x, new BuildingComparer(greedFactor, GameState, Rules, _player, _desires, hospitalPressure, cumulativeRaidScores))
                .ToList();
            if (targets.Count > 0)
                _desires.SetDesiredBuilding(targets.First().Building);
        }
        /// <summary>
        /// Each held natural resource or good is priced at the first rival's rate for the whole
        /// held amount. Math.Abs makes each contribution non-negative.
        /// </summary>
        private int GetTotalValue()
        {
            int v = 0;
            foreach (var item in Rules.NaturalResources.Concat(Rules.Goods))
            {
                var amt = _player.GetAmount(item);
                if (amt <= 0) continue;
                v += Math.Abs(GameState.City.RivalTraders[GameState.City.Rivals[0]].GetRate(item, _player, GameState, amt));
            }
            return v;
        }

        /// <summary>
        /// A purchase qualifies while tilesBought is at most 5, allowing up to six, and while
        /// spending after the purchase stays at or below 0.6 of the baseline. With a baseline of 50
        /// and 20 spent, a 10 tile gives 0.6 and is kept, while an 11 tile gives 0.62 and is
        /// dropped. Pass is appended after the purchases, so it wins only when none qualify.
        /// </summary>
        private Move RankPhaseOneMoves(Dictionary<MoveType, List<Move>> moves)
        {
            var tilePurchases = moves[MoveType.BuyTile];
            var availableTilePurchases = tilePurchases.Where(x => tilesBought <= 5 && (x.Parameters[0].Amount + moneySpentOnTiles) / startingGoldForPhase <= 0.6f);
            var ordered = availableTilePurchases.OrderByDescending(x => x, new BasicTilePurchaseComparer(GameState));

            var move = moves.ContainsKey(MoveType.Pass) ? ordered.Concat(moves[MoveType.Pass]).First() : ordered.First();
            return move;
        }

        /// <summary>
        /// Priority order is: upgrades to unique level-three buildings, then upgrades to
        /// AndorTemple, Barracks or Embassy, then upgrades to level-two buildings, then level-one
        /// builds, then the best planting move, and finally Pass.
        /// </summary>
        private Move RankPhaseTwoMoves(Dictionary<MoveType, List<Move>> moves)
        {
            var uniqueBestMove = moves.ContainsKey(MoveType.UpgradeBuilding) ? BestBuildingMove(moves[MoveType.UpgradeBuilding].Where(x => Rules.UniqueBuildings(BuildingLevel.Three).Contains(x.Building)).ToList()) : null;
            if (uniqueBestMove != null) return uniqueBestMove;

            var unitPlaces = moves.ContainsKey(MoveType.UpgradeBuilding)
                ? BestBuildingMove(moves[MoveType.UpgradeBuilding]
                    .Where(x => x.Building == BuildingType.AndorTemple || x.Building == BuildingType.Barracks || x.Building == BuildingType.Embassy).ToList())
                : null;

            if (unitPlaces != null) return unitPlaces;
            var craftyPlaces = moves.ContainsKey(MoveType.UpgradeBuilding)
                ? BestBuildingMove(moves[MoveType.UpgradeBuilding].Where(x => Rules.Buildings(BuildingLevel.Two).Contains(x.Building)).ToList())
                : null;

            if (craftyPlaces != null) return craftyPlaces;

            var simplePlaces = moves.ContainsKey(MoveType.BuildBuilding)
                ? BestBuildingMove(moves[MoveType.BuildBuilding]
                    .Where(x => Rules.Buildings(BuildingLevel.One).Contains(x.Building)).ToList())
                : null;

            if (simplePlaces != null) return simplePlaces;
            if (moves.ContainsKey(MoveType.PlantResource) && moves[MoveType.PlantResource].Count > 0)
                return
                        moves[MoveType.PlantResource].OrderByDescending(x => x, new PlantingComparer(GameState, _player, _desires)).First(); else
                return moves[MoveType.Pass].First();
        }

        private Move RankPhaseThreeMoves(Dictionary<MoveType, List<Move>> moves)
        {
            // Foundation and stage moves are ranked together.
            var wonderMoves = new[] { MoveType.BuildFoundation, MoveType.BuildStage }.Where(moves.ContainsKey).SelectMany(x => moves[x]).ToList();
            if (wonderMoves.Count > 0)
            {
                var bestMove = wonderMoves
                    .OrderByDescending(x => x, new StageBuildingComparer(_desires, GameState, _player)).First();
                return bestMove;
            }

            // Pillage targets are ranked by the maximum amount minus the tile's defensiveness
            // score, so 8 against 3 ranks as 5.
            if (moves.ContainsKey(MoveType.Pillage) && moves[MoveType.Pillage].Count > 0)
                return moves[MoveType.Pillage]
                    .OrderByDescending(t => t.Parameters[0].MaxAmount - GameState.GameTiles[t.TargetTile.Value].GetDefensiveness().Score)
                    .First();

            return moves[MoveType.Pass].First();
        }

        /// <summary>
        /// Returns null on an empty list so RankPhaseTwoMoves falls through to the next tier. It
        /// also sorts the winner's Parameters by placement, so Parameters[0], which TakeAction
        /// uses, is the best placement.
        /// </summary>
        private Move BestBuildingMove(List<Move> buildingMoves)
        {
            if (buildingMoves.Count > 0)
            {
                var sortedBuilds = buildingMoves.OrderByDescending(x => x, new BuildingComparer(greedFactor, GameState, Rules, _player, _desires, hospitalPressure, cumulativeRaidScores)).ToList();
                var t = sortedBuilds.First();
                t.Parameters = t.Parameters.OrderByDescending(x => x, new BuildingPlacementComparer(_player, t, GameState, _desires)).ToList();
                return t;
            }
            return null;
        }
    }
}
