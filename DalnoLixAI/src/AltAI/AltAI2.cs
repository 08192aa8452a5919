/*
 * Chooses a computer player's moves with a budgeted search over copies of the game, scoring each
 * state by feeding it to a simulation and evaluating it with a genetic sequence. TakeAction calls
 * Plan, which puts the live manager in a Guid-keyed node table as the root. PlanNext and
 * GetMovesForAction then grow a tree of scored copies across several players' turns. The best node
 * reached for this player is walked back to the root, and only the first action of that path is
 * applied to the live game through ActionLogic. CollectPossibleMoves and the Get*Moves helpers
 * list candidate moves for the current phase. Pruning data about score trends and
 * influence-trading turns travels with each node and carries over between calls.
 */
using DalnoLix.AI.Framework;
using DalnoLix.AI.Genetics.Contracts;
using RulesLibrary.Contracts;
using RulesLibrary.Extensions;
using RulesLibrary.Implementations;
using RulesLibrary.Implementations.AI;
using RulesLibrary.Implementations.Base;
using RulesLibrary.Rules;
using System;
using System.Collections.Generic;
using System.Linq;
using TransportTypes;
using TransportTypes.GameTypes;
using static TransportTypes.GameTypes.GamePhase;
using ResourceType = TransportTypes.GameTypes.ResourceType;

