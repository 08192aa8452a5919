/*
 * Runs one game of GreedyAI against AltAI, where AltAI is driven by a genetic sequence, and scores
 * the outcome. The simulator also serves as the sequence's model data: GetVariable maps short
 * variable names to readings of the game state. Simulate creates a manager from the factory, sets
 * up a fresh two-player game, writes the sequence's structure into the history, finds its own
 * player, takes actions until the game is over, then computes fitness. A static prestige target
 * shared by all instances sets the penalty threshold and is raised under a lock, at most once per
 * generation, firing PrestigeIncremented.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using DalnoLix.AI.Genetics;
using DalnoLix.AI.Genetics.Contracts;
using RulesLibrary.Contracts;
using HexGridStandard;
using RulesLibrary.Implementations;
using RulesLibrary.Implementations.AI;
using RulesLibrary.Implementations.Base;
using TransportTypes.GameTypes;

namespace DalnoLix.AI.AltAI
{
    /// <summary>
    /// Carries the newly raised prestige target and the log path of the simulator that raised it.
    /// </summary>
    public class PrestigeEventArgs : EventArgs
    {
        public int Prestige { get; }
        public string Path { get; }

        public PrestigeEventArgs(int newPrestige, string logPath)
        {
            Prestige = newPrestige;
            Path = logPath;
        }
    }
    public class DalnoLixSimulator : ISimulation<IGameState, float, float>, IModelData<IGameState>
    {
        #region Statics
        /// <summary>
        /// Target prestige shared by every simulator. It only grows: RevalidateFitness adds 5 and
        /// UpdatePrestige accepts only larger values.
        /// </summary>
        private static int _prestige = 20;
        private static int _run = 0;
        /// <summary>
        /// Last generation in which the target was raised. Starting at -1 lets generation 0
        /// qualify.
        /// </summary>
        private static int _generation = -1;

        //we want this to be independent of whole AI
        private static object _lock = new object();
        #endregion

        #region EventArgs
        public delegate void PrestigeEventHandler(object sender, PrestigeEventArgs e);
        /// <summary>
        /// Raised from RevalidateFitness while the static lock is held, so handlers run inside that
        /// lock.
        /// </summary>
        public event PrestigeEventHandler PrestigeIncremented;
        #endregion

        /// <summary>
        /// Variable name to game-state reading. GetVariable evaluates these, and Variables lists
        /// the names.
        /// </summary>
        private Dictionary<string, Func<IGameState, float>> _variables;
        private IGameBoardFactory _factory;
        private IGameManagerFactory<IGameState, float, float> _gmFactory;
        private IGameManager _manager;
        private string name;
        private string _logPath;
        /// <summary>
        /// Set in Simulate after setup. The lambdas below read it when they run, not when they are
        /// registered.
        /// </summary>
        private int _indexOfSelf;

        public bool CanReuse { get; } = false;

        /// <summary>
        /// Holds the player's final city prestige, while Result holds the score from
        /// CalculateFitness.
        /// </summary>
        public float Fitness { get; set; }
        public Guid ID { get; }
        public float Result { get; set; }
        public bool HasVariables { get; }
        
        /// <summary>
        /// When set, GetVariable reads this state instead of the manager's live state.
        /// </summary>
        public IGameState InputData { get; set; }

        public DalnoLixSimulator(string logPath, string aiName, IGameManagerFactory<IGameState, float, float> gmFactory,
            IGameBoardFactory factory)
        {
            _logPath = logPath;
            name = aiName;
            _gmFactory = gmFactory;
            _factory = factory;

            _variables = new Dictionary<string, Func<IGameState, float>>();

            _variables.Add("t", x => x.CurrentTurn);
            _variables.Add("tL", x => x.MaxTurns - x.CurrentTurn);
            // Positive when the rival's prestige is ahead of the city's.
            _variables.Add("Pn", x => x.City.Rival.Prestige - x.City.Prestige);
            _variables.Add("infS", x => x.Players[_indexOfSelf].influence); //influence surplus
            // Highest influence among players whose name differs from aiName. Max throws if no
            // such player exists.
            _variables.Add("infR", x => x.Players.Where(y => y.Name != aiName).Max(y => y.influence)); //influence rival
            _variables.Add("wheS", x => x.Players[_indexOfSelf].Wheat); //wheat surplus
            _variables.Add("stnS", x => x.Players[_indexOfSelf].Stone); //stone surplus
            _variables.Add("irnS", x => x.Players[_indexOfSelf].Iron); //iron surplus
            _variables.Add("gldS", x => x.Players[_indexOfSelf].Gold); //gold surplus
            _variables.Add("ducS", x => x.Players[_indexOfSelf].Ducats); //ducat surplus
            _variables.Add("timS", x => x.Players[_indexOfSelf].Timber); //timber surplus
            _variables.Add("sclS", x => x.Players[_indexOfSelf].Sculpture); //sculpture surplus
            _variables.Add("wepS", x => x.Players[_indexOfSelf].Weapons); //weapons surplus
            _variables.Add("scfS", x => x.Players[_indexOfSelf].Scaffolds); //scaffolds surplus
            _variables.Add("jwlS", x => x.Players[_indexOfSelf].Jewellery); //jewellery surplus
            _variables.Add("tilS", x => x.Players[_indexOfSelf].OwnedTiles.Count); //tiles surplus
            _variables.Add("lv1S", x => x.Players[_indexOfSelf].Buildings.Count(BuildingType.Well_Farm,
                BuildingType.Shelter, BuildingType.Quarry, BuildingType.Mason, BuildingType.Mine, BuildingType.School,
                BuildingType.Foundry, BuildingType.Alchemy)); //lvl 1 surplus
            _variables.Add("lv2S", x => x.Players[_indexOfSelf].Buildings.Count(BuildingType.Town_Hall, BuildingType.Palazzo, BuildingType.Guild, BuildingType.Tavern, 
                BuildingType.Temple, BuildingType.University, BuildingType.Sculptor, BuildingType.Smithy, BuildingType.Workshop, BuildingType.ChandlerWorkshop, BuildingType.Embassy)); //lvl 2 surplus
            _variables.Add("lv3S", x => x.Players[_indexOfSelf].Buildings.Count(BuildingType.Cathedral, BuildingType.Library, BuildingType.Observatory)); //lvl 3 surplus
            _variables.Add("un3S", x => x.Players[_indexOfSelf].Buildings.Count(BuildingType.Fort, BuildingType.Warehouse, BuildingType.Barbican, BuildingType.Artillery, 
                BuildingType.Palisade, BuildingType.Workers, BuildingType.Archers, BuildingType.Pavise, BuildingType.Outpost, BuildingType.BlackMarket));//unique buildings
            // Owned tiles with a public work split by whether the city reports it finished. Tiles
            // with PublicWorkType.None fall in neither count.
            _variables.Add("pwCS", x => x.Players[_indexOfSelf].OwnedTiles.Count(y => y.PublicWorkType != PublicWorkType.None && x.City.IsFinished(y.PublicWorkType))); //public works completed
            _variables.Add("pwiS", x => x.Players[_indexOfSelf].OwnedTiles.Count(y => y.PublicWorkType != PublicWorkType.None && !x.City.IsFinished(y.PublicWorkType))); //public works in progress
            _variables.Add("tgrS", x => x.Players[_indexOfSelf].OwnedTiles.Sum(y => y.GetDefensiveness().Garrison)); //troops on owned tiles
            _variables.Add("tdfS", x => x.Players[_indexOfSelf].OwnedTiles.Sum(y => y.GetDefensiveness().Score)); //tile defensiveness surplus
            _variables.Add("lbaS", x => x.Players[_indexOfSelf].GetAmount(ResourceType.Labor)); //living base allowance
            // Adds the player's rate slider value for each item key the rival buys. The next line
            // does the same for items the rival sells.
            _variables.Add("rlBS", x => x.City.Rival.RivalBuysItems.Keys.Sum(y => x.Players[_indexOfSelf].ExchangeRates.RateSlider(y))); //rival buy sum
            _variables.Add("rlSS", x => x.City.Rival.RivalSellItems.Keys.Sum(y => x.Players[_indexOfSelf].ExchangeRates.RateSlider(y))); //rival sell sum
            _variables.Add("rp1S", x => x.Players[_indexOfSelf].ExchangeRates.Prestige(ExchangeType.Exchange)); //prestige per ducats
            _variables.Add("rp2S", x => x.Players[_indexOfSelf].ExchangeRates.Prestige(ExchangeType.Bazaar)); //buy sell prestige per ducats
            // These five readings call _manager.Rules, so they work only after Simulate has
            // created the manager.
            _variables.Add("dptP", x => _manager.Rules.GetGoldPerTurn(x, x.Players[_indexOfSelf])); //ducats per turn
            _variables.Add("rptP", x => _manager.Rules.GetResourcesPerTurn(x, x.Players[_indexOfSelf])); //resources per turn
            _variables.Add("gdptP", x => _manager.Rules.GetGoodsPerTurn(x, x.Players[_indexOfSelf])); //goods per turn
            _variables.Add("pptP", x => _manager.Rules.GetPrestigePerTurn(x, x.Players[_indexOfSelf])); //prestige per turn
            _variables.Add("infptP", x => _manager.Rules.GetInfluencePerTurn(x, x.Players[_indexOfSelf])); //influence per turn
        }

        /// <summary>
        /// Throws KeyNotFoundException for a name not registered in the constructor.
        /// </summary>
        public float GetVariable(IGameState state, string name)
        {
            return _variables[name](InputData ?? _manager.GameState);
        }

        public void Simulate(IGeneticSequence<IGameState, float> input, object data)
        {
            var stopwatch = new Stopwatch();
            stopwatch.Start();
            
            // The manager must exist first, because SetupGame passes it to both AIs and calls its
            // SetupGame.
            _manager = _gmFactory.Create(input, this);

            //setup
            SetupGame(input);
            // Runs after SetupGame because it writes into the game state's history that SetupGame
            // gives to the manager.
            TraverseAndSaveAlgorithm(input);
            //index player
            _indexOfSelf = _manager.GameState.Players.FindIndex(x => x.Name == name);
            //simulate
            while (!_manager.GameOver)
            {
                // Nothing here caps the loop; it ends only when the manager reports GameOver.
                _manager.TakeAction();
            }

            stopwatch.Stop();

            var ourprestige = _manager.GameState.City.Prestige;
            var rivalprestige = _manager.GameState.City.Rival.Prestige;

            //find our influence and the highest influence among the other players
            int aiScore = Int32.MinValue;
            // The rival score starts at Int32.MinValue so any other player's influence replaces
            // it. ourscore stays 0 if no player matches the name.
            int ourscore = 0;
            foreach (PlayerState p in _manager.GameState.Players)
            {
                if (p.Name == name)
                    ourscore = p.influence;
                else if (p.influence > aiScore)
                    aiScore = p.influence;
            }

            // data must be a SimData<float>; otherwise d is null and the next line throws.
            var d = data as SimData<float>;
            
            Result = CalculateFitness(d.Generation, ourprestige, rivalprestige, ourscore, aiScore, d.FitnessResults);
            Fitness = ourprestige;
            // The history ends with the current target, the elapsed time and a summary line.
            _manager.GameState.History.Add(new HistoryItem($"Pressure:{_prestige}"));
            _manager.GameState.History.Add(new HistoryItem($"{stopwatch.Elapsed}"));
            _manager.GameState.History.Finish(new HistoryItem($"Prestige: {ourprestige}, AltAI:{ourscore}, GreedyAI:{aiScore}, Fitness: {Result}"));
        }

        /// <summary>
        /// RevalidateFitness runs first, so a target raised by this call already applies. Example
        /// with target 20: prestige 25, influence 30 against 18 gives 250 + 12 = 262. Prestige 15
        /// with the same influence gives 150 - 10000 + 12 = -9838.
        /// </summary>
        private float CalculateFitness(int generation, int ourprestige, int rivalprestige, int ourInfluence, int rivalInfluence, List<float> fitnessPreviousGen)
        {
            if (fitnessPreviousGen.Count > 0) //false at start
                RevalidateFitness(generation, fitnessPreviousGen);

            int prestigeMultiplier = 10;
            int belowTargetPenalty = 10000;

            int fit = ourprestige * prestigeMultiplier;

            if (ourprestige < _prestige)
                fit -= belowTargetPenalty;

            fit += ourInfluence - rivalInfluence;

            return fit;
        }

        /// <summary>
        /// Under the lock, and only for a generation newer than the last raise, this scans last
        /// generation's values. A value above twice the target stops the scan, and values seen
        /// before it that exceed the target are counted. The target rises by 5 if such a value was
        /// found or more than 20% exceeded it. With target 20, [30, 10, 50] raises it to 25 at the
        /// third entry. [30, 10, 10, 10, 10] gives exactly 0.2, so nothing changes.
        /// </summary>
        private void RevalidateFitness(int generation, List<float> fitnessPreviousGen)
        {
            lock (_lock)
            {
                if (_generation < generation)
                {
                    int targetPrestige = _prestige;
                    int countMoreThanTargetPrestige = 0;
                    bool isThereFittestSim = false;
                    float fittest = 0;

                    for (int i = 0; i < fitnessPreviousGen.Count; i++)
                    {
                        if (fitnessPreviousGen[i] > 2 * targetPrestige)
                        {
                            fittest = fitnessPreviousGen[i];
                            isThereFittestSim = true;
                            break;
                        }

                        if (fitnessPreviousGen[i] > targetPrestige)
                            countMoreThanTargetPrestige++;
                    }

                    // Count is non-zero here, because CalculateFitness calls this only for a
                    // non-empty list.
                    float percentageMoreThanTargetPrestige = (float) countMoreThanTargetPrestige/
                                                             fitnessPreviousGen.Count;

                    if (isThereFittestSim || percentageMoreThanTargetPrestige > 0.2f)
                    {
                        // Recorded only when the target rises, so one generation can raise it at
                        // most once, while generations without a raise keep rechecking.
                        _generation = generation;
                        _prestige += 5;
                        Console.WriteLine(
                            $"Increasing target prestige pressure to {_prestige}, with {fittest} and {countMoreThanTargetPrestige} ");

                        PrestigeIncremented(this, new PrestigeEventArgs(_prestige, _logPath));
                    }
                }
            }
        }

        public List<string> Variables() => _variables.Keys.ToList();

        public static void UpdateRun(int run) => _run = run;
        /// <summary>
        /// Ignores values at or below the current target.
        /// </summary>
        public static void UpdatePrestige(int newValue)
        {
            if (newValue > _prestige)
                _prestige = newValue;
        }

        /// <summary>
        /// Builds a fresh game: turn 1, phase 0, city prestige 0, rival Rome and two players, on a
        /// board from the factory. The factory's seed goes into the history.
        /// </summary>
        private void SetupGame(IGeneticSequence<IGameState, float> input)
        {
            var gameState = new GameState(_logPath, true, null);
            gameState.CurrentTurn = 1;
            gameState.CurrentPhase = 0;
            gameState.City = new CityManager();
            gameState.City.ResetPrestige(0);

            gameState.City.SetRival(Rival.Rome);
            gameState.NumberOfPlayers = 2;
            gameState.Players = new List<PlayerState>();

            (int, HexStore <Vector3, ITile>) setup = _factory.SetupBoard();
            gameState.GameTiles = setup.Item2;
            
            gameState.History.Add(new HistoryItem(Guid.NewGuid(), $"Board Seed: {setup.Item1}", DateTime.Now));
            gameState.History.Add(new HistoryItem(Guid.NewGuid(), DateTime.Now.ToLongTimeString() ?? "", DateTime.Now));
            
            // GreedyAI is keyed 0 and AltAI 1, matching the order of the AI list passed to the
            // manager below.
            var playerDetails = new Dictionary<int, TransportTypes.PlayerDetails>()
            {
                {0, new TransportTypes.PlayerDetails() { UseAi = true, Id = Guid.NewGuid(), Name = "GreedyAI" } },
                {1, new TransportTypes.PlayerDetails() { UseAi = true, Id = Guid.NewGuid(), Name = "AltAI" } },
            };
            // AltAI2 gets the genetic sequence and this simulator as its model data, so its
            // terminators read values through GetVariable.
            var ai = new AIBox() { ai3 = new AltAI2(null, input, this, true, _manager) };
            var ai2 = new AIBox() { ai3 = new GreedyAI(_manager, null, false) };
            
            _manager.SetupGame(playerDetails, gameState, new List<AIBox>() { ai2, ai });
        }

        private void TraverseAndSaveAlgorithm(IGeneticSequence<IGameState, float> input)
        {
            _manager.GameState.History.Add(new HistoryItem(ExportAlgorithm(input)));
        }

        /// <summary>
        /// Lists nodes in pre-order, node then left then right, joined by semicolons. An inner node
        /// a with leaves b and c gives "O:a;T:b;T:c".
        /// </summary>
        public string ExportAlgorithm(IGeneticSequence<IGameState, float> input)
        {
            var list = new List<string>();

            Traverse(input, ref list);
            return string.Join(";", list);
        }

        private void Traverse(IGeneticSequence<IGameState, float> input, ref List<string> sequence)
        {
            // A terminator ends the recursion whatever children it holds. Null children of inner
            // nodes are skipped.
            if (input.SequenceType == SequenceType.Terminator)
            {
                sequence.Add("T:" + input.Name());
                return;
            }

            sequence.Add("O:" + input.Name());
            if (input.Left != null)
                Traverse(input.Left, ref sequence);
            if (input.Right != null)
                Traverse(input.Right, ref sequence);
        }
    }
}
