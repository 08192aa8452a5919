/*
 * Converts a Player to and from its saved PlayerStruct form. Build copies identity, colour,
 * influence, worker pools, every resource amount, traits, owned tile names, buildings and any AI
 * data into the struct. AdjustFromSave writes those values back onto an existing Player, mostly by
 * passing the difference between the saved and current amounts. It maps tile names back to tiles
 * only when a game state is passed. Recreate calls AdjustFromSave without a state, so owned tiles
 * are not restored there, and then rebuilds a GreedyAI from its saved data when the player was
 * AI-controlled.
 */
using System.Collections.Generic;
using System.Linq;
using DalnoLix.AI;
using RulesLibrary.Contracts;
using RulesLibrary.Implementations;
using RulesLibrary.Implementations.AI;
using TransportTypes;
using TransportTypes.GameTypes;
using UnityEngine;

namespace Assets.GameBase
{
    public class PlayerFactory : ISaveable<Player, PlayerStruct>
    {
        public Player Recreate(Player s, PlayerStruct d, IRules rules, IGameState state,
            IGameManager manager)
        {
            // AdjustFromSave returns the Player it was given, so Recreate changes and returns that
            // same instance rather than a new one.
            var import = AdjustFromSave(s, d);

            if (d.useAi)
            {
                // Initialize is given the already adjusted player, and Reload then applies the
                // GreedyAI data that Build exported.
                var ai = new GreedyAI(manager, manager.GameLogger, true);
                ai.Initialize(state, rules, import);
                ai.Reload(d.greedyAI);
                import.AI = ai;
            }

            return import;
        }

        public Player AdjustFromSave(Player s, PlayerStruct d, IGameState state = null)
        {
            var colour = new Color(d.Colour.r, d.Colour.g, d.Colour.b, d.Colour.a);
            s.AdjustData(d.ID, d.Name, d.Class, colour);
            // Influence and each resource are passed as saved minus current, so that adding the
            // amount lands on the saved value.
            s.AdjustInfluence(d.influence - s.influence, false);
            s.AdjustWorkers(WorkerPoolType.Busy, d.busyPool);
            s.AdjustWorkers(WorkerPoolType.Idle, d.restingPool);
            s.AdjustWorkers(WorkerPoolType.Ready, d.readyPool);
            // For example, with 3 ducats on the player and 10 in the save, the amount passed is 7;
            // with 12 on the player it is -2.
            s.IncrementAmount(ResourceType.Ducat, d.Ducats - s.GetAmount(ResourceType.Ducat), false);
            s.IncrementAmount(ResourceType.Gold, d.Gold - s.GetAmount(ResourceType.Gold), false);
            s.IncrementAmount(ResourceType.Iron, d.Iron - s.GetAmount(ResourceType.Iron), false);
            s.IncrementAmount(ResourceType.Jewellery, d.Jewellery - s.GetAmount(ResourceType.Jewellery), false);
            s.IncrementAmount(ResourceType.Planks, d.Planks - s.GetAmount(ResourceType.Planks), false);
            s.IncrementAmount(ResourceType.Stone, d.Stone - s.GetAmount(ResourceType.Stone), false);
            s.IncrementAmount(ResourceType.Timber, d.Timber - s.GetAmount(ResourceType.Timber), false);
            s.IncrementAmount(ResourceType.Weapons, d.Weapons - s.GetAmount(ResourceType.Weapons), false);
            s.IncrementAmount(ResourceType.Wheat, d.Wheat - s.GetAmount(ResourceType.Wheat), false);
            s.IncrementAmount(ResourceType.Scaffolds, d.Scaffolds - s.GetAmount(ResourceType.Scaffolds), false);
            s.IncrementAmount(ResourceType.Tools, d.Tools - s.GetAmount(ResourceType.Tools), false);
            s.IncrementAmount(ResourceType.Sculpture, d.Sculpture - s.GetAmount(ResourceType.Sculpture), false);
            s.IncrementAmount(ResourceType.Crane, d.Cranes - s.GetAmount(ResourceType.Crane), false);
            // A save with every resource sets each of them; the worker pools are set above.
            foreach (var resource in d.Resources ?? new Dictionary<ResourceType, int>())
                s.IncrementAmount(resource.Key, resource.Value - s.GetAmount(resource.Key), false);
            s.RaidTokens = d.RaidTokens;
            // Buildings are restored from the data that Buildings.Export produced in Build.
            s.Buildings.Import(d.buildings);

            d.traits.Equate(s.traits);

            if (state != null)
            {
                // Filter gets a predicate that matches an owned tile to a saved name by the tile's
                // object name, and a lookup that finds the tile with that Name in state.GameTiles.
                // That lookup uses First, so a saved name with no matching game tile throws.
                d.OwnedTiles
                    .Filter(s.OwnedTiles, (t, n) => (t as Tile).name == n,
                        n => state.GameTiles.All().First(x => x.Name == n));
            }

            return s;
        }

        public PlayerStruct Build(Player player)
        {
            // The ready pool is read from the Workers resource amount, and AdjustFromSave later
            // writes it to the Ready worker pool.
            var toReturn = new PlayerStruct
            {
                Class = player.Class,
                Name = player.Name,
                ID =  player.ID,
                Colour = new ColourStruct {r = player.colour.r, g = player.colour.g, b = player.colour.b, a = player.colour.a},
                influence = player.influence,
                RaidTokens = player.RaidTokens,
                busyPool = player.busyPool,
                restingPool = player.restingPool,
                readyPool = player.GetAmount(ResourceType.Workers),
                useAi = player.AI != null,
            };

            if (player.AI != null)
            {
                toReturn.useAi = true;
                // The exported GreedyAI data is what Recreate later hands to Reload.
                toReturn.greedyAI = (player.AI as GreedyAI).Export();
            }

            toReturn.Ducats = player.GetAmount(ResourceType.Ducat);
            toReturn.Gold = player.GetAmount(ResourceType.Gold);
            toReturn.Iron = player.GetAmount(ResourceType.Iron);
            toReturn.Jewellery = player.GetAmount(ResourceType.Jewellery);
            toReturn.Planks = player.GetAmount(ResourceType.Planks);
            toReturn.Sculpture = player.GetAmount(ResourceType.Sculpture);
            toReturn.Stone = player.GetAmount(ResourceType.Stone);
            toReturn.Timber = player.GetAmount(ResourceType.Timber);
            toReturn.Weapons = player.GetAmount(ResourceType.Weapons);
            toReturn.Cranes = player.GetAmount(ResourceType.Crane);
            toReturn.Wheat = player.GetAmount(ResourceType.Wheat);
            toReturn.Tools = player.GetAmount(ResourceType.Tools);
            toReturn.Scaffolds = player.GetAmount(ResourceType.Scaffolds);
            // Resources holds every ResourceType except the three worker types, which travel in
            // the pool fields instead. It overlaps the named fields above, and on load the
            // dictionary loop runs after them, so its values are the ones that remain.
            toReturn.Resources = System.Enum.GetValues<ResourceType>().Except(new[] { ResourceType.Workers, ResourceType.Idle, ResourceType.Busy })
                .ToDictionary(x => x, player.GetAmount);
            toReturn.traits = new HashSet<TraitType>(player.traits);
            // Tiles are saved by their object name, which AdjustFromSave matches against only when
            // a state is supplied.
            toReturn.OwnedTiles = player.OwnedTiles.Select(x => (x as Tile).name).ToList();
            toReturn.buildings = player.Buildings.Export();

            return toReturn;
        }
    }
}
