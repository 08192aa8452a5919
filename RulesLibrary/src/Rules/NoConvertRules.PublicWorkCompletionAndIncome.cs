/*
 * Part of NoConvertRules that applies the effects of finishing a public work and works out gold
 * income, crane limits and which public works can be founded. OnPublicWorkCompletion always grants
 * the completion prestige first, then adds an effect chosen by work type.
 * AvailablePublicWorksFoundations refreshes the Cathedral's stage count through
 * UpdateCathedralStages before filtering, so a Cathedral it returns carries stages scaled to the
 * current population. The crane check combines a running count of cranes built, kept by
 * state.RuleStateManager, with a weight for each building type.
 */
using System;
using RulesLibrary.Contracts;
using RulesLibrary.Extensions;
using RulesLibrary.Implementations;
using RulesLibrary.Implementations.Base;
using TransportTypes.GameTypes;
using System.Collections.Generic;
using System.Linq;

namespace RulesLibrary.Rules
{
    
    public partial class NoConvertRules : IRules
        {
        public void OnPublicWorkCompletion(PublicWork work, IGameState state, ITile tile, PlayerState currentPlayer)
        {
            state.City.SetPrestige(work.PrestigeCompletion, currentPlayer, state);
            if (work.WorkType == PublicWorkType.Aqueduct)
            {
                List<ITile> theList = tile.Neighbours(state.GameTiles);
                List<ITile> theTileList = new List<ITile>();
                theTileList.Add(tile);
                // The work tile is appended to its neighbours so that it is checked for conversion
                // as well.
                var toProcess = theList.Concat(theTileList);
                foreach (ITile item in toProcess)
                {
                    if (item.TileType != TileType.Resource || item.ResourceType != ResourceType.Grain)
                        continue;
                    // Only Grain resource tiles are replanted as Wheat. When the work tile has no
                    // owner, every such tile converts; otherwise only tiles owned by that same
                    // player do, so an unowned or rival neighbour keeps its Grain.
                    if (!tile.Owner.HasValue || (item.Owner.HasValue && item.Owner.Value == tile.Owner.Value))
                        item.PlantResource(ResourceType.Wheat);
                }
            }
            else if (work.WorkType == PublicWorkType.Academy)
            {
                // StageTracker entries are ranked by value, highest first, and nothing happens
                // with fewer than two entries. A tie at the top gives the city 5 prestige with no
                // player attached; otherwise the leader gains 10 influence, e.g. {A:4, B:2} gives
                // A 10. First throws if the leader's ID is not among state.Players.
                List<KeyValuePair<Guid, int>> ordered = work.StageTracker.OrderByDescending(x => x.Value).ToList();
                if (ordered.Count > 1)
                {
                    if (ordered[0].Value == ordered[1].Value)
                        state.City.SetPrestige(5, null, state);
                    else
                        state.Players.First(x => ordered[0].Key == x.ID).AdjustInfluence(10);
                }
            }
            else if (work.WorkType == PublicWorkType.Cathedral)
            {
                // Uses the same ranking as the Academy but scales with MainPhase.Stages: with 4
                // stages, a tie gives the city 8 prestige and a clear leader gains 20 influence.
                List<KeyValuePair<Guid, int>> ordered = work.StageTracker.OrderByDescending(x => x.Value).ToList();
                if (ordered.Count > 1)
                {
                    if (ordered[0].Value == ordered[1].Value)
                        state.City.SetPrestige(work.MainPhase.Stages * 2, null, state);
                    else
                        state.Players.First(x => ordered[0].Key == x.ID).AdjustInfluence(work.MainPhase.Stages * 5);
                }
            }
        }

        /// <summary>
        /// Applies only when the price holds a positive amount of the resource that
        /// BankSellsJewelleryAt maps to. Each other player who owns Goldsmiths then gains one Ducat
        /// per Goldsmith, so a rival with 2 Goldsmiths gains 2 Ducats; the current player and
        /// players without a Goldsmith get nothing.
        /// </summary>
        public void ResolveGoldsmithLine(IGameState state, PlayerState currentPlayer, List<ResourcePriceInfo> price)
        {
            if (price.Any(x => x.resource == (ResourceType)BankSellsJewelleryAt && x.amount > 0))
            {
                foreach (var player in state.Players)
                {
                    if (player.ID == currentPlayer.ID)
                        continue;
                    if (player.Buildings.Count(BuildingType.Goldsmith) > 0)
                        player.IncrementAmount(ResourceType.Ducat, player.Buildings.Count(BuildingType.Goldsmith),true);
                }
            }
        }

        /// <summary>
        /// Each Bank yields 5 when the player has a gold tile and 3 otherwise, and each Port adds
        /// 6. Example: 2 Banks with a gold tile and 1 Port give 10 + 6 = 16.
        /// </summary>
        public int GetGoldPerTurn(IGameState state, PlayerState player)
        {
            int toReturn = 0;
            //economy collection
            int bankMulti = player.HasGoldTile ? 5 : 3;
            toReturn += bankMulti * player.Buildings.Count(BuildingType.Bank); //bank production

            toReturn += 6 * player.Buildings.Count(BuildingType.Port); //port gold gathering
            return toReturn;
        }

