/*
 * Tracks what the AI is working toward: a target building, a target public work and a running
 * total of desired amount per resource. SetDesiredBuilding adds a building's price into those
 * totals. The comparers read the totals through Pressure to rank resource-related choices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RulesLibrary.Contracts;
using RulesLibrary.Rules;
using RulesLibrary.Implementations;
using TransportTypes.GameTypes;

namespace DalnoLix.AI
{
    public class Desires
    {
        IRules _rules;
        PlayerState _me;
        IGameState _state;
        public Dictionary<ResourceType, int> _desiredResources;
        public BuildingType TargetBuilding { get; private set; }
        public PublicWorkType TargetPublicWork { get; private set; }
        public Desires(IRules rules, PlayerState me, IGameState state)
        {
            _state = state;
            _me = me;
            _rules = rules;
            _desiredResources = new Dictionary<ResourceType, int>();
        }
        public void Reload(BuildingType building, PublicWorkType publicWork, Dictionary<ResourceType, int> desires)
        {
            TargetBuilding = building;
            TargetPublicWork = publicWork;
            // Keeps the caller's dictionary object itself, so later Clear or SetDesiredBuilding
            // calls also change that caller's dictionary.
            _desiredResources = desires;
        }
        public void Clear()
        {
            // Only empties the resource totals; TargetBuilding and TargetPublicWork keep their
            // values.
            _desiredResources.Clear();
        }
        public void SetDesiredBuilding(BuildingType building)
        {
            // Amounts accumulate across calls: asking for two buildings that each cost 3 of a
            // resource leaves 6 desired.
            foreach (ResourcePriceInfo info in _rules.GetPrice(building, _me, null, _state))
            {
                if (!_desiredResources.ContainsKey(info.resource))
                    _desiredResources.Add(info.resource, 0);

                _desiredResources[info.resource] += info.amount;
            }
            TargetBuilding = building;
        }
        public void SetDesiredPublicWork(PublicWorkType type)
        {
            TargetPublicWork = type;
        }
        public List<ResourcePriceInfo> All()
        {
            return _desiredResources.Select(x => new ResourcePriceInfo(x.Key, x.Value, 0)).ToList();
        }
        public List<ResourcePriceInfo> Sorted(Func<int, ResourceType, int> upperLimit)
        {
            // Lists the highest desired amount first. upperLimit receives each amount and its
            // resource, and its return value becomes the listed amount.
            return _desiredResources.OrderByDescending(x => x.Value).Select(x => new ResourcePriceInfo(x.Key, upperLimit(x.Value, x.Key), 0)).ToList();
        }
        public int Filter(List<ResourceType> input)
        {
            // A resource listed twice in input is counted twice.
            return input.Where(r => _desiredResources.ContainsKey(r)).Sum(r => _desiredResources[r]);
        }
        public int Pressure(ResourceType input)
        {
            return _desiredResources.ContainsKey(input) ? _desiredResources[input] : 0;
        }
        public bool Surplus(ResourceType input)
        {
            // Judged only from the amount the player holds, independent of the desired totals.
            return _me.GetAmount(input) > 10;
        }
    }
}
