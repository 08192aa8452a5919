/*
 * Hands out one DalnoLixSimulator per call to Create and decides where each one logs. RunFolder
 * picks a run name from the number of folders already in the logs directory. GetFolderName builds
 * and creates that run's folder for the current generation. Collect starts a new generation: it
 * replaces the stored participants, advances the generation counter, creates the next generation
 * folder and restarts simulation numbering, so simulators log to log_1, log_2 and so on inside
 * their generation's folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DalnoLix.AI.Genetics;
using DalnoLix.AI.Genetics.Contracts;
using RulesLibrary.Contracts;
using RulesLibrary.Implementations;
using RulesLibrary.Implementations.AI;
using TransportTypes;

namespace DalnoLix.AI.AltAI
{
    public class DalnoLixSimulationFactory : ISimulationFactory<IGameState, float, float>
    {
        private IGameManagerFactory<IGameState, float, float> _managerFactory;
        private IGameBoardFactory _factory;

        private string runFolderName;
        private string folderName;

        /// <summary>
        /// With three folders already in the logs directory this returns Run_4. Every subfolder
        /// counts, whatever its name, and GetDirectories throws if the logs directory doesn't
        /// exist.
        /// </summary>
        public static string RunFolder()
        {
            var existing = Directory.GetDirectories("C:\\Users\\Demo User\\Desktop\\Logs\\");
            var runFolder = $"Run_{existing.Length + 1}";
            return runFolder;
        }

        private List<IOverseer<IGameState, float>> _currentGeneration = new List<IOverseer<IGameState, float>>();
        /// <summary>
        /// Starts at 0, so the constructor creates a Generation 0 folder and the first Collect
        /// moves to Generation 1.
        /// </summary>
        int genCount = 0;
        int simCount = 0;

        #region Thunks

        /// <summary>
        /// This constructor builds the manager and board factory from the delegates, sets up the
        /// run folder like the other constructor, and keeps the delegates.
        /// </summary>
        public DalnoLixSimulationFactory(Func<IGameManagerFactory<IGameState, float, float>> mf, 
            Func<IGameBoardFactory> mb)
            : this(mf(), mb())
        {
            _mf = mf;
            _mb = mb;
        }

        private Func<IGameManagerFactory<IGameState, float, float>> _mf;
        private Func<IGameBoardFactory> _mb;
        #endregion

        public DalnoLixSimulationFactory(
            IGameManagerFactory<IGameState, float, float> manager,
            IGameBoardFactory factory)
        {
            _managerFactory = manager;
            _factory = factory;
            // runFolderName must be set before GetFolderName, which builds the path from it.
            runFolderName = RunFolder();

            folderName = GetFolderName();

        }

        public void Collect(IEnumerable<IOverseer<IGameState, float>> participants)
        {
            _currentGeneration.Clear();
            _currentGeneration.AddRange(participants);
            // Incremented before GetFolderName so the new folder carries the new generation
            // number.
            genCount++;
            folderName = GetFolderName();
            simCount = 0;
        }

        private string GetFolderName()
        {
            // CreateDirectory also creates a missing run folder and does nothing when the folder
            // already exists.
            var folderName = $"C:\\Users\\Demo User\\Desktop\\Logs\\{runFolderName}\\Generation {genCount}";
            Directory.CreateDirectory(folderName);

            return folderName;
        }
        public ISimulation<IGameState, float, float> Create(IOverseer<IGameState, float> overseer)
        {
            // Bumped before use, so the first simulator of each generation logs to log_1.
            simCount++;
            // The name AltAI must equal the player name set up in DalnoLixSimulator.SetupGame,
            // because the simulator finds its own player by that name.
            return new DalnoLixSimulator(
                $"{folderName}/log_{simCount}",
                "AltAI",
                _managerFactory,
                _factory);
        }
    }
}
