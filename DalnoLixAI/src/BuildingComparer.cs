/*
 * Orders building moves by a heuristic float score per building type. The score draws on the greed
 * factor, the live game state, this player's desires, hospital pressure and raid scores, all set
 * in the constructor. Compare scores both moves through GetFactor, and a higher score makes a move
 * greater. GetFactor reads the current players, tiles and buildings on every call, so the result
 * follows the state at comparison time rather than at construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RulesLibrary.Contracts;
using RulesLibrary.Extensions;
using RulesLibrary.Implementations;
using RulesLibrary.Implementations.AI;
using RulesLibrary.Rules;
using TransportTypes.GameTypes;
using static TransportTypes.GameTypes.BuildingType;

namespace DalnoLix.AI
{
    public class BuildingComparer : BaseComparer, IComparer<Move>
    {
        private float _greedFactor;
        private IGameState _state;
        private PlayerState _me;
        private Desires _desires;
        private int _hospitalPressure;
        private int _raidScores;
        private IRules _rules;

        public BuildingComparer(float greedFactor, IGameState state, IRules rules, PlayerState me, Desires desires, int hospitalPressure, int raidScores)
        {
            _rules = rules;
            _raidScores = raidScores;
            _hospitalPressure = hospitalPressure;
            _desires = desires;
            _me = me;
            _state = state;
            _greedFactor = greedFactor;
        }

        /// <summary>
        /// influenceGap is the highest influence minus this player's own, so it is 0 when this
        /// player leads, because the Max also includes this player. prestigeDifference is clamped
        /// at 0. The greed factor moves weight between these two: (1 - g) scales prestige and 2g
        /// scales influence.
        /// </summary>
        private float GetFactor(BuildingType type)
        {
            var otherPlayers = _state.Players.Where(x => x.ID != _me.ID).ToList();
            var influenceGap = _state.Players.Max(x => x.influence) - _me.influence;
            var prestigeDifference = Math.Max(0, _state.City.MaxPrestige(_rules) - _state.City.Prestige);
            var armoryCount = _me.Buildings.Count(Armory);
            var otherArmoryCount = otherPlayers.Sum(x => x.Buildings.Count(Armory));
            var hermitageCount = _me.Buildings.Count(Hermitage);
            var otherHermitageCount = otherPlayers.Sum(x => x.Buildings.Count(Hermitage));
            var transportCount = _me.Buildings.Count(Transport);
            var otherTransportCount = otherPlayers.Sum(x => x.Buildings.Count(Transport));

            switch (type)
            {
                case AnarchistLibrary:
                    // For example, with g = 0.5, prestigeDifference 4 and influenceGap 3, the
                    // score is 11 + 2 + 3 = 16.
                    return 11f + (1 - _greedFactor) * prestigeDifference + 2 * _greedFactor * influenceGap;
                case BronxZoo:
                    // Natural-resource desires count double against goods. A further 4 is added
                    // for each desire entry whose resource fails ExchangeRates.Max.
                    return 10 + 2 * _desires.Filter(_rules.NaturalResources) + _desires.Filter(_rules.Goods) +
                           _desires.All().Sum(x => _me.ExchangeRates.Max(x.resource) ? 0 : 4);
                case Farm:
                    // OwnedTiles.Count / 2 is integer division done before the greed multiplier,
                    // so 5 owned tiles count as 2. The barracks term is then added to half the
                    // total tiles owned by all players.
                    return 9 + 3 * _greedFactor * (_me.Buildings.Count(Barracks) * (_me.OwnedTiles.Count / 2) + _state.Players.Sum(x => x.OwnedTiles.Count) / 2);
                case Hospital:
                    return 8 + _hospitalPressure;
                case Armory:
                    // The bracket doubles the Energy, Corruption and Premium pressures and triples
                    // Personality. After the bracket, Energy pressure is subtracted while
                    // Corruption, Premium and twice Personality are added. With every pressure at
                    // 1, the result is 7 + 9 - 1 + 1 + 1 + 2 = 19.
                    return 7 + 
                           (2 * _desires.Pressure(ResourceType.Energy) +
                            2 * _desires.Pressure(ResourceType.Corruption) +
                            2 * _desires.Pressure(ResourceType.Premium) +
                            3 * _desires.Pressure(ResourceType.Personality)) -
                           _desires.Pressure(ResourceType.Energy) +
                           _desires.Pressure(ResourceType.Corruption) +
                           _desires.Pressure(ResourceType.Premium) +
                           2 * _desires.Pressure(ResourceType.Personality);
                case Transport:
                    return 6;
                case Hermitage:
                    return 5;
                case SubwaySystem:
                    return 4;
                case DemoCenter:
                    return 3 + (3 * _raidScores);
                case Museum:
                    return 2 + 3 * _desires.Pressure(ResourceType.Corruption);
                case PrisonV:
                    // PrisonV, PrisonVI, FakeBuildingSlot and Picketline all return int.MaxValue
                    // as a float, so any two of them compare equal.
                    return int.MaxValue;
                case Antenna:
                    // A Cola surplus adds 20. Without one, holding any Wheat adds 10, otherwise
                    // nothing is added.
                    return 1 + 5 * _desires.Pressure(ResourceType.Sand) + (_desires.Surplus(ResourceType.Cola) ? 20 : _me.GetAmount(ResourceType.Wheat) > 0 ? 10 : 0);
                case Chapel:
                    return 0 + 3 * (1 - _greedFactor) * prestigeDifference + 2 * _greedFactor * influenceGap;
                case General:
                    return .5f * _hospitalPressure;
                case Courthouse:
                    return .5f * ((1 - _greedFactor) * prestigeDifference + 2 * _greedFactor * influenceGap);
                case Barracks:
                    // This uses the same own-barracks term as Farm, without Farm's base value or
                    // its all-players term.
                    return 3 * _greedFactor * (_me.Buildings.Count(Barracks) * (_me.OwnedTiles.Count / 2));
                case Cruiser:
                    // Each armory this player owns multiplies a weighted pressure sum. Other
                    // players' armories multiply a lighter sum, so this player's own armories
                    // weigh about twice as much.
                    return _desires.Pressure(ResourceType.Premium) + _desires.Pressure(ResourceType.Personality) + armoryCount * (2 * _desires.Pressure(ResourceType.Energy) + 2 * _desires.Pressure(ResourceType.Corruption) + 2 * _desires.Pressure(ResourceType.Premium) + 3 * _desires.Pressure(ResourceType.Personality)) + otherArmoryCount * (_desires.Pressure(ResourceType.Energy) + _desires.Pressure(ResourceType.Corruption) + _desires.Pressure(ResourceType.Premium) + 2 * _desires.Pressure(ResourceType.Personality));
                case Stock:
                    return _desires.Pressure(ResourceType.Energy) * 2.5f;
                case Submarine:
                    // This works like Antenna with no base value, and with smaller bonuses of 15
                    // for a Cola surplus or 5 for held Wheat.
                    return 5 * _desires.Pressure(ResourceType.Sand) + (_desires.Surplus(ResourceType.Cola) ? 15 : _me.GetAmount(ResourceType.Wheat) > 0 ? 5 : 0);
                case Trading_Post:
                    return 2 * _desires.Filter(_rules.NaturalResources) + _desires.Filter(_rules.Goods) +
                           (_desires.All().Any(x => !_me.ExchangeRates.Max(x.resource)) ? 4 : 0);
                case UrgentCare:
                    // Own hermitages count twice as much as other players' hermitages.
                    return 2 * _desires.Pressure(ResourceType.Cotton) + hermitageCount * 2 + otherHermitageCount + 
                           _desires.Pressure(ResourceType.Toxins);
                case Shell:
                    // Here other players' transports count double and this player's own count
                    // once, the reverse of UrgentCare's weighting.
                    return 2 * _desires.Pressure(ResourceType.Wheat) + otherTransportCount * 2 + transportCount +
                           _desires.Pressure(ResourceType.Voters);
                case PrisonVI:
                    return int.MaxValue;
                case Prison:
                    return 2 * _raidScores;
                case Powplant:
                    // It sums the garrison of every tile owned by each other player who has a tile
                    // with a range-1 neighbour owned by this player.
                    return otherPlayers.Where(p => p.ID != _me.ID && p.OwnedTiles.Any(tile => tile.Neighbours(_state.GameTiles, 1).Any(x => x.Owner != null && x.Owner == _me.ID))).Sum(x => x.OwnedTiles.Sum(y => y.GetDefensiveness().Garrison));
                case FakeBuildingSlot:
                    return int.MaxValue;
                case Picketline:
                    return int.MaxValue;
                case FightClub:
                    return _desires.Pressure(ResourceType.Personality) + armoryCount * (2 * _desires.Pressure(ResourceType.Corruption) + 2 * _desires.Pressure(ResourceType.Premium) + 2 * _desires.Pressure(ResourceType.Personality)) + otherArmoryCount * (_desires.Pressure(ResourceType.Corruption) + _desires.Pressure(ResourceType.Premium) + 2 * _desires.Pressure(ResourceType.Personality));
                case Mystery_Ballot:
                    // It takes half of the bordering players' garrison total from Powplant and
                    // adds the raid scores.
                    return otherPlayers.Where(p => p.ID != _me.ID && p.OwnedTiles.Any(tile => tile.Neighbours(_state.GameTiles, 1).Any(x => x.Owner != null && x.Owner == _me.ID))).Sum(x => x.OwnedTiles.Sum(y => y.GetDefensiveness().Garrison)) * .5f + _raidScores;
                case Tower:
                    // Tower uses the same prestige and influence blend as Courthouse, but at a
                    // quarter weight instead of half.
                    return .25f * ((1 - _greedFactor) * prestigeDifference + 2 * _greedFactor * influenceGap);
                case Gem_Mine:
                    return _desires.Filter(_rules.NaturalResources) + (_desires.All().Any(x => !_me.ExchangeRates.Max(x.resource)) ? 2 : 0);
                case Museum_Speecial:
                    return _desires.Pressure(ResourceType.Cotton) + _desires.Pressure(ResourceType.Wheat);
                default:
                    // Any unlisted building type scores -1000.
                    return -1000;
            }
        }

        /// <summary>
        /// A null move sorts lowest, and two null moves compare equal. GetFactor can run up to four
        /// times per call, and each run rescans players and tiles.
        /// </summary>
        public int Compare(Move moveA, Move moveB)
        {
            if (moveA == null) return moveB == null ? 0 : -1;
            if (moveB == null) return 1;

            if (GetFactor(moveA.Building) > GetFactor(moveB.Building))
                return 1;
            if (GetFactor(moveA.Building) < GetFactor(moveB.Building)) 
                return -1;
            return 0;
        }
    }
}