        public int GetResourcesPerTurn(IGameState state, PlayerState player)
        {
            throw new NotImplementedException(
                "these calculations are much harder now, but we can maybe reuse what we did for predict?");
        }

        public int GetGoodsPerTurn(IGameState state, PlayerState player)
        {
            int toReturn = 0;
            return toReturn;
        }

        public int GetPrestigePerTurn(IGameState state, PlayerState player)
        {
            int toReturn = 0;
            //building prestige gains
            toReturn += player.Buildings.Count(BuildingType.School) * RuleConstants.SchoolPrestige;
            toReturn += player.Buildings.Count(BuildingType.College) * RuleConstants.CollegePrestige;
            toReturn += player.Buildings.Count(BuildingType.University) * RuleConstants.UniversityPrestige;
            toReturn += player.Buildings.Count(BuildingType.Warehouse) * 2;
            toReturn -= 2 * (player.Buildings.Count(BuildingType.Bank) - 1);
            throw new NotImplementedException("And the Manor calculations aren't as simple anymore, check rules.");
        }

        public int GetInfluencePerTurn(IGameState state, PlayerState player)
        {
            int toReturn = 0;
            //building influence gains
            toReturn += player.Buildings.Count(BuildingType.Wharf) * 4;
            toReturn += player.Buildings.Count(BuildingType.Feitoria) * 4;
            toReturn += player.Buildings.Count(BuildingType.College) * 4;
            toReturn += player.Buildings.Count(BuildingType.University) * 8;
            toReturn += player.Buildings.Count(BuildingType.Estate) * 3;
            throw new NotImplementedException("We need to add the temple and cathedral influence gains here");
        }

        /// <summary>
        /// Each building type adds a fixed crane allowance: Workshop 1, WoodenDocks 2, Feitoria 3,
        /// StoneDocks 1 and Wharf 1, with b read in the order the types are passed.
        /// maxAllowedCranes is set whatever the result. Example: 1 Workshop and 1 WoodenDocks allow
        /// 3, so with 2 built, 1 more passes (3 &lt;= 3) but 2 more fail.
        /// </summary>
        public bool CanBuildCranes(int amountOfCranes, PlayerState player, IGameState state,
            out int maxAllowedCranes)
        {
            int craneCounter = state.RuleStateManager.GetCranesBuilt(player);
            var b = player.Buildings.SeparateCount(
                BuildingType.Workshop,BuildingType.WoodenDocks,
                BuildingType.Feitoria, BuildingType.StoneDocks,
                BuildingType.Wharf
                );
            maxAllowedCranes = b[0] * 1 + b[1] * 2 + b[2] * 3 + b[3] * 1 + b[4] * 1;
            return craneCounter + amountOfCranes <= maxAllowedCranes;
        }

        public List<PublicWork> AvailablePublicWorksFoundations(IGameState state, PlayerState player)
        {
            // templeBuilt records whether the Academy is among the completed works; it gates the
            // Cathedral below.
            bool templeBuilt = state.City.CompletedWorks.ContainsKey(PublicWorkType.Academy);
            // aqueductStarted records whether StatueOfMichelangelo has started; it gates
            // Refurbishment below.
            bool aqueductStarted =
                state.PublicWorks.Any(
                    x => x.Key == PublicWorkType.StatueOfMichelangelo && x.Value.Started);
            UpdateCathedralStages(state);
            // A work qualifies only if it has not started, except Refurbishment, which stays
            // listed after it starts. The Cathedral also needs the Academy completed, and
            // Refurbishment also needs the statue started.
            var theResults =
                from x in state.PublicWorks
                where (!x.Value.Started || x.Key == PublicWorkType.Refurbishment) && (templeBuilt || x.Key != PublicWorkType.Cathedral) && (aqueductStarted || x.Key != PublicWorkType.Refurbishment)
                select x.Value;
            return theResults.ToList();
            
        }

        /// <summary>
        /// Until the Cathedral starts, its stage count follows total population, floor(population /
        /// 15), but never drops below CathedralDefaultStages. Example: a population of 50 gives 3,
        /// so any larger default wins. Once the Cathedral has started, the count is no longer
        /// changed.
        /// </summary>
        private void UpdateCathedralStages(IGameState state)
        {
            if (!state.PublicWorks[PublicWorkType.Cathedral].Started)
                state.PublicWorks[PublicWorkType.Cathedral].MainPhase.Stages =
                    Math.Max(CathedralDefaultStages, Math.FloorToInt(state.Players.Sum(x => x.Population()) / 15f));
        }

        public List<PublicWork> AvailablePublicWorksStages(IGameState state, PlayerState player)
        {
            throw new NotImplementedException("might be useful later");
        }

        /// <summary>
        /// Filled once by Build() when the class's static fields are initialised, and shared by
        /// every instance.
        /// </summary>
        private static List<PhaseInfo> _phases = Build();
    }
}
