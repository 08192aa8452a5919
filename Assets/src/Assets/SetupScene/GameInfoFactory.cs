/*
 * Builds the GameInfo bundle that starts a game, either by rebuilding a TempGameManager and its
 * GameState from a saved GameManagerStruct or by setting up a fresh game from player settings and
 * a board seed. Both paths attach the logger, create NoConvertRules with rule text from a fresh
 * public works set, fill the game state, set AiTurn from the current player and attach a
 * NetworkController. The load path turns stored coordinates into integer hex Vector3 values and
 * passes the partly built GameState to the public works, city, player and rule state factories in
 * turn. GameInfo carries the manager, network controller, seed and board settings, while UILiason
 * pairs the selected tile with the UI map.
 */
using Assets.CommonComponents;
using Assets.Extensions;
using Assets.GameBase;
using HexGridStandard;
using RulesLibrary.Contracts;
using RulesLibrary.Implementations;
using RulesLibrary.Implementations.Base;
using RulesLibrary.Rules;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TransportTypes;
using TransportTypes.GameTypes;
using UnityEngine;
using Vector3 = HexGridStandard.Vector3;

namespace Assets.SetupScene
{
    public class GameInfoFactory
    {
        /// <summary>
        /// Restores a saved game. new Guid throws a FormatException if save.GameId is not a valid
        /// Guid string.
        /// </summary>
        public GameInfo Create(IGameLogicLogger logger, GameManagerStruct save)
        {
            var ret = new GameInfo();

            TempGameManager manager = new TempGameManager(new Guid(save.GameId));
            manager.GameLogger = logger;
            manager.GameState = new GameState("", false, null);
            manager.GameState.CurrentPhase = save.GameState.CurrentPhase;
            manager.GameState.CurrentPlayerIndex = save.GameState.CurrentPlayerIndex;
            manager.GameState.CurrentTurn = save.GameState.CurrentTurn;
            manager.GameState.Iteration = save.GameState.Iteration;
            manager.GameState.NumberOfPlayers = save.GameState.NumberOfPlayers;
            manager.GameState.MaxTurns = save.GameState.MaxTurns;
            manager.GameState.Players = new List<PlayerState>();
            PublicWorkFactory fac = new PublicWorkFactory();
            manager.Rules = new NoConvertRules(logger, new UnityMathAbstraction(), null);
            manager.Rules.RuleText = new NoConvertRuleText(manager.Rules.ResetPublicWorks());
            // Fresh rule defaults keyed by work type. Every key in the saved public works must be
            // present here, or the indexer below throws.
            var basePublicWorks = manager.Rules.ResetPublicWorks();
            ret.savedTiles = save.GameState.tiles;
            // Each saved entry is merged onto its default and re-keyed by WorkType, so two results
            // with the same WorkType make ToDictionary throw.
            manager.GameState.PublicWorks = save.GameState.PublicWorks.Select(x => fac.AdjustFromSave(basePublicWorks[x.Key], x.Value, manager.GameState)).ToDictionary(x => x.WorkType);
            manager.GameState.City = new CityManager();
            
            foreach (var coord in save.GameState.RiverNetwork)
            {
                // Saved coordinates are cast to int, which truncates toward zero, so 2.9 becomes
                // 2.
                manager.GameState.AddToRiverNetwork(new Vector3((int)coord.x, (int)coord.y, (int)coord.z));
            }

            foreach (var network in save.GameState.RoadNetworks)
            {
                // Each saved road network becomes its own set, and coordinates repeated within one
                // network collapse to one entry.
                var newNetwork = new HashSet<Vector3>();
                foreach (var coord in network)
                {
                    newNetwork.Add(new Vector3((int)coord.x, (int)coord.y, (int)coord.z));
                }

                manager.GameState.RoadNetworks.Add(newNetwork);
            }
            
            
            foreach (var connection in save.GameState.RoadConnections)
            {
                manager.GameState.RoadConnections.Add(connection.Source.ToVector3(),
                    connection.Connections.Select(x => x.ToVector3()).ToHashSet());
            }
            // The city is restored only after the river and road data, using the same rules and
            // game state.
            CityManagerFactory cityFac = new CityManagerFactory(logger, manager.Rules);
            cityFac.AdjustFromSave(manager.GameState.City, save.GameState.City, manager.GameState);
            
            PlayerFactory fact = new PlayerFactory();
            foreach (var ps in save.GameState.Players)
            {
                // The player starts with no details, and Recreate fills it from the saved player
                // state.
                var player = new Player(null, manager, new BuildingManager());
                fact.Recreate(player, ps, manager.Rules, manager.GameState, manager);
                manager.GameState.Players.Add(player);
            }
            RuleStateManagerFactory ruleStateManagerFactory = new RuleStateManagerFactory();
            // The rule state manager starts from the saved first player and the saved tile count,
            // then takes the rest of its values from the save. A null savedTiles list throws here.
            manager.GameState.RuleStateManager = ruleStateManagerFactory.AdjustFromSave(new BasicRuleStateManager(manager.GameState, save.GameState.RuleStateManager.FirstPlayer, ret.savedTiles.Count), save.GameState.RuleStateManager, manager.GameState);
            // The AI players read the rule state, so they are readied after it.
            manager.SetupPhase();

            
            // AI turns run only when the restored current player has an AI attached.
            manager.AiTurn = manager.GameState.CurrentPlayer.AI != null;

            ret.Manager = manager;
            ret.NetworkController = new NetworkController(false, save.IsNetworked,"", Guid.Empty);
            ret.seed = save.seed;
            // The action in progress is rebuilt from the name stored in the save.
            manager.CurrentAction = GameManager.CreateActionState(ActionName.FromString(save.ActionName));
            return ret;
        }

