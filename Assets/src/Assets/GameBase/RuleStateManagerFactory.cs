/*
 * Converts the rule state manager's per-turn counters to and from a save struct keyed by player ID
 * strings. Build reads every counter for each player of the current game state. AdjustFromSave
 * restores them by replaying the matching action calls on a manager, once per counted unit, so the
 * manager's own bookkeeping rebuilds the totals. A save built for one set of players must be
 * restored against a state holding the same player IDs.
 */
using System.Linq;
using RulesLibrary.Implementations.Base;
using RulesLibrary.Contracts;
using TransportTypes;
using TransportTypes.GameTypes;
using System.Collections.Generic;
using RulesLibrary.Implementations;
namespace Assets.GameBase
{
    public class RuleStateManagerFactory : ISaveable<IRuleStateManager, GameRulesStruct>
    {
        public IRuleStateManager AdjustFromSave(IRuleStateManager s, GameRulesStruct input, IGameState state)
        {
            // With no manager given, a fresh one is built from the saved first player; an existing
            // manager keeps its counts, so the replayed actions add on top of them.
            s = s == null?new BasicRuleStateManager(state, input.FirstPlayer, 0):s;
            s.FirstPlayerForNextPhase = input.FirstInNextPhase;
            foreach(var player in state.Players)
            {
                // The dictionary indexer throws KeyNotFoundException if a player's ID is missing
                // from the save; a saved count of 3 calls AddTile three times.
                for (int i = 0; i < input.TilesPurchasedThisTurn[player.ID.ToString()]; i++)
                    s.AddTile(player);

                for (int i = 0; i < input.ResourcesFarmedThisTurn[player.ID.ToString()]; i++)
                    s.GatherResource(player);

                for (int i = 0; i < input.ResourcesPlantedThisAction[player.ID.ToString()]; i++)
                    s.PlantResource(player);

                for (int i = 0; i < input.buildingsBuiltThisAction[player.ID.ToString()]; i++)
                    s.BuildBuilding(player);

                for (int i = 0; i < input.WonderPartsBuiltThisAction[player.ID.ToString()]; i++)
                    s.BuildWonderComponent(player, default(PublicWorkType), state);

                // Weapon moves are restored in a single call with the whole saved count instead of
                // a loop.
                s.MoveWeapon(player,input.WeaponsMovedThisAction[player.ID.ToString()]);

                // First throws InvalidOperationException if the player has no entry in the passed
                // list.
                if(input.PassedInThisPhase.First(x => x.Item1 == player.ID.ToString()).Item2)
                    s.Pass(player);
            }

            // Each completed work is passed to CompleteWork once, whatever the player count.
            foreach(var work in input.PublicWorksCompletedThisTurn)
                s.CompleteWork(work);

            return s;
        }

        public GameRulesStruct Build(IRuleStateManager s)
        {
           GameRulesStruct state = new GameRulesStruct(){
               PlayerCache = new Dictionary<string, PlayerStruct>(),
               TilesPurchasedThisTurn = new Dictionary<string, int>(),
               ResourcesFarmedThisTurn= new Dictionary<string, int>(),
               ResourcesPlantedThisAction= new Dictionary<string, int>(),
               buildingsBuiltThisAction = new Dictionary<string, int>(),
               WonderPartsBuiltThisAction = new Dictionary<string, int>(),
               WeaponsMovedThisAction = new Dictionary<string, int>(),
               PassedInThisPhase= new List<(string,bool)>(),
               FirstPlayer = s.FirstPlayer,
               FirstInNextPhase = s.FirstPlayerForNextPhase,
               PublicWorksCompletedThisTurn = s.CompletedWondersThisTurn()
           };

           // Players come from the global game state, not from s, so only players in that state
           // are saved.
           foreach(var player in GameManager.Info.Manager.GameState.Players)
           {
               // Dictionary.Add throws ArgumentException if two players share an ID string.
               state.PlayerCache.Add(player.ID.ToString(), new PlayerFactory().Build(player as Player));
               state.TilesPurchasedThisTurn.Add(player.ID.ToString(), s.PurchasedTilesThisTurn(player));
               state.ResourcesFarmedThisTurn.Add(player.ID.ToString(), s.ResourcesGatheredThisAction(player));
               state.ResourcesPlantedThisAction.Add(player.ID.ToString(), s.PlantedTilesThisTurn(player));
               state.buildingsBuiltThisAction.Add(player.ID.ToString(), s.BuildingsBuiltThisAction(player));
               state.WonderPartsBuiltThisAction.Add(player.ID.ToString(), s.WonderPartsBuiltInThisAction(player));
               state.PassedInThisPhase.Add((player.ID.ToString(), s.HasPassed(player)));
               state.WeaponsMovedThisAction.Add(player.ID.ToString(), s.WeaponsMovedThisAction(player));
           }

           return state;
        }
    }
}
