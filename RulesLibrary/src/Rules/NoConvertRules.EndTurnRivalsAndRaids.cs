/*
 * Implements end-of-turn rules plus tile purchase, rival conditions, trading, farming and limits
 * for one rule set. EndTurn drives the turn close in a fixed order: herring share for stadium
 * owners, triggers and worker changes, raids on rivals, city favour, rival rewards, favour
 * recovery, then resets, the turn counter and each rival bank's end of turn. The raid step returns
 * the names of raided rivals, and both the favour and reward steps skip those rivals. The favour
 * and reward steps read this turn's bank transactions, so the banks are closed last.
 * SatisfiesAllConditions and SatisfiesCondition are shared by the reward step and public callers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RulesLibrary.Contracts;
using RulesLibrary.Extensions;
using RulesLibrary.Implementations;
using TransportTypes.GameTypes;
using TransportTypes.Helpers;

namespace RulesLibrary.Rules
{
    public partial class NoConvertRules
        : IRules
    {
        /// <summary>
        /// Two tiles count as adjacent when they share a coordinate or when tile2's coordinate
        /// appears in tile1's Neighbours list. The scan stops at the first match.
        /// </summary>
        private bool ArePhysicallyAdjacent(ITile tile1, ITile tile2, IGameState state)
        {
            if (tile1.coordinate == tile2.coordinate)
                return true;
            bool isAdjacent = false;
            List<ITile> tile1Neighbours = tile1.Neighbours(state.GameTiles);
            foreach (ITile tile in tile1Neighbours)
            {
                if (tile.coordinate == tile2.coordinate)
                {
                    isAdjacent = true;
                    break;
                }
            }

            return isAdjacent;
        }

        #region purchasing of tiles

        /// <summary>
        /// Checks a purchase and, when onlyCheckPrice is false, also performs it. The checks run in
        /// order: the tile must be unowned, then it must not be water, then the player must be able
        /// to pay. On either of the first two failures, price comes back as an empty list. On the
        /// payment failure it holds the computed price.
        /// </summary>
        public bool CanPurchaseTile(ITile tile, PlayerState player, bool onlyCheckPrice, IGameState state,
            out List<ResourcePriceInfo> price, out ActionResult result)
        {
            if (tile.Owner != null)
            {
                result = new ActionResult(PhaseActionResult.Warning, ActionWarning.OwnerConflict);
                price = new List<ResourcePriceInfo>();
                return false;
            }

            if (tile.TileType == TileType.Water)
            {
                result = new ActionResult(PhaseActionResult.Warning, ActionWarning.CantBuyRivers);
                price = new List<ResourcePriceInfo>();
                return false;
            }

            // player.Pay is called with onlyCheckPrice, so the same call either only tests
            // affordability or actually deducts the price before the purchase is applied below.
            price = GetPurchasePrice(tile, player);
            if (!player.Pay(price, onlyCheckPrice))
            {
                result = new ActionResult(PhaseActionResult.Warning, ActionWarning.NoResources);
                return false;
            }

            result = new ActionResult(PhaseActionResult.Success, ActionWarning.NoWarning);
            if (!onlyCheckPrice)
            {
                // A completed purchase registers the tile with the rule state manager and gives
                // the tile to the player. A gold tile sets HasGoldTile. It also builds a
                // Homestead, adds one worker and places the homestead house on the tile.
                state.RuleStateManager.AddTile(player);

                player.OwnedTiles.Add(tile);
                if (tile.ResourceType == ResourceType.Gold) player.HasGoldTile = true;
                player.Buildings.Build(BuildingType.Homestead);
                state.RuleStateManager.IncrementWorker(player, 1);
                tile.PlaceHouse(player.ID, BuildingType.Homestead);
            }

            return true;
        }

        /// <summary>
        /// The player may leave the tile purchasing step only after owning at least one tile.
        /// </summary>
        public bool CanPassTilePurchasing(PlayerState player)
        {
            return player.OwnedTiles.Count > 0;
        }

        #endregion

        #region state

        /// <summary>
        /// Returns 15 for every player count, including counts outside 1 to 5.
        /// </summary>
        public int GetMaxTurns(int playerCount)
        {
            switch (playerCount)
            {
                case 1: return 15;
                case 2:
                case 3:
                    return 15;
                case 4:
                    return 15;
                case 5:
                    return 15;
            }

            return 15;
        }

        /// <summary>
        /// When returnMidCalculationStates is true, four copies are returned. B is the state before
        /// any change. C is taken after the herring share, triggers and worker changes. D is taken
        /// after raids. E is taken after favour and rewards. When the flag is false all four are
        /// null.
        /// </summary>
        public (IGameState, IGameState, IGameState, IGameState) EndTurn(IGameState state,
            bool returnMidCalculationStates)
        {
            _logger?.LogLine($"Turn {state.Iteration} is over.");

            IGameState stateB = null;
            IGameState stateC = null;
            IGameState stateD = null;
            IGameState stateE = null;
            if (returnMidCalculationStates)
                stateB = state.Copy(this);

            // Collects the indexes of players owning at least one football stadium; only these
            // receive a herring share below.
            List<int> stadiumOwnerIndexes = new List<int>();
            for (int i = 0; i < state.Players.Count; i++)
            {
                if (state.Players[i].Buildings.Count(BuildingType.FootballStadium) > 0)
                    stadiumOwnerIndexes.Add(i);
            }

            // Net herring across all rival banks for this turn; a share is handed out only when
            // the net is positive.
            int netHerringTraded = state.City.RivalTraders.Values.Select(x => x.GetNetTurnTranscation(ResourceType.Herring))
                .Sum();
            if (netHerringTraded > 0)
            {
                int herringShare = Math.FloorToInt(netHerringTraded / 2 * stadiumOwnerIndexes.Count);
                foreach (int j in stadiumOwnerIndexes)
                {
                    state.Players[j].IncrementAmount(ResourceType.Herring, herringShare, true);
                }
            }

            EndOfTurnTriggers(state);

            // For each player, the worker additions and then the worker removals from the rule
            // state manager are applied through AddWorkers.
            for (int a = 0; a < state.Players.Count; a++)
            {
                state.Players[a]
                    .AddWorkers(state.RuleStateManager.GetWorkersToAdd(state.Players[a]), ResourceType.Unknown, false);
                state.Players[a].AddWorkers(state.RuleStateManager.GetWorkersToRemove(state.Players[a]),
                    ResourceType.Unknown, false);
            }

            if (returnMidCalculationStates)
                stateC = state.Copy(this);

            // raid calculations
            List<string> raidRivals = EndOfTurnRaidCalculations(state);

            if (returnMidCalculationStates)
                stateD = state.Copy(this);

            // city Favour calculations
            EndOfTurnCityFavourCalculations(state, raidRivals);

            // reward calculations
            List<string> rewardRivals = EndOfTurnRewardCalculations(state, raidRivals);

            if (returnMidCalculationStates)
                stateE = state.Copy(this);

            // City Opinions
            foreach (Rival rival in state.City.Rivals)
            {
                if (state.City.GetFavour(rival) < 0 && !raidRivals.Contains(rival.Name))
                    IncrementFavour(rival, 1, state);
            }

            // Campaign contributions are cleared only after the raid step has read them.
            state.City.ClearCampaignContributions();

            // reset
            EndTurnReset(state);

            // new turn
            state.RuleStateManager.EndTurn(rewardRivals);
            state.Iteration++;

            // rival trades
            foreach (KeyValuePair<Rival, Bank> bank in state.City.RivalTraders)
            {
                bank.Value.EndOfTurn();
            }

            return (stateB, stateC, stateD, stateE);
        }

        /// <summary>
        /// When includeFavourRequirement is true, the rival's favour must be strictly positive, so
        /// zero fails. Florence passes when any one condition is met. Every other rival needs all
        /// listed conditions. With an empty condition list, a non-Florence rival passes and
        /// Florence fails.
        /// </summary>
        public bool SatisfiesAllConditions(Rival rival, IGameState state, bool includeFavourRequirement = true)
        {
            if (includeFavourRequirement && !(state.City.GetFavour(rival) > 0))
                return false;
            // The number of conditions comes from the rule text for this rival, and each index is
            // checked through SatisfiesCondition.
            RivalRuleText info = RuleText.GetCityInfo(rival, this, state);

            int passed = 0;
            for (int i = 0; i < info.RewardConditions.Count; i++)
            {
                if (SatisfiesCondition(rival, i, state))
                {
                    passed++;
                }
            }

            if (rival == Rival.Florence)
                return passed > 0;

            return passed == info.RewardConditions.Count;
        }

        /// <summary>
        /// Evaluates one numbered condition for a rival. Any rival and index pair not handled below
        /// returns false, for example Florence index 1 or Genoa index 2.
        /// </summary>
        public bool SatisfiesCondition(Rival rival, int index, IGameState state)
        {
            bool satisfied = false;

            if (rival == Rival.Rome)
            {
                if (index == 0)
                {
                    // Rome condition 0 is met if any tile on the board has a Piazza.
                    foreach (ITile tile in state.GameTiles.All())
                    {
                        if (HasBuilding(tile, BuildingType.Piazza))
                        {
                            satisfied = true;
                            break;
                        }
                    }
                }
                else if (index == 1)
                {
                    if (state.City.CompletedWorks.ContainsKey(PublicWorkType.Palazzo))
                        satisfied = true;
                }
            }
            else if (rival == Rival.Genoa)
            {
                if (index == 0)
                {
                    // Genoa condition 0 sums the garrison of every board tile and needs a total of
                    // at least 30.
                    double sum = 0;
                    foreach (ITile tile in state.GameTiles.All())
                    {
                        sum += tile.GetDefensiveness().Garrison;
                    }

                    satisfied = sum >= 30;
                }

                if (index == 1)
                {
                    if (state.City.CompletedWorks.ContainsKey(PublicWorkType.Fortifications))
                        satisfied = true;
                }
            }
            else if (rival == Rival.Florence)
            {
                if (index == 0)
                {
                    if (state.City.CompletedWorks.ContainsKey(PublicWorkType.Cathedral))
                        satisfied = true;
                }

                if (index == 2)
                {
                    // Florence condition 2 requires the Cathedral work to have started. It also
                    // requires every owned tile to have at least one adjacent tile whose building
                    // or housing type is in line with Palazzo. With no owned tiles, the condition
                    // holds once the Cathedral has started.
                    if (state.PublicWorks[PublicWorkType.Cathedral].Started)
                    {
                        bool everyCityHasPalazzo = true;

                        foreach (ITile tile in state.GameTiles.All().Where(x => x.Owner.HasValue))
                        {
                            bool hasPalazzo = false;
                            List<ITile> adjacents = tile.Adjacents(state.GameTiles);
                            foreach (ITile atile in adjacents)
                            {
                                if (InLine(atile.BuildingType, BuildingType.Palazzo) ||
                                    InLine(atile.HousingType, BuildingType.Palazzo))
                                {
                                    hasPalazzo = true;
                                    break;
                                }
                            }

                            if (!hasPalazzo)
                            {
                                everyCityHasPalazzo = false;
                                break;
                            }
                        }

                        satisfied = everyCityHasPalazzo;
                    }
                }
            }
            else if (rival == Rival.Milan)
            {
                // Milan condition 0 needs at least 4 marble sold this turn across all rival banks.
                // Condition 1 needs at least MilanRequiredTrades bought items in total. Condition
                // 2 needs a MarketSquare anywhere on the board.
                if (index == 0)
                    satisfied =
                        state.City.RivalTraders.Values.Sum(x => x.GetAbsoluteTurnTranscation(ResourceType.Marble).sold) >=
                        4;
                else if (index == 1)
                {
                    satisfied = state.City.RivalTraders.Values.Sum(x => x.GetAbsoluteTurnTranscation().bought) >=
                                RuleConstants.MilanRequiredTrades;
                }
                else if (index == 2)
                {
                    foreach (ITile tile in state.GameTiles.All())
                    {
                        if (HasBuilding(tile, BuildingType.MarketSquare))
                        {
                            satisfied = true;
                            break;
                        }
                    }
                }
            }

            return satisfied;
        }

        /// <summary>
        /// Weapons may be selected only on a tile owned by this player. The amount cannot exceed
        /// the tile's garrison, so an amount equal to the garrison passes.
        /// </summary>
        public bool CanSelectCampaignWeaponsHere(
            ITile tile, PlayerState player, IGameState state, int amount, out ActionResult result)
        {
            bool passed = false;

            if (tile.Owner == null || player.ID != tile.Owner.Value)
                result = new ActionResult(PhaseActionResult.Warning, ActionWarning.OwnerConflict);
            else if (amount > tile.GetDefensiveness().Garrison)
                result = new ActionResult(PhaseActionResult.Warning, ActionWarning.NoResources);
            else
            {
                result = new ActionResult(PhaseActionResult.Success, ActionWarning.NoWarning);
                passed = true;
            }

            return passed;
        }

        /// <summary>
        /// A rival is raided when the fairness-adjusted sum of all players' campaign values against
        /// it is positive. The raided rival names are returned in the order of state.City.Rivals.
        /// </summary>
        private List<string> EndOfTurnRaidCalculations(IGameState state)
        {
            List<string> raidedRivals = new List<string>();
            foreach (Rival rival in state.City.Rivals)
            {
                List<(Guid, int)>
                    percentages = state.City.GetAllPlayerCampaignValues(forTheRival: rival, fairnessAdjust: true);
                int sum = percentages.Sum(x => x.Item2);
                if (sum > 0)
                {
                    _logger?.LogLine($"RAIDING|| {rival.Name} got raided with {sum} weapons");
                    EndOfTurnRaid(rival, state, sum);
                    raidedRivals.Add(rival.Name);
                }
            }

            return raidedRivals;
        }

        private void EndOfTurnRaid(Rival rival, IGameState state, int sum)
        {
            // sum is player weapon sum

            int rivalStrength = RivalStrength(rival, state);

            int surplus = sum - rivalStrength;
            // The deduction is at least MinFavourLostDueToRaid and at least the current favour
            // plus one. If IncrementFavour adds the value, favour 3 with a minimum of 2 loses 4
            // and ends at -1.
            int favourDeduction = Math.Max(RuleConstants.MinFavourLostDueToRaid, state.City.RivalFavour[rival] + 1);
            IncrementFavour(rival, -favourDeduction, state);

            // These are unadjusted campaign values, highest first; the raid strength uses the
            // adjusted sum, the reward split uses these values.
            List<(Guid, int)> orderedC =
                state.City.GetAllPlayerCampaignValues(forTheRival: rival, fairnessAdjust: false)
                    .OrderByDescending(x => x.Item2)
                    .ToList();
            // A failed raid changes city prestige by the surplus, which is zero or negative. Then
            // every player tied for the highest contribution loses 5 influence.
            if (surplus <= 0) // no one gets extra treasury
            {
                state.City.SetPrestige(surplus, null, state);
                int lastValue = -1;
                for (int i = 0; i < orderedC.Count; i++)
                {
                    if (lastValue == -1)
                    {
                        lastValue = orderedC[i].Item2;
                        state.Players.First(x => x.ID == orderedC[i].Item1).AdjustInfluence(-5);
                    }
                    else if (orderedC[i].Item2 == lastValue)
                        state.Players.First(x => x.ID == orderedC[i].Item1).AdjustInfluence(-5);
                    else
                        break;
                }
            }
            else // top players get rewarded
            {
                #region calculate orderC top

                // The rival's strength minus neutral weapons is absorbed one point at a time. The
                // loop cycles from the last (smallest) entry upward and skips entries with
                // negative values. For example, values [5,3,2] with 3 players and topStop 4 hit
                // positions 2, 1, 0, 2 and leave [4,2,0].
                int p = 0;
                int neutral = state.City.GetNeutralCampaignValue(rival);
                int topStop = rivalStrength - neutral;
                for (int i = 0; i < topStop; i++)
                {
                    p = state.NumberOfPlayers - i % state.NumberOfPlayers - 1;
                    // Negative entries are moved past toward the end of the list. If the search
                    // runs past the list, that point is not absorbed by anyone.
                    while (p < orderedC.Count &&
                           orderedC[p].Item2 < 0) // Player with a rival weapon are not eligible to win
                    {
                        p++;
                    }

                    if (p >= orderedC.Count)
                        continue;

                    orderedC[p] = (orderedC[p].Item1, orderedC[p].Item2 - 1);
                }

                #endregion

                // Each player left with a positive value gains that many weapons plus
                // rival-specific rewards scaled by it. Entries reduced to zero or below get
                // nothing.
                foreach ((Guid Item1, int Item2) item in orderedC)
                {
                    if (item.Item2 > 0)
                    {
                        PlayerState findPlayer = state.Players.First(x => x.ID == item.Item1);
                        findPlayer.IncrementAmount(ResourceType.Weapons, item.Item2, true);
                        CollectPlayerRaidRewards(rival, state, findPlayer, item.Item2);
                    }
                }

                // Team prestige is granted only on a successful raid: 4 for Rome, 2 for Milan and
                // 6 for Genoa. Florence grants none.
                CollectTeamRaidRewards(rival, state);
            }
        }

        private void CollectTeamRaidRewards(Rival rival, IGameState state)
        {
            if (rival == Rival.Rome)
            {
                state.City.SetPrestige(4, null, state);
            }
            else if (rival == Rival.Milan)
            {
                state.City.SetPrestige(2, null, state);
            }
            else if (rival == Rival.Genoa)
            {
                state.City.SetPrestige(6, null, state);
            }
        }

        /// <summary>
        /// Per-unit rewards for the remaining surplus: Rome gives 1 marble and 1 salt. Milan gives
        /// 2 marble. Florence gives 2 herring. Genoa gives 2 weapons.
        /// </summary>
        private void CollectPlayerRaidRewards(Rival rival, IGameState state, PlayerState player, int surplus)
        {
            if (rival == Rival.Rome)
            {
                player.IncrementAmount(ResourceType.Marble, surplus, true);
                player.IncrementAmount(ResourceType.Salt, surplus, true);
            }
            else if (rival == Rival.Milan)
            {
                player.IncrementAmount(ResourceType.Marble, 2 * surplus, true);
            }
            else if (rival == Rival.Florence)
            {
                player.IncrementAmount(ResourceType.Herring, 2 * surplus, true);
            }
            else if (rival == Rival.Genoa)
            {
                player.IncrementAmount(ResourceType.Weapons, 2 * surplus, true);
            }
        }

        /// <summary>
        /// Genoa weapons can only be aimed at a rival other than Genoa, and only while Genoa's
        /// favour is strictly positive.
        /// </summary>
        public bool CanMakeGenoaWeapon(PlayerState player, Rival rival, IGameState state)
        {
            if (rival == Rival.Genoa)
                return false;
            if (!(state.City.GetFavour(Rival.Genoa) > 0))
                return false;
            return true;
        }

        /// <summary>
        /// Costs 5 herring. On payment, one neutral weapon is added against the chosen rival, which
        /// lowers topStop in that rival's next successful raid.
        /// </summary>
        public bool MakeGenoaWeapon(PlayerState player, Rival rival, IGameState state)
        {
            if (!CanMakeGenoaWeapon(player, rival, state))
                return false;
            List<ResourcePriceInfo> cost = new List<ResourcePriceInfo>
            {
                new ResourcePriceInfo(ResourceType.Herring, 5, 0)
            };
            if (player.Pay(cost))
            {
                state.City.AdjustNeutralCampaignValue(rival, 1);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Strength is a per-rival base plus a per-rival multiplier times the player count. A rival
        /// not listed has strength 0.
        /// </summary>
        public int RivalStrength(Rival rival, IGameState state)
        {
            int rivalStrength = 0;
            if (rival == Rival.Rome)
                rivalStrength += RuleConstants.RomeStrength + RuleConstants.RomeStrengthMultiplier * state.NumberOfPlayers;
            else if (rival == Rival.Milan)
                rivalStrength += RuleConstants.MilanStrength + RuleConstants.MilanStrengthMultiplier * state.NumberOfPlayers;
            else if (rival == Rival.Florence)
                rivalStrength += RuleConstants.FlorenceStrength + RuleConstants.FlorenceStrengthMultiplier * state.NumberOfPlayers;
            else if (rival == Rival.Genoa)
                rivalStrength += RuleConstants.GenoaStrength + RuleConstants.GenoaStrengthMultiplier * state.NumberOfPlayers;
            return rivalStrength;
        }

        /// <summary>
        /// Rivals are handled in descending prestige with ties broken by name. A rival is
        /// considered only if it has a bank and was not raided. The names of rivals that granted a
        /// reward are returned.
        /// </summary>
        private List<string> EndOfTurnRewardCalculations(IGameState state, List<string> raidedCities)
        {
            List<string> rewarded = new List<string>();

            List<Rival> orderedRivals = state.City.Rivals
                .OrderByDescending(x => state.City.GetPrestige(x, this)).ThenBy(x => x.Name).ToList();
            for (int i = 0; i < orderedRivals.Count; i++)
            {
                if (state.City.RivalTraders.ContainsKey(orderedRivals[i]) && !raidedCities.Contains(orderedRivals[i].Name))
                    if (EndOfTurnRewardCalculationForRival(orderedRivals[i], state))
                        rewarded.Add(orderedRivals[i].Name);
            }

            return rewarded;
        }

        private bool EndOfTurnRewardCalculationForRival(Rival rival, IGameState state)
        {
            bool rewarded = false;
            // Rome adds RomePrestigeBonus to city prestige and gives every player 2 spices.
            if (rival == Rival.Rome)
            {
                if (SatisfiesAllConditions(Rival.Rome, state))
                {
                    state.City.SetPrestige(RuleConstants.RomePrestigeBonus, null, state);
                    foreach (PlayerState player in state.Players)
                        player.IncrementAmount(ResourceType.Spices, 2, true);
                    rewarded = true;
                }
            }
            else if (rival == Rival.Genoa)
            {
                // Genoa only marks itself as rewarded and grants nothing here.
                if (SatisfiesAllConditions(Rival.Genoa, state))
                {
                    rewarded = true;
                }
            }
            else if (rival == Rival.Florence)
            {
                if (SatisfiesAllConditions(Rival.Florence, state))
                {
                    // Florence gives each player influence and prestige worth 1 per Palazzo, 2 per
                    // Residence and 3 per CityPlaza. For example, 1 Palazzo and 2 Residences give
                    // 5 of each.
                    foreach (PlayerState player in state.Players)
                    {
                        int a = player.Buildings.Count(BuildingType.Palazzo);
                        player.AdjustInfluence(a);
                        state.City.SetPrestige(a, player, state);
                        int b = 2 * player.Buildings.Count(BuildingType.Residence);
                        player.AdjustInfluence(b);
                        state.City.SetPrestige(b, player, state);
                        int c = 3 * player.Buildings.Count(BuildingType.CityPlaza);
                        player.AdjustInfluence(c);
                        state.City.SetPrestige(c, player, state);
                    }
                    rewarded = true;
                }
            }
            else if (rival == Rival.Milan)
            {
                if (SatisfiesAllConditions(Rival.Milan, state))
                {
                    // Milan gives 2 prestige to each player whose net trade profit is positive;
                    // zero profit gets nothing.
                    foreach (PlayerState player in state.Players)
                        if (state.RuleStateManager.NetTradeProfit(player) > 0)
                            state.City.SetPrestige(2, player, state);
                    rewarded = true;
                }
            }

            return rewarded;
        }

        /// <summary>
        /// Uses the same ordering and the same bank and raid filter as the reward step, so raided
        /// rivals gain no favour this turn.
        /// </summary>
        private void EndOfTurnCityFavourCalculations(IGameState state, List<string> raidedCities)
        {
            List<Rival> orderedRivals = state.City.Rivals
                .OrderByDescending(x => state.City.GetPrestige(x, this)).ThenBy(x => x.Name).ToList();
            for (int i = 0; i < orderedRivals.Count; i++)
            {
                if (state.City.RivalTraders.ContainsKey(orderedRivals[i]) && !raidedCities.Contains(orderedRivals[i].Name))
                    EndOfTurnCityFavourCalculationForRival(orderedRivals[i], state);
            }
        }

        private void EndOfTurnCityFavourCalculationForRival(Rival rival, IGameState state)
        {
            if (rival == Rival.Rome)
            {
                // Rome earns 2 favour per full 5 salt sold, plus 1 when the remainder is at least
                // 3. For example, 13 salt gives 2*2+1 = 5.
                int saltSold = state.City.RivalTraders[Rival.Rome]
                    .GetAbsoluteTurnTranscation(ResourceType.Salt).Item2;
                int r1 = saltSold / 5;
                int r2 = saltSold % 5 >= 3 ? 1 : 0;
                IncrementFavour(Rival.Rome, r1 * 2 + r2, state);
            }
            else if (rival == Rival.Florence)
            {
                if (state.RuleStateManager.UpgradeEducationBuilding)
                    IncrementFavour(Rival.Florence, 1, state);
                // The influence leader is the first player with the highest influence, because
                // ties do not replace the earlier player. Florence gains 2 favour if that leader
                // owns a CityPlaza.
                bool leaderHasCityPlaza = false;
                int topInfluence = int.MinValue;
                for (int i = 0; i < state.Players.Count; i++)
                {
                    if (state.Players[i].influence > topInfluence)
                    {
                        topInfluence = state.Players[i].influence;
                        leaderHasCityPlaza = state.Players[i].Buildings.Count(BuildingType.CityPlaza) > 0;
                    }
                }

                if (leaderHasCityPlaza)
                    IncrementFavour(Rival.Florence, 2, state);
            }
            else if (rival == Rival.Milan)
            {
                (int, int, int) total = state.City.RivalTraders[Rival.Milan]
                    .GetTotalTrades();
                // Milan earns 2 favour per full 10 of the third total-trade value, plus 1 when the
                // remainder is at least 7. For example, 27 gives 2*2+1 = 5.
                int steps1 = total.Item3 / 10;
                int steps2 = total.Item3 % 10 >= 7 ? 1 : 0;
                IncrementFavour(Rival.Milan, steps1 * 2 + steps2, state);
            }
            else if (rival == Rival.Genoa)
            {
                // Genoa gains 1 favour for a military building upgrade and 2 more when at least 10
                // weapons were moved.
                if (state.RuleStateManager.UpgradeMilitaryBuilding)
                    IncrementFavour(Rival.Genoa, 1, state);
                if (state.RuleStateManager.TotalWeaponsMoved() >= 10)
                    IncrementFavour(Rival.Genoa, 2, state);
            }
        }
        #endregion

        #region trading

        /// <summary>
        /// Both sides must afford their offers before anything moves; each then pays its own list
        /// and receives the other's.
        /// </summary>
        public bool Trade(PlayerState leftPlayer, PlayerState rightPlayer,
            List<ResourcePriceInfo> leftGiving, List<ResourcePriceInfo> rightGiving)
        {
            if (leftPlayer.CanAfford(leftGiving) &&
                rightPlayer.CanAfford(rightGiving))
            {
                leftPlayer.Pay(leftGiving);
                rightPlayer.Pay(rightGiving);
                leftPlayer.Receive(rightGiving);
                rightPlayer.Receive(leftGiving);
                return true;
            }

            return false;
        }

        #endregion

        #region play

        public bool IsSnakeOrder(IGameState state)
        {
            // Snake order applies only during the cluster placement phase.
            return state.CurrentPhase == GamePhase.ClusterPlacement;
        }

        #endregion

        #region farming and tile resources

        /// <summary>
        /// Farming costs WorkersForFarming workers. It yields RegularHarvest plus a bonus from the
        /// tile's building: 1 for a Church or Statue, 2 for a Court and 3 for a Cathedral. When
        /// onlyCheck is true, only the worker check runs.
        /// </summary>
        public bool FarmResource(ITile tile, PlayerState player, bool onlyCheck, IGameState state, out int price)
        {
            price = WorkersForFarming;
            int harvest = RegularHarvest;
            if (tile.BuildingType == BuildingType.Church || tile.BuildingType == BuildingType.Statue)
                harvest += 1;
            else if (tile.BuildingType == BuildingType.Court)
                harvest += 2;
            else if (tile.BuildingType == BuildingType.Cathedral)
                harvest += 3;
            if (player.UseWorkers(price, onlyCheck))
            {
                if (!onlyCheck)
                {
                    player.IncrementAmount(tile.ResourceType, harvest, true);
                    _logger?.LogLine($"{player.Name} farmed {harvest} {tile.ResourceType.GetName(harvest > 0)} on {tile} using {price} workers");
                    state.RuleStateManager.GatherResource(player);
                    // A completed farm credits the tile's resource, records the gather with the
                    // rule state manager and marks the tile as farmed.
                    tile.Farmed = true;
                }
                return true;
            }
            
            
            return false;
        }

        public ActionResult ConvertResources(List<(ResourceType, ResourceType, int)> amounts, PlayerState player,
            IGameState state)
        {
            // This rule set has no resource conversion; every call throws.
            throw new NotImplementedException("This portion of the API is unsupported by NoConvertRules class");
        }

        /// <summary>
        /// Token count by raid score: above 10 gives 3, 6 to 10 gives 2, 1 to 5 gives 1, and zero
        /// or below gives 0.
        /// </summary>
        public int GetPillageTokenCount(int raidScore)
        {
            int pillageTokens = 0;
            if (raidScore > 10)
                pillageTokens = 3;
            else if (raidScore > 5)
                pillageTokens = 2;
            else if (raidScore > 0)
                pillageTokens = 1;
            return pillageTokens;
        }

        #endregion

        #region limits

        /// <summary>
        /// Rome always allows 0. Any other rival allows 1 plus 2 per MarketSquare the player owns,
        /// so 2 squares give 5.
        /// </summary>
        public int GetRivalLimit(Rival rival, ResourceType resource, PlayerState player)
        {
            if (rival == Rival.Rome)
                return 0;
            return 1 + 2 * player.Buildings.Count(BuildingType.MarketSquare);
        }

        private int BuildingCount(PlayerState player, BuildingType building, IGameState state,
            PlayerState exclude = null)
        {
            int sum = 0;
            // With exclude set, the count covers every other player, and player is not
            // used.
            if (exclude != null)
            {
                for (int i = 0; i < state.Players.Count; i++)
                {
                    if (state.Players[i].ID == exclude.ID)
                        continue;
                    sum += state.Players[i].Buildings.Count(building);
                }
            }
            else
                sum += player.Buildings.Count(building);

            return sum;
        }
        #endregion
    }
}