namespace DalnoLix.AI.AltAI
{
    /// <summary>
    /// Search-based player built on BaseAI; one instance keeps its pruning history and node table
    /// across calls to TakeAction.
    /// </summary>
    public class AltAI2 : BaseAI
    {
        /// <summary>
        /// Evaluation input: each scoring sets InputData to a game state before asking the sequence
        /// for a value.
        /// </summary>
        private ISimulation<IGameState, float, float> _simulation;
        private IGameManager _manager;
        /// <summary>
        /// Produces the numeric score for whatever state is currently loaded into the simulation;
        /// higher is better in every comparison below.
        /// </summary>
        private IGeneticSequence<IGameState, float> _sequence { get; set; }
        /// <summary>
        /// Move types that may be followed, within the same action, by further moves of the same
        /// type; GetMovesForAction chains follow-ups only for these.
        /// </summary>
        private readonly HashSet<MoveType> _multipleMoveTypes = new HashSet<MoveType> { MoveType.Building, MoveType.Upgrade, MoveType.Plant, MoveType.BuildPublicWork, MoveType.AddStageToPublicWork };
        /// <summary>
        /// Manager is the live game this player acts on; planning reads it and works only on copies
        /// of it.
        /// </summary>
        public AltAI2(IGameLogicLogger logger, IGeneticSequence<IGameState, float> sequence, ISimulation<IGameState, float, float> simulation, bool tracked, IGameManager manager) : base(logger)
        {
            _manager = manager;
            _simulation = simulation;
            _sequence = sequence;
            Tracked = tracked;
        }
        /// <summary>
        /// Null until the first Plan call, which creates it with one empty turn set per player;
        /// afterwards it holds the details of the last executed node.
        /// </summary>
        private AIPruningDetails _longTermDetails = null;
        /// <summary>
        /// Scores a move without touching the given manager: the move is applied to a copy, the
        /// copy's state is loaded into the simulation and the sequence value is read. The copy is
        /// returned so it can become the child node's state.
        /// </summary>
        private (float stateScore, IGameManager updatedState) CalculateStateScore(IGameManager manager, Move move)
        {
            var newState = manager.Copy();
            ActionLogic(move, newState.Actions, newState.GameState, true);
            _simulation.InputData = newState.GameState;
            return (_sequence.Value(_simulation), newState);
        }
        public override void SetupPhase()
        { }
        /// <summary>
        /// Carries out the helper moves that make a build, upgrade, plant or public work
        /// affordable, applied straight through Rules and the bank on the given state. Move types
        /// other than the three handled here are skipped without error.
        /// </summary>
        private void ExecuteRequiredMoves(IGameState state, List<Move> moves)
        {
            for (var i = 0; i < moves.Count; i++)
            {
                switch (moves[i].Type)
                {
                    case MoveType.SellInfluence:
                        Rules.SellInfluenceForGold(moves[i].Parameters[0].Amount, state.CurrentPlayer);
                        break;
                    case MoveType.ExchangeFlowerForGold:
                        // The amount is made positive with Math.Abs before being passed as the
                        // fund cost, so a negative parameter amount gives the same exchange as a
                        // positive one.
                        Rules.ExchangeResources(new List<(ResourceType resource, int fundCost)> { (moves[i].Parameters[0].Resource, Math.Abs(moves[i].Parameters[0].Amount)) }, state.CurrentPlayer, null, state);
                        break;
                    case MoveType.ExchangeForResource:
                        state.Bank.Exchange(new List<(ResourceType, int)> { (moves[i].Parameters[0].Resource, moves[i].Parameters[0].Amount) }, state.CurrentPlayer);
                        break;
                }
            }
        }
        /// <summary>
        /// Plans from scratch on every call and then applies the planned moves to the live manager
        /// in order.
        /// </summary>
        public override void TakeAction()
        {
            // The counters measure only this call's search; testedBranches is also the budget that
            // stops the search, so it must start at zero.
            testedBranches = 0;
            prunedBranches = 0;
            // Plan adds the root under Guid.Empty with Dictionary.Add, which throws on a duplicate
            // key, so nodes from the previous call must be gone first.
            if (dictionary.Count > 0)
                dictionary.Clear();
            var plannedTurn = Plan(_manager);
            var shouldEndTurn = false;
            foreach (var move in plannedTurn)
            {
                ActionLogic(move, _manager.Actions, _manager.GameState, false);
                // A Pass or Buy move is left to finish the turn on its own; every other planned
                // action is closed with EndAction below.
                if (move.Type == MoveType.Pass || move.Type == MoveType.Buy)
                    shouldEndTurn = true;
            }
            _manager.GameState.History.Add(new HistoryItem($"tested {testedBranches}, of which we pruned {prunedBranches}"));
            if (!shouldEndTurn)
            {
                _manager.EndAction();
            }
        }
        private int prunedBranches = 0;
        private int testedBranches = 0;
        /// <summary>
        /// Node table of the search tree: each entry holds its parent id, the move that led to it,
        /// the resulting manager copy, its score and its pruning details. Guid.Empty is the root,
        /// and the capacity matches the branch budget passed to PlanNext.
        /// </summary>
        private Dictionary<Guid, (Guid Parent, Move Move, IGameManager GameState, float score, AIPruningDetails Details)> dictionary
            = new Dictionary<Guid, (Guid Parent, Move Move, IGameManager GameState, float score, AIPruningDetails Details)>(100_000);
        /// <summary>
        /// Builds the search tree from the given manager and returns the moves to play now. The
        /// result is never empty: it throws when no scored node for this player was found.
        /// </summary>
        private List<Move> Plan(IGameManager manager)
        {
            if (_longTermDetails == null)
            {
                _longTermDetails = new AIPruningDetails();
                foreach (var player in manager.GameState.Players)
                {
                    _longTermDetails.TurnsWithInfluenceTrading.Add(player.Name, new HashSet<int>());
                }
            }
            else if (_longTermDetails.ScoreDeltas.Count > 0)
                _longTermDetails.ScoreDeltas.Clear();

            dictionary.Add(Guid.Empty, (Guid.Empty, null, manager, float.MinValue, _longTermDetails));
            var bestGuid = Guid.Empty;
            // 100000 is the overall branch budget and the budget for this player's turns, 700 the
            // budget for other players' turns, and 7 the deepest turn level expanded, so levels 0
            // to 7 are searched.
            PlanNext(new List<Guid> { Guid.Empty }, 100000, 700, 7, 0, ref dictionary, ref bestGuid);
            var bestPlan = new List<(Guid Parent, Move Move, IGameManager GameState, float score, AIPruningDetails Details)>();
            // Walks parent links from the best node back to the root, inserting at the front so
            // bestPlan runs root-first. The root itself is not added, because the walk ends when
            // it reaches Guid.Empty.
            while (bestGuid != Guid.Empty)
            {
                bestPlan.Insert(0, dictionary[bestGuid]);
                bestGuid = dictionary[bestGuid].Parent;
            }
            var returnData = new List<Move>();
            AIPruningDetails latestDetails = null;
            for (var i = 0; i < bestPlan.Count; i++)
            {
                var state = bestPlan[i].GameState.GameState;
                // Only the leading run of moves with the same type as the first is played. For
                // example, Building, Building, Pass yields the two buildings only.
                if (bestPlan[i].Move.Type != bestPlan[0].Move.Type)
                {
                    break;
                }
                returnData.Add(bestPlan[i].Move);
                latestDetails = bestPlan[i].Details;
                // The move that moved play into another phase or to another player is still kept,
                // but nothing after it is, because later nodes belong to someone else's decision.
                if (state.CurrentPhase != manager.GameState.CurrentPhase || state.CurrentPlayer.Name != manager.GameState.CurrentPlayer.Name)
                {
                    break;
                }
            }
            if (returnData.Count == 0)
                throw new Exception("can't have 0 here, we must at least pass");
            // Keeps the details of the last played node, so later plans remember the turns in
            // which influence was traded.
            _longTermDetails = latestDetails;
            return returnData;
        }
        /// <summary>
        /// Expands the given nodes depth-first, one turn level per recursion, until the level limit
        /// or the shared budget is reached.
        /// </summary>
        private void PlanNext(List<Guid> guidsToAdvance, int ourDepth, int enemyDepth, int maxLongTermDepth, int longTermDepth, ref Dictionary<Guid, (Guid Parent, Move Move, IGameManager GameState, float score, AIPruningDetails Details)> actionChains, ref Guid bestGuid)
        {
            if (longTermDepth > maxLongTermDepth) return;
            foreach (var guid in guidsToAdvance)
            {
                var state = actionChains[guid].GameState;
                // Whose turn a node's state is in decides which budget applies: ourDepth for this
                // player, enemyDepth for the others.
                var isOurState = state.GameState.CurrentPlayer.Name == _player.Name;
                var depth = isOurState ? ourDepth : enemyDepth;
                // A node reached by any move except Buy ends that action before its children are
                // generated; the root has no move and Buy nodes do not end it here.
                var endPreviousAction = actionChains[guid].Move != null && actionChains[guid].Move.Type != MoveType.Buy;

                var retval = GetMovesForAction(state.GameState.CurrentPlayer.Name, guid, depth, endPreviousAction, isOurState, ref actionChains, ref bestGuid); ;
                // testedBranches counts every scored move in the whole search, so this break stops
                // all further expansion once the global budget is exceeded.
                if (testedBranches > ourDepth)
                {
                    break;
                }
                PlanNext(retval, ourDepth, enemyDepth, maxLongTermDepth, longTermDepth + 1, ref actionChains, ref bestGuid);
            }
        }
        /// <summary>
        /// Scores every legal move for one node, adds the surviving ones to the table and returns
        /// their ids. Follow-up moves of chainable types are added to the same flat list. depth
        /// counts chained follow-ups inside one action and is separate from the turn level.
        /// </summary>
        private List<Guid> GetMovesForAction(string nameToSimFor, Guid myChain, int maxDepth, bool endPreviousAction, bool isOurSimulation, ref Dictionary<Guid, (Guid Parent, Move Move, IGameManager GameState, float score, AIPruningDetails Details)> allMoveChains, ref Guid bestMoveChain, int depth = 0)
        {
            var retval = new List<Guid>();
            // maxDepth is compared with the global counter, so once 700 moves have been scored
            // anywhere in the search, nodes in other players' turns produce no children.
            if (testedBranches > maxDepth) return retval;
            if (depth > 5) return retval;
            var start = allMoveChains[myChain].GameState;
            if (endPreviousAction)
            {
                // Ending the action is done on a fresh copy so the parent node's stored state
                // stays as it was when scored.
                start = start.Copy();
                start.EndAction();
            }
            // In a chained follow-up, only moves of the previous move's type are collected, so the
            // chain stays within one action. The root and each new action have no filter.
            var moveType = depth == 0 ? default(MoveType?) : allMoveChains[myChain].Move.Type;
            // Influence trades are offered only if this chain has not yet recorded one for the
            // current turn, checked per player in the node's own details.
            var moves = CollectPossibleMoves(moveType, start.GameState.Players.First(x => x.Name == nameToSimFor), start.GameState, !allMoveChains[myChain].Details.TurnsWithInfluenceTrading[nameToSimFor].Contains(start.GameState.CurrentTurn));

            var testResults = new List<(float score, IGameManager gameState, Move move)>();
            foreach (var move in moves)
            {
                // Every candidate is scored on its own copy of start, and each scoring adds one to
                // the shared budget counter.
                var result = CalculateStateScore(start, move);
                testedBranches++;
                testResults.Add((result.stateScore, result.updatedState, move));
            }
            // Children are added best-first, so the higher-scoring branches are expanded before
            // the budget runs out.
            testResults = testResults.OrderByDescending(x => x.score).ToList();
            foreach (var result in testResults)
            {
                var id = Guid.NewGuid();
                // Details are copied per child so sibling branches keep separate histories of
                // score changes and trading turns.
                var details = allMoveChains[myChain].Details.Copy();
                if (result.move.Type == MoveType.SellInfluence)
                    details.TurnsWithInfluenceTrading[nameToSimFor].Add(allMoveChains[myChain].GameState.GameState.CurrentTurn);
                // The delta is measured against the parent's score. For example, a parent at 10
                // and a child at 8 adds -2.
                details.ScoreDeltas.Add(result.score - allMoveChains[myChain].score);
                if (!ShouldPruneThisBranch(result.score, allMoveChains[myChain].score, details))
                {

                    allMoveChains.Add(id, (myChain, result.move, result.gameState, result.score, details));
                    retval.Add(id);
                    // The best node is only ever a node of this player; other players' nodes take
                    // part in the tree but can never be chosen.
                    if (_player.Name == nameToSimFor)
                        if (bestMoveChain == Guid.Empty || allMoveChains[bestMoveChain].score < result.score)
                            bestMoveChain = id;
                    if (_multipleMoveTypes.Contains(result.move.Type))
                        retval.AddRange(GetMovesForAction(nameToSimFor, id, maxDepth, false, isOurSimulation, ref allMoveChains, ref bestMoveChain, depth + 1));
                }
                else
                {
                    prunedBranches++;
                    continue;
                }
            }
            // Clears the state that the last scoring left loaded in the simulation.
            _simulation.InputData = null;
            if (!isOurSimulation)
            {
                // A ref parameter cannot be captured by a lambda, so the table is copied into a
                // local before sorting by score.
                var chains = allMoveChains;
                // Other players keep only their five best replies, which limits the branching in
                // turns this player does not control.
                retval = retval.OrderByDescending(x => chains[x].score).Take(5).ToList();
            }
            return retval;
        }
        /// <summary>
        /// returns true when current state score is worse than initial state score and [n-1] is also bad
        /// </summary>
        /// <param name="score"></param>
        /// <param name="initial"></param>
        /// <param name="details"></param>
        /// <returns></returns>
        private bool ShouldPruneThisBranch(float score, float initial, AIPruningDetails details)
        {
            // The newest delta equals score minus initial, so once score is below initial it is
            // already negative. Pruning then depends on the delta before it: deltas +5, -2, -1
            // prune, while +5, +1, -1 keep the branch.
            if (score >= initial) return false;
            if (details.ScoreDeltas.Count >= 2 && details.ScoreDeltas.Last() < 0 && details.ScoreDeltas[details.ScoreDeltas.Count - 2] < 0)
                return true;
            return false;
        }
        /// <summary>
        /// For a Market, tries raising this player's rate by one for each resource the rival buys
        /// or sells and returns the resource whose raised rate scores best. It returns
        /// ResourceType.None for any other building or when every rate is already at its maximum.
        /// </summary>
        private ResourceType GetMarketRateDesire(BuildingType building, PlayerState player, IGameState state)
        {
            if (building != BuiltTypes.Market)
                return ResourceType.None;
            var ratesState = state.Copy(Rules);
            var bestScore = float.MinValue;
            var bestResource = ResourceType.None;
            // The same resource can appear in both key sets and is then evaluated twice, which
            // does not change the outcome.
            foreach (var resource in ratesState.City.Rival.RivalBuysItems.Keys.Concat(ratesState.City.Rival.RivalSellItems.Keys))
            {
                var simState = ratesState.Copy(Rules);
                // The player is found by ID inside the copy so the adjustment changes the copy,
                // not the caller's state.
                var selectedPlayer = simState.Players.First(x => x.ID == player.ID);
                if (selectedPlayer.ExchangeRates.Max(resource))
                    continue;
                selectedPlayer.ExchangeRates.Adjust(resource, 1);
                _simulation.InputData = simState;
                var score = _sequence.Value(_simulation);
                // The check on ResourceType.None makes sure the first resource tried is accepted
                // even if its score equals float.MinValue.
                if (score > bestScore || bestResource == ResourceType.None)
                {
                    bestScore = score;
                    bestResource = resource;
                }
            }
            return bestResource;
        }
        /// <summary>
        /// Scores the state after raising the player's exchange rate one step of the given type, on
        /// a copy. When that rate is already at its maximum, it returns float.MinValue unchanged.
        /// </summary>
        private float GetExchangeScore(IGameState state, PlayerState player, ExchangeType type)
        {
            var ratesState = state.Copy(Rules);
            var simState = ratesState.Copy(Rules);
            var selectedPlayer = simState.Players.First(x => x.ID == player.ID);
            var bestScore = float.MinValue;
            if (!selectedPlayer.ExchangeRates.Max(type))
            {
                selectedPlayer.ExchangeRates.Adjust(type, 1);
                _simulation.InputData = simState;
                bestScore = _sequence.Value(_simulation);
            }
            return bestScore;
        }
        /// <summary>
        /// For a Commercial Exchange, picks whichever of the two exchange options scores higher; on
        /// a tie, including both being at their maximum, the second option is returned.
        /// </summary>
        private ExchangeType GetExchangeRateDesire(BuildingType building, IGameState state, PlayerState player)
        {
            if (building != BuiltTypes.CommercialExchange)
                return ExchangeType.None;
            var one = GetExchangeScore(state, player, ExchangeType.Ducats4to1_Flower1to1_Goods3to1);
            var two = GetExchangeScore(state, player, ExchangeType.Ducats3to1_Flower1to1_Goods2to1);
            if (one > two)
                return ExchangeType.Ducats4to1_Flower1to1_Goods3to1;
            return ExchangeType.Ducats3to1_Flower1to1_Goods2to1;
        }
        /// <summary>
        /// Picks the resources to take in a raid one unit at a time. Each round moves one unit of
        /// every natural resource or good the defender still holds to the attacker on a copy and
        /// keeps the best-scoring copy. It stops early when the defender has none of any of them,
        /// and returns per-resource counts with a price of zero.
        /// </summary>
        private List<ResourcePriceInfo> SelectResourcesToPillage(int raidScore, PlayerState attacker, PlayerState defender, IGameState state)
        {
            var used = new Dictionary<ResourceType, int>();
            var simState = state;
            for (var i = 0; i < raidScore; i++)
            {
                var bestScore = float.MinValue;
                var bestResource = ResourceType.None;
                foreach (var resource in Rules.NaturalResources.Concat(Rules.Goods))
                {
                    var attempt = simState.Copy(Rules);
                    var tempAttacker = attempt.Players.First(x => x.ID == attacker.ID);
                    var tempDefender = attempt.Players.First(x => x.ID == defender.ID);
                    if (tempDefender.GetAmount(resource) < 1)
                        continue;
                    tempAttacker.IncrementAmount(resource, 1, true);
                    tempDefender.IncrementAmount(resource, -1, true);
                    var score = _sequence.Value(_simulation);
                    if (score > bestScore)
                    {
                        bestScore = score;
                        bestResource = resource;
                        // The best attempt becomes the base state, so each later candidate and
                        // round starts from the resources already taken.
                        simState = attempt;
                    }
                }
                if (bestResource == ResourceType.None)
                    break;
                if (!used.ContainsKey(bestResource)) used.Add(bestResource, 0);
                used[bestResource]++;
            }
            var returnData = used.Select(x => new ResourcePriceInfo(x.Key, x.Value, 0)).ToList();
            return returnData;
        }
        /// <summary>
        /// Applies one move to the given state through the given action interface; it is used both
        /// for planning on copies and for play on the live game.
        /// </summary>
        private void ActionLogic(Move selected, IActionExecution actions, IGameState stateToUse, bool isPlan)
        {
            // Moves always act on the current player inside the given state, looked up by name so
            // that copies resolve to their own player object.
            var player = stateToUse.Players.First(x => x.Name == stateToUse.CurrentPlayer.Name);
            switch (selected.Type)
            {
                case MoveType.SellInfluence:
                    // The last argument is true for selling influence, which leaves Resource at
                    // its default, and false for buying influence, which sets Resource to Ducat.
                    actions.ExchangeInfluenceAndGold(player, selected.Parameters[0].Amount, selected.Resource != ResourceType.Ducat);
                    break;
                case MoveType.Buy:
                    actions.BuyTile(stateToUse.GameTiles[selected.TargetTile.Value], player);
                    break;
                case MoveType.NaturalResourcePass:
                    var customResourcesUsed = selected.Parameters.Where(x => x.Resource == ResourceType.CustomResource).ToList();
                    actions.PassPhase(player);
                    break;
                case MoveType.PassNoAction:
                    actions.PassPhase(player);
                    break;
                case MoveType.Pass:
                    actions.PassPhase(player);
                    break;
                case MoveType.Building:
                    // The helper moves run before the build so the resources they provide exist
                    // when BuildBuilding checks the cost.
                    if (selected.Parameters[0].RequiredMoves != null && selected.Parameters[0].RequiredMoves.Count > 0)
                        ExecuteRequiredMoves(stateToUse, selected.Parameters[0].RequiredMoves);
                    var tile = stateToUse.GameTiles[selected.Parameters[0].TargetTile];
                    actions.BuildBuilding(tile, player, selected.Building);
                    // The market rate to raise is chosen by scoring each option, which only
                    // matters when the building is a Market.
                    Rules.ResolveBuildingPlacement(player, selected.Building, GetMarketRateDesire(selected.Building, player, stateToUse), ExchangeType.None);
                    break;
                case MoveType.Upgrade:
                    if (selected.Parameters[0].RequiredMoves != null && selected.Parameters[0].RequiredMoves.Count > 0)
                        ExecuteRequiredMoves(stateToUse, selected.Parameters[0].RequiredMoves);
                    var upgradeTile = stateToUse.GameTiles[selected.Parameters[0].TargetTile];
                    actions.UpgradeBuilding(upgradeTile, player, selected.Building);
                    // An upgrade may raise an exchange rate instead; only a Commercial Exchange
                    // gets an option other than None.
                    Rules.ResolveBuildingPlacement(player, selected.Building, ResourceType.None, GetExchangeRateDesire(selected.Building, stateToUse, player));
                    break;
                case MoveType.Plant:
                    // Planting moves keep their helper moves on the move itself, not in its first
                    // parameter as the other building moves do.
                    if (selected.RequiredMoves != null && selected.RequiredMoves.Count > 0)
                        ExecuteRequiredMoves(stateToUse, selected.RequiredMoves);
                    actions.PlantResource(stateToUse.GameTiles[selected.TargetTile.Value], player, selected.Resource);
                    break;
                case MoveType.EndPhase:
                    actions.PassPhase(player);
                    break;
                case MoveType.Attack:
                    var pillageTile = stateToUse.GameTiles[selected.TargetTile.Value];
                    var attackValues = Rules.GetAttackValues(player, pillageTile, stateToUse);
                    var defender = stateToUse.Players.First(x => x.ID == pillageTile.Owner);
                    var defendValues = Rules.GetDefendValues(defender, pillageTile, stateToUse);
                    var attackingTiles = pillageTile.Neighbours(stateToUse.GameTiles).Where(x => x.Owner == player.ID).ToList();
                    var lossesPerTile = new int[attackingTiles.Count];
                    var garrison = attackingTiles.Sum(x => x.GetDefensiveness().Garrison);
                    var result = new PillageResult(attackValues.Total, defendValues.Total, garrison, pillageTile.GetDefensiveness().Garrison);
                    for (var i = 0; i < result.AttackersLost; i++)
                        lossesPerTile[i % attackingTiles.Count]++;
                    var selectedResourcesToPillage = SelectResourcesToPillage(result.RaidScore, player, defender, stateToUse);

                    var losers = new List<(ITile, int)>();
                    for (var i = 0; i < attackingTiles.Count; i++)
                        losers.Add((attackingTiles[i], lossesPerTile[i]));
                    throw new NotImplementedException("we will need to figure out how to get the used attacks for AIs now. Shouldn't break anything, but eventually the AIs will need to learn");
                case MoveType.BuildPublicWork:
                case MoveType.AddStageToPublicWork:
                    if (selected.Parameters[0].RequiredMoves != null && selected.Parameters[0].RequiredMoves.Count > 0)
                        ExecuteRequiredMoves(stateToUse, selected.Parameters[0].RequiredMoves);
                    // The last argument tells BuildWonder whether this lays a new foundation
                    // (true) or adds a stage (false).
                    actions.BuildWonder(stateToUse.GameTiles[selected.Parameters[0].TargetTile], player, stateToUse.PublicWorks[selected.PublicWorkType], selected.Type == MoveType.BuildPublicWork);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
        /// <summary>
        /// Lists the candidate moves for the current phase. A non-null filter keeps only moves of
        /// that type, except that Pass is always offered in the Exploit and Build phases, so a
        /// chained follow-up can also end the action. Phases other than these three throw.
        /// </summary>
        private List<Move> CollectPossibleMoves(MoveType? filterType, PlayerState player, IGameState state, bool influenceTradingAllowed)
        {
            var moves = new List<Move>();
            switch (state.CurrentPhase)
            {
                case GamePhase.Purchase:
                    foreach (var tile in state.GameTiles.All())
                        if (Rules.CanPurchaseTile(tile, player, true, state, out var result))
                            moves.Add(MoveFactory.CreateBuyTileMove(tile.coordinate, Rules.GetPurchasePrice(tile, player)));
                    // Passing in Purchase requires at least one owned tile, so a player without
                    // land is only offered purchases.
                    if (player.OwnedTiles.Count > 0)
                        moves.Add(MoveFactory.CreatePassMove());
                    break;
                case GamePhase.Exploit:
                    GetBuildingMoves(ref moves, filterType, player, state);
                    GetUpgradeMoves(ref moves, filterType, player, state);
                    GetPlantingMoves(ref moves, filterType, player, state);
                    if (influenceTradingAllowed)
                        GetInfluenceTradeMoves(ref moves, filterType, player, state);
                    moves.Add(MoveFactory.CreatePassMove());
                    break;
                case GamePhase.Build:
                    // EndPhase is offered at the start of an action, or when the chain's filter is
                    // SellInfluence.
                    if (!filterType.HasValue || filterType.Value == MoveType.SellInfluence)
                        moves.Add(new Move { Type = MoveType.EndPhase });
                    GetFoundationMoves(ref moves, filterType, player, state);
                    GetStageMoves(ref moves, filterType, player, state);
                    moves.Add(MoveFactory.CreatePassMove());
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            return moves;
        }
        /// <summary>
        /// Adds a stage move for each public work whose foundation is complete and that is not
        /// finished, on every grid tile, when the price is affordable now or after helper moves.
        /// </summary>
        private void GetStageMoves(ref List<Move> moves, MoveType? filterType, PlayerState player, IGameState state)
        {
            if (filterType.HasValue && filterType.Value != MoveType.AddStageToPublicWork)
                return;
            //grab foundations that are done, these can be staged
            var tasks = state.PublicWorks.Where(x => x.Value.Foundation.StagesLeft == 0 && !x.Value.Finished);
            foreach (var task in tasks)
            {
                foreach (var tile in state.GameTiles.All())
                {
                    var prices = task.Value.GetPrice(Rules, player, state);
                    List<Move> requiredPreMoves = null;
                    if (!player.CanAfford(prices))
                    {
                        // A null result means the price cannot be covered even with helper moves,
                        // so no move is offered for that tile.
                        requiredPreMoves = CanAffordWithGlobalMoves(player, state, prices);
                        if (requiredPreMoves == null) continue;
                    }
                    moves.Add(MoveFactory.CreateSingleStageMove(task.Key, tile.coordinate, requiredPreMoves));
                }
            }
        }
        /// <summary>
        /// Adds a foundation move for each public work whose foundation still has stages left, on
        /// every tile, on the same affordability terms as stages.
        /// </summary>
        private void GetFoundationMoves(ref List<Move> moves, MoveType? filterType, PlayerState player, IGameState state)
        {
            if (filterType.HasValue && filterType.Value != MoveType.BuildPublicWork)
                return;
            //grab foundations that are NOT done, these can be DoFoundation'd
            var tasks = state.PublicWorks.Where(x => x.Value.Foundation.StagesLeft != 0);
            foreach (var task in tasks)
            {
                foreach (var tile in state.GameTiles.All())
                {
                    var prices = task.Value.GetPrice(Rules, player, state);
                    List<Move> requiredPreMoves = null;
                    if (!player.CanAfford(prices))
                    {
                        requiredPreMoves = CanAffordWithGlobalMoves(player, state, prices);
                        if (requiredPreMoves == null) continue;
                    }
                    moves.Add(MoveFactory.CreateSingleFoundationMove(task.Key, tile.coordinate, requiredPreMoves));
                }
            }
        }
        /// <summary>
        /// Offers every amount of influence the player could sell and every amount they could buy.
        /// For example, with 2 influence and a buy price of 3 with 7 ducats, it offers selling 1 or
        /// 2, and buying 1 or 2, since a third would cost 9.
        /// </summary>
        private void GetInfluenceTradeMoves(ref List<Move> moves, MoveType? filterType, PlayerState player, IGameState state)
        {
            if (filterType.HasValue && filterType.Value != MoveType.SellInfluence)
                return;
            if (player.influence > 0)
            {
                for (var can = 0; can < player.influence; ++can)
                {
                    moves.Add(new Move
                    {
                        Type = MoveType.SellInfluence,
                        Parameters = new List<Parameter> {
                        new Parameter{
                            Amount=can+1,
                            Output=ResourceType.Ducat
                        }
                    }
                    });
                }
            }
            if (player.Ducats >= Rules.DucatsToBuyOneInflunce)
            {
                var canBuy = player.GetAmount(ResourceType.Ducat);
                // buy tracks the total ducat cost of buying number influence and grows by one
                // price per step.
                for (int buy = Rules.DucatsToBuyOneInflunce, number = 1; buy <= canBuy; number++, buy += Rules.DucatsToBuyOneInflunce)
                    moves.Add(new Move
                    {
                        Type = MoveType.SellInfluence,
                        Resource = ResourceType.Ducat,
                        Parameters = new List<Parameter> {
                        new Parameter{
                            Amount=number,
                            Output=ResourceType.None
                        }
                    }
                    });
            }
        }
        /// <summary>
        /// Offers to plant on a tile each resource type found on its directly adjacent tiles, if
        /// the rules allow. Two neighbours of the same type add the same move twice.
        /// </summary>
        private void GetPlantingMoves(ref List<Move> moves, MoveType? filterType, PlayerState player, IGameState state)
        {
            if (filterType.HasValue && filterType.Value != MoveType.Plant)
                return;
            foreach (var tile in state.GameTiles.All())
            {
                if (tile != null && player != null)
                {
                    var originRing = new HexGridStandard.HexGrid<HexGridStandard.CubeCoordinate>();
                    foreach (var other in state.GameTiles.All())
                        if (originRing.OnRing(other.coordinate, 1, tile.coordinate))
                        {
                            if (Rules.CanPlantResource(tile, player, other.ResourceType, true, state, out var result,
                                out var priceList))
                                moves.Add(MoveFactory.CreatePlantingMove(other.ResourceType, tile.coordinate, null));

                        }
                }
            }
        }
        /// <summary>
        /// Offers every placeable building type on every tile, skipping the default type and the
        /// Cathedral. A tile that fails only for lack of resources is still offered when helper
        /// moves can cover the price.
        /// </summary>
        private void GetBuildingMoves(ref List<Move> moves, MoveType? filterType, PlayerState player, IGameState state)
        {
            if (filterType.HasValue && filterType.Value != MoveType.Building)
                return;
            foreach (var type in Rules.Buildings(BuildingLevel.None))
            {
                if (type == default) continue;
                if (type == BuiltTypes.Cathedral)
                    continue;
                foreach (var tile in state.GameTiles.All())
                {
                    var result = Rules.AllowedToPlaceBuilding(type, tile, player, state, out var reason, out var prices);
                    if (result)
                        moves.Add(MoveFactory.CreateBuildingMove(type, tile.coordinate, null));
                    else
                    {
                        if (reason.Result == PhaseActionResult.LackingResources)
                        {
                            var canGet = CanAffordWithGlobalMoves(player, state, prices);
                            if (canGet != null)
                                moves.Add(MoveFactory.CreateBuildingMove(type, tile.coordinate, canGet));
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Offers upgrades for this player's own built tiles. If a building has one upgrade, that
        /// one is checked; if it has two, only the second entry is checked. Lacking resources again
        /// falls back to helper moves.
        /// </summary>
        private void GetUpgradeMoves(ref List<Move> moves, MoveType? filterType, PlayerState player, IGameState state)
        {
            if (filterType.HasValue && filterType.Value != MoveType.Upgrade)
                return;
            foreach (var tile in state.GameTiles.All())
            {
                if (tile.BuildingType == BuiltTypes.None || tile.Owner != player.ID)
                    continue;
                var maybeUpgrades = Rules.GetUpgrades(tile.BuildingType);
                if (maybeUpgrades.Length == 0)
                    continue;
                if (maybeUpgrades.Length == 1) //normal only gets 1
                {
                    var result = Rules.AllowedToUpgradeBuilding(maybeUpgrades[0], tile, player, state, out var reason, out var prices);
                    if (result)
                        moves.Add(MoveFactory.CreateUpgradeMove(maybeUpgrades[0], tile.coordinate, null));
                    else
                    {
                        if (reason.Result == PhaseActionResult.LackingResources)
                        {
                            var canGet = CanAffordWithGlobalMoves(player, state, prices);
                            if (canGet != null)
                                moves.Add(MoveFactory.CreateUpgradeMove(maybeUpgrades[0], tile.coordinate, canGet));
                        }
                    }
                }
                if (maybeUpgrades.Length == 2)
                {
                    {
                        var result = Rules.AllowedToUpgradeBuilding(maybeUpgrades[1], tile, player, state, out var reason, out var prices);
                        if (result)
                            moves.Add(MoveFactory.CreateUpgradeMove(maybeUpgrades[1], tile.coordinate, null));
                        else
                        {
                            if (reason.Result == PhaseActionResult.LackingResources)
                            {
                                var canGet = CanAffordWithGlobalMoves(player, state, prices);
                                if (canGet != null)
                                    moves.Add(MoveFactory.CreateUpgradeMove(maybeUpgrades[1], tile.coordinate, canGet));
                            }
                        }
                    }
                }
            }
        }
    }
}
