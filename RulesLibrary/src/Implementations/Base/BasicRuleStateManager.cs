/*
 * Keeps per-player rule bookkeeping: counters in a jagged int array, per-phase pass flags,
 * reward-eligible cities, a garrison snapshot and the order in which players act. Each per-player
 * method maps a player Guid to its seat in playerCache through Index, then reads or writes that
 * row. Action counters are zeroed by EndAction, while turn counters are zeroed only by EndTurn;
 * pass flags last until EndPhase. The constructor, Pass and EndPhase recompute the pivots that
 * Next uses for plain or snake turn order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RulesLibrary.Contracts;
using RulesLibrary.Rules;
using TransportTypes.GameTypes;

namespace RulesLibrary.Implementations.Base
{
    public class BasicRuleStateManager : IRuleStateManager
    {
        /// <summary>
        /// Current snake direction; Next flips it at a pivot, and only EndTurn sets it back to
        /// true.
        /// </summary>
        private bool directionIncreasing = true;
        /// <summary>
        /// Public work types recorded by BuildWonderComponent and CompleteWork, cleared by EndTurn;
        /// the 4 is only the starting capacity.
        /// </summary>
        private List<PublicWorkType> _publicWorksThisTurn = new List<PublicWorkType>(4);

        /// <summary>
        /// Used by Copy, which fills every field itself.
        /// </summary>
        protected BasicRuleStateManager()
        {
        }

        /// <summary>
        /// Joins the player's fifteen counters with their turn and phase pass flags,
        /// comma-separated; with nothing recorded it reads as fifteen zeros followed by
        /// False,False.
        /// </summary>
        public string GetActionHash(PlayerState player)
        {
            var index = Index(player.ID);
            return $"{string.Join(",", data[index])},{passedThisTurn[index]},{passedThisPhase[index]}";
        }

        /// <summary>
        /// amount may be negative, so the slot holds a running net total until EndTurn clears it.
        /// </summary>
        public void RecordTradeProfit(PlayerState player, int amount)
        {
            data[Index(player.ID)][_netRivalTradeProfit] += amount;
        }

        /// <summary>
        /// Positive amounts go to the add counter, and zero or negative ones to the remove counter,
        /// added as given. So calling IncrementWorker(p, -2) twice leaves the remove counter at -4
        /// and returns -4. The updated counter is returned.
        /// </summary>
        public int IncrementWorker(PlayerState player, int amount)
        {
            var index = Index(player.ID);
            var localIndex = amount > 0 ? _workersToAdd : _workersToRemove;
            data[index][localIndex] += amount;
            return data[index][localIndex];
        }

        public int GetWorkersToAdd(PlayerState player)
        {
            var index = Index(player.ID);
            return data[index][_workersToAdd];
        }

        public int GetWorkersToRemove(PlayerState player)
        {
            var index = Index(player.ID);
            return data[index][_workersToRemove];
        }

        public int NetTradeProfit(PlayerState player)
        {
            return data[Index(player.ID)][_netRivalTradeProfit];
        }


        public bool DoesCityQualifyForRewards(string city)
        {
            return citiesWithRewardsThisTurn.Contains(city);
        }

        /// <summary>
        /// A city already present is not added again.
        /// </summary>
        public void AddCityForRewards(string city)
        {
            if (!citiesWithRewardsThisTurn.Contains(city))
            {
                citiesWithRewardsThisTurn.Add(city);
            }
        }
        /// <summary>
        /// Row order follows state.Players, and that position is the seat every other method uses.
        /// firstPlayer must be one of those players, since CalculatePivots indexes arrays by its
        /// seat. With a null state or player list the constructor returns early and leaves every
        /// array null.
        /// </summary>
        public BasicRuleStateManager(IGameState state, Guid firstPlayer, int expectedBoardSize = 0)
        {
            if (state == null || state.Players == null)
            {
                return;
            }
            FirstPlayer = firstPlayer;
            citiesWithRewardsThisTurn = new HashSet<string>();
            passedThisPhase = new bool[state.Players.Count];
            data = new int[state.Players.Count][];
            passedThisTurn = new bool[state.Players.Count];
            playerCache = new Guid[state.Players.Count];
            // The weapon snapshot gets one slot per game tile, or expectedBoardSize slots when the
            // state has no tiles yet.
            tempTileWeapons = (state.GameTiles == null || state.GameTiles.Count == 0) ?  new int[expectedBoardSize] :new int[state.GameTiles.Count]; ;
            for (var i = 0; i < state.Players.Count; i++)
            {
                playerCache[i] = state.Players[i].ID;
                data[i] = new int[_numberOfParameters];
                passedThisTurn[i] = false;
            }

            CalculatePivots();
        }

        /// <summary>
        /// Counters, pass flags, player cache, reward cities and the weapon snapshot are copied
        /// element by element into new arrays and a new set. The copy starts with
        /// directionIncreasing true and an empty public works list, whatever the source holds.
        /// </summary>
        public IRuleStateManager Copy(IGameState state)
        {
            var manager = new BasicRuleStateManager
            {
                data = new int[data.Length][],
                citiesWithRewardsThisTurn = new HashSet<string>(),
                passedThisTurn = new bool[passedThisTurn.Length],
                passedThisPhase = new bool[passedThisPhase.Length],
                playerCache = new Guid[playerCache.Length]
            };
            foreach (var c in citiesWithRewardsThisTurn)
            {
                manager.citiesWithRewardsThisTurn.Add(c);
            }
            for (var i = 0; i < manager.playerCache.Length; i++)
            {
                manager.playerCache[i] = playerCache[i];
                manager.passedThisTurn[i] = passedThisTurn[i];
                manager.data[i] = new int[_numberOfParameters];
                manager.passedThisPhase[i] = passedThisPhase[i];
                for (var j = 0; j < _numberOfParameters; j++)
                {
                    manager.data[i][j] = data[i][j];
                }
            }

            manager.FirstPlayerForNextPhase = FirstPlayerForNextPhase;
            manager.FirstPlayer = FirstPlayer;
            // Runs after FirstPlayer is copied, because the pivots are derived from its seat and
            // from the copied pass flags.
            manager.CalculatePivots();
            manager.tempTileWeapons = new int[tempTileWeapons.Length];
            manager.UpgradeEducationBuilding = UpgradeEducationBuilding;
            manager.UpgradeMilitaryBuilding = UpgradeMilitaryBuilding;
            for (var i = 0; i < tempTileWeapons.Length; i++)
            {
                manager.tempTileWeapons[i] = tempTileWeapons[i];
            }
            return manager;
        }

        public bool UpgradeEducationBuilding { get; set; }

        public bool UpgradeMilitaryBuilding { get; set; }
        /// <summary>
        /// The crane count is a turn counter and is left alone by EndAction.
        /// </summary>
        public void BuildCrane(PlayerState currentPlayer)
        {
            data[Index(currentPlayer.ID)][_cranesBuiltThisTurn]++;
        }

        public int GetCranesBuilt(PlayerState currentPlayer)
        {
            return data[Index(currentPlayer.ID)][_cranesBuiltThisTurn];
        }

        /// <summary>
        /// The road count is per action and is zeroed by EndAction.
        /// </summary>
        public void AddRoad(PlayerState currentPlayer)
        {
            data[Index(currentPlayer.ID)][_roadsBuiltThisAction]++;
        }

        public int GetRoadCountThisAction(PlayerState currentPlayer)
        {
            return data[Index(currentPlayer.ID)][_roadsBuiltThisAction];
        }

        /// <summary>
        /// Set by the first Pass of a phase; EndPhase promotes it to FirstPlayer and clears it.
        /// </summary>
        public Guid? FirstPlayerForNextPhase { get; set; }
        public Guid FirstPlayer { get; private set; }

        /// <summary>
        /// Finds the two seats where snake order turns. For forward play, the pivot is the seat
        /// just before FirstPlayer, stepped backward past passed players. For backward play, it is
        /// FirstPlayer, stepped forward past passed players. With four players, FirstPlayer at seat
        /// 1 and nobody passed, the pivots are 0 and 1; if seat 0 has passed, the forward pivot
        /// becomes 3.
        /// </summary>
        private void CalculatePivots()
        {
            // When everyone has passed, both pivots are -1; this check also keeps the loops below
            // from spinning forever.
            if(passedThisPhase.Where(x => x).Count() == passedThisPhase.Length)
            {
                increasingPivot = -1;
                decreasingPivot = -1;
                return;
            }
            increasingPivot = (Index(FirstPlayer) + passedThisTurn.Length - 1) % passedThisTurn.Length;

            while (passedThisPhase[increasingPivot])
            {
                increasingPivot = (increasingPivot + passedThisTurn.Length - 1) % passedThisTurn.Length;
            }
            decreasingPivot = Index(FirstPlayer);

            while (passedThisPhase[decreasingPivot])
            {
                decreasingPivot = (decreasingPivot + passedThisTurn.Length + 1) % passedThisTurn.Length;
            }
        }

        /// <summary>
        /// Returns the next seat that has not passed this phase, or -1 if there is none. At a
        /// pivot, snake order flips direction and, if start has not passed, gives start another
        /// turn. With four players, first seat 0 and no passes, the pivots are 3 and 0. Repeated
        /// snake calls starting from 0 then yield 1, 2, 3, 3, 2, 1, 0, 0, 1.
        /// </summary>
        public int Next(int start, bool snake)
        {
            if (AmIPivot(start) && (snake))
            {
                directionIncreasing = !directionIncreasing;
                if(!passedThisPhase[start])
                { 
                    return start;
                }
            }
            int index;
            int direction;
            int lastIndex;
            if (!snake)
            {
                index = start + 1;
                direction = 1;
                // Plain order ends at start+n, so start itself is checked last and is returned
                // when every other seat has passed.
                lastIndex = index + passedThisPhase.Length - 1;
            }
            else
            {
                // Backward play starts at start+n-1, which is start-1 modulo n; this keeps indices
                // non-negative for the % below.
                index = start + (directionIncreasing ? 1 : passedThisPhase.Length - 1);
                direction = directionIncreasing ? 1 : -1;
                // Both snake bounds stop one seat short of start, so the scan never returns start
                // itself.
                lastIndex = start + (directionIncreasing ?passedThisPhase.Length - 1 : 1);
            }

            Func<int, bool> func = (i => { if (direction > 0) { return i <= lastIndex; } return i >= lastIndex; });
            
            for (var i = index; func(i); i += direction)
            {
                var a = i % passedThisPhase.Length;
                if (!passedThisPhase[a])
                {
                    return a;
                }
            }
            return -1;
        }
        /// <summary>
        /// Compares only against the pivot for the current direction.
        /// </summary>
        private bool AmIPivot(int index)
        {
            return index == (directionIncreasing ? increasingPivot : decreasingPivot);
        }

        /// <summary>
        /// One row per seat, each holding _numberOfParameters counters addressed by the slot
        /// constants below.
        /// </summary>
        int[][] data = null;
        /// <summary>
        /// Its length is the player count used by the pivot arithmetic.
        /// </summary>
        bool[] passedThisTurn = null;

        /// <summary>
        /// Player Guids in seat order; Index searches it to find a player's row.
        /// </summary>
        Guid[] playerCache = null;
        bool[] passedThisPhase = null;
        /// <summary>
        /// Garrison values of the current player's tiles, by tile position, captured by
        /// ResetWeaponAction.
        /// </summary>
        int[] tempTileWeapons = null;
        HashSet<string> citiesWithRewardsThisTurn = null;



        /// <summary>
        /// Slots 0, 9, 10, 11, 12 and 13 are turn counters; the other slots below
        /// _numberOfParameters are action counters that EndAction zeroes. A new counter needs a new
        /// slot and a larger _numberOfParameters.
        /// </summary>
        const int _tilesPurchasedThisTurn = 0;
        private const int _resourcesFarmedThisAction = 1;
        private const int _resourcesPlantedThisAction = 2;
        private const int _buildingsBuiltThisAction = 3;
        private const int _buildingsUpgradedThisAction = 4;
        private const int _wonderPartsBuiltThisAction = 5;
        private const int _weaponsDeployedThisAction = 6;
        private const int _madeExchangeThisAction = 7;
        private const int _roadsBuiltThisAction = 8;
        private const int _cranesBuiltThisTurn = 9;

        private const int _netRivalTradeProfit = 10;
        private const int _workersToAdd = 11;
        private const int _workersToRemove = 12;
        private const int _weaponsDeployedThisTurn = 13;
        private const int _buildingsDowngradedThisAction = 14;
        private const int _numberOfParameters = 15;
        private int increasingPivot = 0;
        private int decreasingPivot = 0;

        /// <summary>
        /// A linear search that returns -1 for an unknown id. Callers index arrays with the result
        /// directly, so an unknown player throws IndexOutOfRangeException.
        /// </summary>
        private int Index(Guid id)
        {
            for (var i = 0; i < playerCache.Length; i++)
            {
                if (id == playerCache[i])
                {
                    return i;
                }
            }
            return -1;
        }


        public bool HasPassed(PlayerState currentPlayer)
        {
            return passedThisPhase[Index(currentPlayer.ID)];
        }

        public int WonderPartsBuiltInThisAction(PlayerState currentPlayer)
        {
            return data[Index(currentPlayer.ID)][_wonderPartsBuiltThisAction];
        }
        public int WeaponsMovedThisAction(PlayerState currentPlayer)
        {
            return data[Index(currentPlayer.ID)][_weaponsDeployedThisAction];
        }
        public int WeaponsMovedThisTurn(PlayerState currentPlayer)
        {
            return data[Index(currentPlayer.ID)][_weaponsDeployedThisTurn];
        }

        public int ResourcesGatheredThisAction(PlayerState currentPlayer)
        {
            // Reads the gather counter, which EndAction resets.
            return data[Index(currentPlayer.ID)][_resourcesFarmedThisAction];
        }

        public int BuildingsBuiltThisAction(PlayerState currentPlayer)
        {
            return data[Index(currentPlayer.ID)][_buildingsBuiltThisAction];
        }

        public int BuildingsUpgradedThisAction(PlayerState currentPlayer)
        {
            return data[Index(currentPlayer.ID)][_buildingsUpgradedThisAction];
        }

        public int BuildingsDowngradedThisAction(PlayerState currentPlayer)
        {
            return data[Index(currentPlayer.ID)][_buildingsDowngradedThisAction];
        }

        public void DowngradeBuilding(PlayerState currentPlayer)
        {
            data[Index(currentPlayer.ID)][_buildingsDowngradedThisAction]++;
        }

        public void UpgradeBuilding(PlayerState currentPlayer)
        {
            data[Index(currentPlayer.ID)][_buildingsUpgradedThisAction]++;
        }

        public void BuildBuilding(PlayerState currentPlayer)
        {
            data[Index(currentPlayer.ID)][_buildingsBuiltThisAction]++;
        }


        /// <summary>
        /// Starts a fresh weapon action: this action's deployments are taken back out of the turn
        /// total, the action counter is zeroed and the snapshot is refilled. With 5 weapons moved
        /// this turn, 2 of them in this action, the turn total becomes 3. Tile ownership is checked
        /// against state.CurrentPlayer, and tempTileWeapons must be at least as long as
        /// state.GameTiles.
        /// </summary>
        public void ResetWeaponAction(PlayerState currentPlayer, IGameState state)
        {
            Array.Clear(tempTileWeapons, 0, tempTileWeapons.Length);
            data[Index(currentPlayer.ID)][_weaponsDeployedThisTurn] -= data[Index(currentPlayer.ID)][_weaponsDeployedThisAction];
            data[Index(currentPlayer.ID)][_weaponsDeployedThisAction] = 0;
            for (var i = 0; i < state.GameTiles.Count; i++)
            {
                if (state.GameTiles[i].Owner == state.CurrentPlayer.ID)
                {
                    tempTileWeapons[i] = state.GameTiles[i].GetDefensiveness().Garrison;
                }
            }
        }

        /// <summary>
        /// Counts toward both the action and the turn totals, so ResetWeaponAction can later
        /// subtract the action part.
        /// </summary>
        public void MoveWeapon(PlayerState currentPlayer, int amount)
        {
            data[Index(currentPlayer.ID)][_weaponsDeployedThisAction] += amount;
            data[Index(currentPlayer.ID)][_weaponsDeployedThisTurn] += amount;
        }

        /// <summary>
        /// Overwrites the turn total rather than adding to it.
        /// </summary>
        public void AdjustTurnWeapons(PlayerState currentPlayer, int amount)
        {
            data[Index(currentPlayer.ID)][_weaponsDeployedThisTurn] = amount;
        }

        /// <summary>
        /// Sums the turn weapon totals of all players.
        /// </summary>
        public int TotalWeaponsMoved()
        {
            var total = 0;
            foreach (var entry in data)
            {
                total += entry[_weaponsDeployedThisTurn];
            }
            return total;
        }

        /// <summary>
        /// Returns true at the first owned tile whose garrison differs from the snapshot; tiles
        /// owned by others are ignored.
        /// </summary>
        public bool HasWeaponStateChanged(IGameState state)
        {
            for (var i = 0; i < tempTileWeapons.Length; i++)
            {
                if (state.GameTiles[i].Owner == state.CurrentPlayer.ID)
                {
                    if (state.GameTiles[i].GetDefensiveness().Garrison != tempTileWeapons[i])
                    { 
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Gives back this action's weapons and then writes the snapshot value back to each of the
        /// current player's tiles. Slots for tiles not in the snapshot hold zero.
        /// </summary>
        public void CancelWeaponMove(PlayerState currentPlayer, IGameState state)
        {
            
            // The counters are left as they are; ResetWeaponAction is what zeroes the action
            // count.
            state.CurrentPlayer.IncrementAmount(ResourceType.Weapons, data[Index(currentPlayer.ID)][_weaponsDeployedThisAction], true);
            for (var i = 0; i < tempTileWeapons.Length; i++)
            {
                if (state.GameTiles[i].Owner == state.CurrentPlayer.ID)
                {
                    state.GameTiles[i].SetGarrison(tempTileWeapons[i]);
                }
            }
        }

        public void GatherResource(PlayerState currentPlayer)
        {
            data[Index(currentPlayer.ID)][_resourcesFarmedThisAction]++;
        }

        public void PlantResource(PlayerState currentPlayer)
        {
            data[Index(currentPlayer.ID)][_resourcesPlantedThisAction]++;
        }

        /// <summary>
        /// Reads the plant counter that EndAction resets, so it counts plantings since the last
        /// EndAction.
        /// </summary>
        public int PlantedTilesThisTurn(PlayerState currentPlayer)
        {
            return data[Index(currentPlayer.ID)][_resourcesPlantedThisAction];
        }

        /// <summary>
        /// Zeroes only the action counters; tiles bought, cranes, trade profit, worker counts and
        /// turn weapon totals carry on until EndTurn.
        /// </summary>
        public void EndAction(PlayerState currentPlayer)
        {
            var index = Index(currentPlayer.ID);
            data[index][_resourcesFarmedThisAction] = 0;
            data[index][_resourcesPlantedThisAction] = 0;
            data[index][_buildingsBuiltThisAction] = 0;
            data[index][_buildingsUpgradedThisAction] = 0;
            data[index][_wonderPartsBuiltThisAction] = 0;
            data[index][_weaponsDeployedThisAction] = 0;
            data[index][_madeExchangeThisAction] = 0;
            data[index][_roadsBuiltThisAction] = 0;
            data[index][_buildingsDowngradedThisAction] = 0;
        }

        /// <summary>
        /// The exchange slot holds 0 or 1; MakeExchange sets it and EndAction clears it.
        /// </summary>
        public bool MadeExchangeThisAction(PlayerState currentPlayer)
        {
            return 1 == data[Index(currentPlayer.ID)][_madeExchangeThisAction];

        }

        public void MakeExchange(PlayerState currentPlayer)
        {
            data[Index(currentPlayer.ID)][_madeExchangeThisAction] = 1;
        }

        /// <summary>
        /// The first player to pass in a phase becomes the next phase's first player. The pivots
        /// are recomputed so that snake order turns at the seats still active. Returns the passer's
        /// seat.
        /// </summary>
        public int Pass(PlayerState player)
        {
            var index = Index(player.ID);
            passedThisPhase[Index(player.ID)] = true;
            if (!FirstPlayerForNextPhase.HasValue)
            {
                FirstPlayerForNextPhase = player.ID;
            }
            CalculatePivots();
            return index;
        }

        public void AddTile(PlayerState player)
        {
            data[Index(player.ID)][_tilesPurchasedThisTurn]++;
        }

        public int PurchasedTilesThisTurn(PlayerState player)
        {
            return data[Index(player.ID)][_tilesPurchasedThisTurn];
        }

        /// <summary>
        /// Needs at least one Pass in the phase, because FirstPlayerForNextPhase.Value throws when
        /// it is null. FirstPlayer is set before the pivots are recomputed so they follow the new
        /// first player; the snake direction is left as it is.
        /// </summary>
        public void EndPhase()
        {
            Array.Clear(passedThisPhase, 0, passedThisPhase.Length);
            FirstPlayer = FirstPlayerForNextPhase.Value;
            CalculatePivots();
            FirstPlayerForNextPhase = null;

        }

        /// <summary>
        /// Zeroes every counter for every player, clears the public works, replaces the reward
        /// cities with qualifiedRewardCities and resets both upgrade flags. Pass flags and the
        /// first-player fields are left for EndPhase to handle.
        /// </summary>
        public void EndTurn(List<string> qualifiedRewardCities)
        {
            directionIncreasing = true;
            for (var i = 0; i < playerCache.Length; i++)
            { 
                Array.Clear(data[i], 0, data[i].Length);
            }
            _publicWorksThisTurn.Clear();
            citiesWithRewardsThisTurn.Clear();
            foreach (var c in qualifiedRewardCities)
            {
                AddCityForRewards(c);
            }
            UpgradeEducationBuilding = false;
            UpgradeMilitaryBuilding = false;
        }
        /// <summary>
        /// The type is recorded only when it is not None and the city's CompletedWorks already
        /// contains it; the list can hold the same type more than once.
        /// </summary>
        public void BuildWonderComponent(PlayerState currentPlayer, PublicWorkType type, IGameState state)
        {
            data[Index(currentPlayer.ID)][_wonderPartsBuiltThisAction]++;
            if (type != PublicWorkType.None && state.City.CompletedWorks.ContainsKey(type))
                _publicWorksThisTurn.Add(type);
        }


        /// <summary>
        /// Returns the live list, not a copy, so EndTurn's Clear also empties what a caller holds.
        /// </summary>
        public List<PublicWorkType> CompletedWondersThisTurn()
        {
            return _publicWorksThisTurn;
        }

        /// <summary>
        /// Adds without any check, so repeated calls add repeated entries.
        /// </summary>
        public void CompleteWork(PublicWorkType type)
        {
            _publicWorksThisTurn.Add(type);
        }
    }
}