        /// <summary>
        /// Starts a new game from the player settings and board seed.
        /// </summary>
        public GameInfo Create(Guid gameId, IGameLogicLogger logger, Dictionary<int, PlayerDetails> playerDataTransition, int boardSeed, bool networked)
        {
            if (!networked)
            {
                // Local games write the player settings as indented JSON to settings.json beside
                // the game assembly, replacing any earlier file.
                var serializedData = Newtonsoft.Json.JsonConvert.SerializeObject(playerDataTransition, Newtonsoft.Json.Formatting.Indented);
                File.WriteAllText(Path.Combine(Path.GetDirectoryName(typeof(GameInfo).Assembly.Location), "settings.json"), serializedData);
            }

            // The logger is optional, while the seed always goes to the Unity console.
            logger?.LogLine($"Seed: {boardSeed}", LogLevel.Normal);
            logger?.LogLine($"Build: {AppStartSettings.BuildVersion()}", LogLevel.Normal);
            Debug.Log(boardSeed);
            var ret = new GameInfo()
            {
                seed = boardSeed
            };
            TempGameManager manager = new TempGameManager(gameId);
            manager.GameLogger = logger;
            manager.GameState = new GameState("", false, null);
            // New games begin at turn 1 in the Restoration phase.
            manager.GameState.CurrentTurn = 1;
            manager.GameState.CurrentPhase = GamePhases.Restoration;
            manager.GameState.City = new CityManager();
            manager.GameState.City.ResetPrestige(0);
            manager.GameState.NumberOfPlayers = playerDataTransition.Count;
            manager.GameState.Players = new List<PlayerState>();
            manager.Rules = new NoConvertRules(logger, new UnityMathAbstraction(), null);
            manager.Rules.RuleText = new NoConvertRuleText(manager.Rules.ResetPublicWorks());

            manager.GameState.PublicWorks = manager.Rules.ResetPublicWorks();
            // Each rival gets its own Bank built on the same rules and game state.
            manager.GameState.City.AddRival(Rival.Rome, manager.Rules, new Bank(manager.GameLogger, manager.Rules, manager.GameState), 0, 0);
            manager.GameState.City.AddRival(Rival.Milan, manager.Rules, new Bank(manager.GameLogger, manager.Rules, manager.GameState), 0, 0);
            

            // Players are added in the dictionary's enumeration order, and the keys are not used.
            foreach (var savedPlayer in playerDataTransition)
            {
                var player = new Player(savedPlayer.Value, manager, new BuildingManager());
                manager.GameState.Players.Add(player);
            }
            // The turn limit is derived from the number of players.
            manager.GameState.MaxTurns = manager.Rules.GetMaxTurns(manager.GameState.Players.Count); 
            // The AI players read the rule state, which GameManager makes with the board, so they
            // are readied there.
            // CurrentPlayer needs at least one player, so an empty settings dictionary fails here.
            manager.AiTurn = manager.GameState.CurrentPlayer.AI != null;
            manager.GameState.PublicWorks = manager.Rules.ResetPublicWorks();
            // A new game starts in the manager's idle action.
            manager.CurrentAction = manager.IdleAction;

            ret.Manager = manager;
            // The network flag follows the networked argument.
            ret.NetworkController = new NetworkController(false, networked, "", Guid.Empty);
            return ret;
        }
    }


    /// <summary>
    /// Carries a prepared game manager, network controller and board generation settings.
    /// </summary>
    public class GameInfo
    {
        /// <summary>
        /// Set only when loading a save and left null for a new game.
        /// </summary>
        internal List<TileStruct> savedTiles { get; set; }

        /// <summary>
        /// Holds the board seed, which is set on both the load and the new game paths.
        /// </summary>
        public int? seed { get; set; } = 0;

        /// <summary>
        /// Default board generation settings, which neither Create method changes.
        /// </summary>
        public int numTiles { get; set; } = 49;
        public float hillChance { get; set; } = 0.3f;
        public float swampChance { get; set; } = 0.1f;


        public IGameManager Manager { get; set; }
        public INetworkController NetworkController { get; set; }
    }

    public class UILiason
    {
        public Tile CurrentTile { get; set; }

        public UiMap UiMap { get; set; }
    }

}
