/*
 * Evolves a population of expression-tree algorithms by repeating a cycle of parallel simulation,
 * ranking by the supplied comparer, an acceptance check against an optional threshold simulation,
 * and adaptation into a new population. Train drives the cycle, and Initialise must fill the
 * participant list first, because Train reads the first and last participant after ranking. Rank
 * sorts the shared participant list in place and records summary fitness values that Adapt later
 * reads, so Rank has to run before Adapt. Adapt builds the next population in four concurrent
 * tasks (survivors, crossover offspring, mutants and random injections) that all write into one
 * shared collection, then tops it up to PopulationSize.
 */
using DalnoLix.AI.AltAI;
using DalnoLix.AI.Genetics.Contracts;
using RulesLibrary.Contracts;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

/* 
 * Steps per cycle: 
 * Simulate all, rank all, test validity, adapt. 
 */

namespace DalnoLix.AI.Genetics
{
    /* 
     * The tournament class is the part of the infrastructure that evolves the best genetic solutions.
     * It takes an int MaxGenerations, and a list of all participants that need to be evolved.
     * It adapts the list of participants over MaxGenerations generations, or until an acceptable solution is found.
     * The tournament does not choose the operators and commands that are available to the participants.
     * It also has absolutely no clue on what it is optimizing, this is all determined by the fitness function provided.
     * As a result, it is possible to use this infrastructure for many different solutions.
     */
    public class Tournament<T, TF, TR>
    {
        /// <summary>
        /// Target number of participants; Initialise fills up to it and Adapt derives its 10%, 60%,
        /// 15% and 15% quotas from it.
        /// </summary>
        public int PopulationSize { get; set; }
        /// <summary>
        /// Called once per random tree to pick the depth passed to GenerateRandom.
        /// </summary>
        public Func<int> DepthGenerator { get; set; }
        /// <summary>
        /// Kept sorted by _comparer after Rank, so index 0 is what GetWinners and Validate treat as
        /// the best participant.
        /// </summary>
        private List<ITournamentData<T, TF, TR>> _participants;
        private IRandomFactory _randomFactory;
        private ITournamentDataFactory<T, TF, TR> _datafactory;
        private ISimulationFactory<T, TF, TR> _simulationFactory;
        public readonly int MaxGenerations;
        private IComparer<ITournamentData<T, TF, TR>> _comparer;
        /// <summary>
        /// Used only by the mutation step; the crossover step builds its own generator from
        /// _randomFactory.
        /// </summary>
        private IRandom _random;
        private readonly ISimulation<T, TF, TR> _acceptable;
        private readonly IGeneProvider<T, TF> _geneProvider;
        private readonly IExpressionParser _parser;
        public int GenerationCount { get; set; } = 0;
        private readonly IDataAnalysis<T, TF, TR> _analyser;
        private readonly IDataAnalysisFactory _analysisFactory;

        /// <summary>
        /// Copied into each new overseer as its MutationChance, and also used as the
        /// per-participant threshold in the mutation step of Adapt.
        /// </summary>
        public double MutationProbability { get; set; } = 0.05;

        public double CrossoverProbability { get; set; } = 0.5;

        /// <summary>
        /// Cleared whenever results or the participant list change, so Rank re-sorts only after a
        /// new simulation or a new population.
        /// </summary>
        private bool _ranked = false;
        /// <summary>
        /// One entry per sorting Rank: the sum of the first 15 non-NaN results in ranked order;
        /// Adapt reads only the latest entry.
        /// </summary>
        List<float> fitness = new List<float>();
        /// <summary>
        /// One entry per sorting Rank: the smallest non-NaN result, or negative infinity when every
        /// result is NaN.
        /// </summary>
        List<float> minfitness = new List<float>();
        private Stopwatch simWatch = new Stopwatch();
        private Stopwatch adaptWatch = new Stopwatch();
        private Stopwatch rankWatch = new Stopwatch();
        private Stopwatch analyseWatch = new Stopwatch();

        private Stopwatch task1Watch = new Stopwatch();
        private Stopwatch task2Watch = new Stopwatch();
        private Stopwatch task3Watch = new Stopwatch();
        private Stopwatch task4Watch = new Stopwatch();
        private Stopwatch postWatch = new Stopwatch();
        /// <summary>
        /// Fitness values of the last simulated generation in participant order, handed to the next
        /// simulation through SimData.
        /// </summary>
        private List<float> _previousResults = new List<float>();

        /// <summary>
        /// Per-generation durations in milliseconds; the stopwatches are reset at the end of each
        /// Train iteration, so each entry covers one generation.
        /// </summary>
        private List<long> SimTimes = new List<long>();
        private List<long> RankTimes = new List<long>();
        private List<long> AdaptTimes = new List<long>();
        private List<long> AnalyseTimes = new List<long>();


        private HashSet<string> testedFunctions = new HashSet<string>();


        /// <summary>
        /// Per-Adapt totals in milliseconds, gathered from the crossover task's own stopwatches.
        /// </summary>
        private List<long> adapt_analysis_times = new List<long>();
        private List<long> adapt_selection_times = new List<long>();
        private List<long> adapt_crossover_times = new List<long>();


        public Tournament(int size, IRandomFactory randomFactory, Func<int> depth,
            ITournamentDataFactory<T, TF, TR> datafactory, ISimulationFactory<T, TF, TR> simulationFactory,
            int maxGenerations, IComparer<ITournamentData<T, TF, TR>> comparer,
            ISimulation<T, TF, TR> acceptable, IGeneProvider<T, TF> geneProvider, IExpressionParser parser,
            IDataAnalysis<T, TF, TR> analyser, IDataAnalysisFactory analysisFactory)
        {
            _parser = parser;
            _analyser = analyser;
            _analysisFactory = analysisFactory;
            _geneProvider = geneProvider;
            _acceptable = acceptable;
            _comparer = comparer;
            _simulationFactory = simulationFactory;
            MaxGenerations = maxGenerations;
            _datafactory = datafactory;
            PopulationSize = size;
            _randomFactory = randomFactory;
            DepthGenerator = depth;
            _participants = new List<ITournamentData<T, TF, TR>>();
            _random = _randomFactory.Create();
        }

        /// <summary>
        /// Rank only sorts when the list changed since the last sort; a count larger than the
        /// population returns every participant.
        /// </summary>
        public List<ITournamentData<T, TF, TR>> GetWinners(int count)
        {
            Rank();
            return _participants.Take(count).ToList();
        }

        /// <summary>
        /// Runs every participant's simulation on its root tree, at most eight at a time, then
        /// snapshots their fitness values and advances the generation counter.
        /// </summary>
        public void SimulateGeneration()
        {
            _ranked = false;
            // The same _previousResults list object is handed over, so simulations are given the
            // prior generation's fitness; Parallel.ForEach blocks until all are done, which is why
            // the Clear below cannot run while they still use it.
            var data = new SimData<float>() { Generation = GenerationCount, FitnessResults = _previousResults };
            var pOptions = new ParallelOptions()
            {
                MaxDegreeOfParallelism = 8
            };
            Parallel.ForEach(_participants, pOptions, x =>
            {
                x.Simulation.Simulate(x.Algorithm.Root, data);
            });

            _previousResults.Clear();

            foreach (var part in _participants)
                _previousResults.Add(part.Simulation.Fitness);

            // Incremented after simulation, so during the following Rank, Analyse and Adapt the
            // counter already names the next generation; Train passes GenerationCount - 1 to
            // Analyse for that reason.
            GenerationCount++;
            Console.WriteLine(GenerationCount);

        }

        /// <summary>
        /// Repeats simulate, rank, analyse, validate and adapt until MaxGenerations simulations
        /// have run or Validate reports an acceptable best.
        /// </summary>
        public void Train()
        {
            while (GenerationCount < MaxGenerations)
            {
                simWatch.Start();
                SimulateGeneration();
                simWatch.Stop();

                SimTimes.Add(simWatch.ElapsedMilliseconds);


                rankWatch.Start();
                Rank();
                // First and Last throw on an empty list, so the population must be initialised
                // before training.
                Console.WriteLine($"{_participants.First().Simulation.Result} to {_participants.Last().Simulation.Result}");
                rankWatch.Stop();
                RankTimes.Add(rankWatch.ElapsedMilliseconds);

                analyseWatch.Start();
                // Analysis is optional; with a null analyser the step only records a near-zero
                // time.
                _analyser?.Analyse(_participants, GenerationCount - 1);
                analyseWatch.Stop();

                AnalyseTimes.Add(analyseWatch.ElapsedMilliseconds);

                // Breaking here skips Adapt, so the ranked population that met the threshold stays
                // in place for GetWinners.
                if (Validate().acceptable)
                    break;


                adaptWatch.Start();
                // After the last permitted simulation the population is not replaced, keeping the
                // final ranked results readable.
                if (GenerationCount < MaxGenerations)
                    Adapt();
                adaptWatch.Stop();

                AdaptTimes.Add(adaptWatch.ElapsedMilliseconds);

                simWatch.Reset();
                rankWatch.Reset();
                adaptWatch.Reset();
                analyseWatch.Reset();




            }
        }

        /// <summary>
        /// Sorts by the supplied comparer and records two summary values from Result, which is
        /// turned into a float by parsing its string form; a TR whose text is not a float makes
        /// float.Parse throw.
        /// </summary>
        public void Rank()
        {
            if (!_ranked)
            {
                _participants.Sort(_comparer);


                // Example: ranked results 3, NaN, 5 give 3 + 5 = 8, because NaN entries are
                // dropped before the first 15 are taken.
                fitness.Add(_participants.Where(x => !float.IsNaN(float.Parse(x.Simulation.Result.ToString()))).Take(15).Sum(x => float.Parse(x.Simulation.Result.ToString())));
                var valid = _participants.Where(x => !float.IsNaN(float.Parse(x.Simulation.Result.ToString()))).ToList();
                if (valid.Count != 0)
                    minfitness.Add(valid.Min(x => float.Parse(x.Simulation.Result.ToString())));
                else
                    minfitness.Add(float.NegativeInfinity);

                _ranked = true;
            }
        }


        /// <summary>
        /// The ref parameter lets the factory-created object be filled in place; Parents is left
        /// untouched when no parent list is given.
        /// </summary>
        private void PopulateAnalysisData(ref IAlgorithmAnalysisData analysisData, Guid id, CreationType origin, string function, List<Guid> parents = null)
        {
            analysisData.ID = id;
            analysisData.Origin = origin;
            analysisData.Function = function;
            if (parents != null)
                analysisData.Parents = parents;
        }









        /// <summary>
        /// Builds the next population from the current ranked list, and needs a prior Rank because
        /// crossover reads fitness.Last(), which throws on an empty list. For PopulationSize 100
        /// the quotas are 10 kept, 60 crossover children, 15 mutants and 15 injections, and any
        /// shortfall is filled with random trees afterwards.
        /// </summary>
        public void Adapt()
        {
            // generate contestants
            AdaptCollection collections = new AdaptCollection();
            // Alias, not a copy; every task reads the ranked list, which stays in place until the
            // new list is assigned at the end.
            var openList = _participants;
            ConcurrentDictionary<Guid, IAlgorithmAnalysisData> adjustments = new ConcurrentDictionary<Guid, IAlgorithmAnalysisData>();



            task1Watch.Start();
            // Each task's continuation stops its stopwatch and calls GetResult, which rethrows any
            // exception from the task so the final Task.WaitAll surfaces it.
            var firstTask = Task.Factory.StartNew(() =>
            {
                // keep the 10% best contestants
                int kept = 0;
                // Example: PopulationSize 25 gives 2.5, so the loop keeps indices 0, 1 and 2,
                // since the int count is compared against a float.
                float toKeep = (.1f * PopulationSize);
                while (kept < toKeep && kept < openList.Count)
                {
                    var item = openList[kept++];
                    // Reusable survivors keep their existing tournament data; the others re-enter
                    // as bare algorithms and get fresh data from CreateBulk at the end.
                    if (item.Simulation.CanReuse)
                        collections.FinalList.Add(item);
                    else
                        collections.NewOverseerList.Add(item.Algorithm);

                    if (_analyser != null)
                    {
                        IAlgorithmAnalysisData analysisData = _analysisFactory.Create();
                        PopulateAnalysisData(ref analysisData, item.Algorithm.ID, CreationType.Survived, _parser.Parse(item.Algorithm.Root.ToString()));

                        _analyser?.AddAnalysisAlgorithm(analysisData, GenerationCount);
                    }
                }
            }).ContinueWith(x => { task1Watch.Stop(); x.GetAwaiter().GetResult(); });

            var selectionTimes = 0L;
            var crossoverTimes = 0L;
            var analysisTimes = 0L;
            task2Watch.Start();
            var secondTask = Task.Factory.StartNew(() =>
            {
                Stopwatch selectionWatch = new Stopwatch();
                Stopwatch crossoverWatch = new Stopwatch();
                Stopwatch analysisWatch = new Stopwatch();
                // onto the pickle farm.
                int newCreations = 0;
                // Example: PopulationSize 25 gives 15; each pass adds two children, so the loop
                // stops at 16 unless the shared count reaches PopulationSize first.
                var toCreate = (0.6f * PopulationSize);
                var lastfitness = fitness.Last();
                selectionWatch.Start();
                // Only algorithms whose Count exceeds one are eligible as parents.
                var closedList = openList.Where(x => x.Algorithm.Count > 1).Select(y => new TournamentRandomizer<T, TF, TR>()
                {
                    Data = y,
                    Probability = () =>
                    {
                        // lastfitness is the sum of the top 15 results from the latest Rank.
                        // Example: a fitness of 2 against a sum of 20 gives 1 - 0.1 = 0.9; a zero
                        // sum, a NaN, or a fitness above the sum falls back to 0.1.
                        var chance = 1.0f - (y.Simulation.Fitness / lastfitness);
                        if (float.IsNaN(chance) || float.IsInfinity(chance) || chance < 0)
                            chance = 0.1f;
                        return chance;
                    }
                }).ToArray();
                selectionWatch.Stop();
                // Crossover needs at least two candidates; with one or none this task adds
                // nothing.
                if (closedList.Length <= 1)
                    return;

                WeightedChanceExecutor reusable;

                reusable = new WeightedChanceExecutor(
                    _randomFactory.Create(),
                    closedList.ToArray());

                // collections.Count() also includes items the other tasks add concurrently, so the
                // PopulationSize cap is shared across all four tasks.
                while (newCreations < toCreate && collections.Count() < PopulationSize)
                {
                    crossoverWatch.Start();
                    var high = reusable.Execute() as TournamentRandomizer<T, TF, TR>;
                    // The first pick is passed to the second draw, and the second parent is taken
                    // from that draw's result.
                    var low = (reusable.Execute(high) as TournamentRandomizer<T, TF, TR>).Data;
                    // Each crossover yields two children, and both are queued as new overseers;
                    // neither parent is added here.
                    var children = high.Data.Algorithm.Crossover(low.Algorithm);
                    collections.NewOverseerList.Add(children[0].Overseer);
                    collections.NewOverseerList.Add(children[1].Overseer);
                    newCreations += 2;
                    crossoverWatch.Stop();

                    // NOTE! The function here is the function of the child algorithm, not overseers that the children are derived from
                    // this means that we do not have fitness data for the child algorithm. 
                    if (_analyser != null)
                    {

                        analysisWatch.Start();
                        var firstChildFunction = _parser.Parse(children[0].Overseer.Root.ToString());
                        var secondChildFunction = _parser.Parse(children[1].Overseer.Root.ToString());
                        analysisWatch.Stop();

                        IAlgorithmAnalysisData child1Data = _analysisFactory.Create();
                        PopulateAnalysisData(ref child1Data, children[0].Overseer.ID, CreationType.Offspring, firstChildFunction, new List<Guid> { high.Data.Algorithm.ID, low.Algorithm.ID });

                        IAlgorithmAnalysisData child2Data = _analysisFactory.Create();
                        PopulateAnalysisData(ref child2Data, children[1].Overseer.ID, CreationType.Offspring, secondChildFunction, new List<Guid> { high.Data.Algorithm.ID, low.Algorithm.ID });

                        _analyser.AddAnalysisAlgorithm(child1Data, GenerationCount);
                        _analyser.AddAnalysisAlgorithm(child2Data, GenerationCount);

                    }
                }

                // The totals are captured locals written on the task thread and read on the
                // calling thread after WaitAll.
                Interlocked.Add(ref analysisTimes, analysisWatch.ElapsedMilliseconds);
                Interlocked.Add(ref crossoverTimes, crossoverWatch.ElapsedMilliseconds);
                Interlocked.Add(ref selectionTimes, selectionWatch.ElapsedMilliseconds);
            }).ContinueWith(x => { task2Watch.Stop(); x.GetAwaiter().GetResult(); });

            task3Watch.Start();
            var thirdTask = Task.Factory.StartNew(() =>
            {
                // mutate some
                int mutated = 0;
                const float MUTATIONRATE = 0.15f; // 15 %
                float toMutate = (MUTATIONRATE * PopulationSize);
                var mutationList = openList.Select(y => new TournamentRandomizer<T, TF, TR>()
                {
                    Data = y,
                    Probability = () => (float)MutationProbability
                }).ToArray();

                if (mutationList.Length <= 1)
                    return;
                foreach (var item in mutationList)
                {
                    // Walks the ranked list from the best down, so mutants come from the top
                    // participants first.
                    if (mutated >= toMutate || collections.Count() >= PopulationSize) break;
                    var cube = _random.Next();
                    // A participant is mutated only when its random draw falls below
                    // MutationProbability, so fewer than the 15% quota may be produced.
                    if (cube < MutationProbability)
                    {
                        IOverseer<T, TF> clone = item.Data.Algorithm.FullClone();
                        clone.Mutate();


                        if (_analyser != null && _analysisFactory != null)
                        {
                            IAlgorithmAnalysisData childData = _analysisFactory.Create();
                            PopulateAnalysisData(ref childData, clone.ID, CreationType.Mutated, _parser.Parse(clone.Root.ToString()), new List<Guid> { item.Data.Algorithm.ID });

                            _analyser.AddAnalysisAlgorithm(childData, GenerationCount);
                        }

                        collections.NewOverseerList.Add(clone);
                        mutated++;
                    }
                }
            }).ContinueWith(x => { task3Watch.Stop(); x.GetAwaiter().GetResult(); });


            task4Watch.Start();
            // Shared by the injection task and the fill step: builds a random tree, queues it and
            // records it as Injected.
            Action injectionTask = () =>
            {
                IOverseer<T, TF> injected = CreateOverseerWithAlgorithm();

                collections.NewOverseerList.Add(injected);

                if (_analyser != null && _analysisFactory != null)
                {
                    IAlgorithmAnalysisData childData = _analysisFactory.Create();
                    PopulateAnalysisData(ref childData, injected.ID, CreationType.Injected, _parser.Parse(injected.Root.ToString()));

                    _analyser.AddAnalysisAlgorithm(childData, GenerationCount);
                }
            };

            var fourthTask = Task.Factory.StartNew(() =>
            {
                int injected = 0;
                const float RANDOMINSERTIONRATE = 0.15f; // 15%
                float toInsert = (RANDOMINSERTIONRATE * PopulationSize);
                List<Task> childTasks = new List<Task>();
                while (injected < toInsert && collections.Count() < PopulationSize)
                {
                    childTasks.Add(Task.Factory.StartNew(injectionTask));
                    injected++;
                }

                // Waits up to five seconds for the injections; this overload returns false on
                // timeout rather than throwing.
                Task.WaitAll(childTasks.ToArray(), 5000);
            }).ContinueWith(x => { task4Watch.Stop(); x.GetAwaiter().GetResult(); });

            // All four tasks run concurrently; this join must finish before the collection is
            // counted for the fill step.
            Task.WaitAll(firstTask, secondTask, thirdTask, fourthTask);


            adapt_analysis_times.Add(analysisTimes);
            adapt_crossover_times.Add(crossoverTimes);
            adapt_selection_times.Add(selectionTimes);

            postWatch.Start();

            List<Task> fillTasks = new List<Task>();
            // If the tasks together produced PopulationSize or more items, missing is zero or
            // negative and no fill runs.
            var missing = PopulationSize - collections.Count();
            for (var i = missing; i > 0; i--)
            {

                fillTasks.Add(Task.Factory.StartNew(injectionTask));
            }
            Task.WaitAll(fillTasks.ToArray());

            postWatch.Stop();

            // Collect is given the new overseers before CreateBulk wraps each one with tournament
            // data from the simulation factory; survivors with reusable simulations are appended
            // after them.
            _simulationFactory.Collect(collections.NewOverseerList);
            var nextParticipants = _datafactory.CreateBulk(collections.NewOverseerList, _simulationFactory);
            nextParticipants.AddRange(collections.FinalList);
            _participants = nextParticipants;
            // The new list is unsorted and unsimulated, so the next Rank must re-sort it.
            _ranked = false;

            task1Watch.Reset();
            task2Watch.Reset();
            task3Watch.Reset();
            task4Watch.Reset();
            postWatch.Reset();

        }






        /// <summary>
        /// Loads overseers from "O:name;T:name" strings, dropping any that fail to parse, then adds
        /// random trees until PopulationSize is reached; if there are more strings than
        /// PopulationSize, all parsed ones are kept.
        /// </summary>
        public void Initialise(int generation, List<string> algorithms)
        {
            List<IOverseer<T, TF>> overseers = new List<IOverseer<T, TF>>();

            foreach (string algorithm in algorithms)
            {
                IOverseer<T, TF> created = CreateOverseerFromAlgorithm(algorithm);
                if (created != null)
                    overseers.Add(created);
            }

            while (overseers.Count < PopulationSize) // if there aren't enough algorithms loaded from the file, fill with random functions
            {
                overseers.Add(CreateOverseerWithAlgorithm());
            }


            _simulationFactory.Collect(overseers);
            _participants = _datafactory.CreateBulk(overseers, _simulationFactory);
            _ranked = false;
        }

        /// <summary>
        /// Fills the population entirely with random trees; this or the other overload must run
        /// before Train.
        /// </summary>
        public void Initialise()
        {
            List<IOverseer<T, TF>> overseers = new List<IOverseer<T, TF>>();
            while (overseers.Count < PopulationSize)
            {
                overseers.Add(CreateOverseerWithAlgorithm());
            }

            _simulationFactory.Collect(overseers);
            _participants = _datafactory.CreateBulk(overseers, _simulationFactory);
            _ranked = false;
        }

        /// <summary>
        /// Builds an overseer with the gene provider's operators and terminators, where the
        /// terminators come from a simulation created for this overseer, then grows a random tree
        /// of the depth DepthGenerator returns.
        /// </summary>
        private IOverseer<T, TF> CreateOverseerWithAlgorithm()
        {
            var overseer = new Overseer<T, TF>(_randomFactory);
            overseer.MutationChance = MutationProbability;
            overseer.CrossoverChance = CrossoverProbability;
            overseer.AddOperator(_geneProvider.GetOperators().ToArray());
            overseer.AddTerminator(_geneProvider.GetTerminators(_simulationFactory.Create(overseer)).ToArray());
            overseer.GenerateRandom(DepthGenerator(), 1);
            return overseer;
        }

        /// <summary>
        /// Same setup as CreateOverseerWithAlgorithm, but the tree is parsed from the string
        /// instead of generated; returns null when a name is unknown or the string is malformed.
        /// </summary>
        private IOverseer<T, TF> CreateOverseerFromAlgorithm(String algorithm)
        {
            var overseer = new Overseer<T, TF>(_randomFactory);
            overseer.MutationChance = MutationProbability;
            overseer.CrossoverChance = CrossoverProbability;
            overseer.AddOperator(_geneProvider.GetOperators().ToArray());
            overseer.AddTerminator(_geneProvider.GetTerminators(_simulationFactory.Create(overseer)).ToArray());

            // Example: "O:add;T:x;T:y" splits into three tokens; a trailing semicolon adds an
            // empty token that the parser rejects with ArgumentOutOfRangeException.
            string[] seqOperations = algorithm.Split(';');

            try
            {
                return ImportSequenceLoop(overseer, seqOperations) ? overseer : null;
            }
            catch (Exception ex) when (ex is ArgumentOutOfRangeException || ex is IndexOutOfRangeException || ex is InvalidOperationException)
            {
                return null;
            }
        }

        /// <summary>
        /// Reads tokens in prefix order without recursion: each operator becomes the node that
        /// later children attach to, and after each terminator the loop climbs while the current
        /// node has both children. Example "O:add;T:x;T:y": add is the root, x becomes Left, y
        /// becomes Right, then add is full so the current node moves to its parent, null. Reaching
        /// the end returns true whether or not every operator received both children.
        /// </summary>
        public bool ImportSequenceLoop(Overseer<T, TF> overseer, string[] algorithm)
        {
            // Attaches y as the first free child of x; a null x means y is the root, created with
            // no parent.
            Action<IGeneticSequence<T, TF>, IGeneticSequence<T, TF>> add = (x, y) =>
                  {
                      if (x != null)
                      {
                          if (x.Left == null)
                              x.Left = y;
                          else if (x.Right == null)
                              x.Right = y;
                          else
                              throw new InvalidOperationException("Both parent sequences full but we're trying to add a child sequence");
                      }
                  };


            int processingIndex = 0;
            IGeneticSequence<T, TF> parentSequence = null;

            while (processingIndex < algorithm.Length)
            {

                string[] splits = algorithm[processingIndex++].Split(':');
                if (splits[0] == "T")
                {
                    var terminator = overseer.GetTerminator(splits[1]);
                    if (terminator == null)
                        return false;

                    var tseq = new GeneticSequence<T, TF>(overseer, parentSequence, terminator);
                    add(parentSequence, tseq);

                    while (true)
                    {
                        // Climbing makes the next token attach to the nearest ancestor with a free
                        // slot. Example "O:add;O:mul;T:a;T:b;T:c": b fills mul, the climb returns
                        // to add, and c becomes add's Right.
                        if (parentSequence != null && parentSequence.Left != null && parentSequence.Right != null)
                            parentSequence = parentSequence.Parent;
                        else break;
                    }
                }
                else if (splits[0] == "O")
                {
                    var op = overseer.GetOperator(splits[1]);
                    if (op == null)
                        return false;

                    var newSequence = new GeneticSequence<T, TF>(overseer, parentSequence, op);
                    add(parentSequence, newSequence);
                    parentSequence = newSequence;
                }
                else
                    throw new ArgumentOutOfRangeException("Unexpected details. Read " + splits[0] + ", but expected T or O");
            }

            return true;
        }

        /// <summary>
        /// Recursive form of the same prefix parse, with processingIndex shared by ref across
        /// calls. After an operator it recurses with that operator as the parent; after a
        /// terminator it recurses with the same parent and does not climb.
        /// </summary>
        public bool ImportSequence(Overseer<T, TF> overseer, ref IGeneticSequence<T, TF> parentSequence,
            ref int processingIndex, String[] algorithm)
        {
            Action<IGeneticSequence<T, TF>, IGeneticSequence<T, TF>> add = (x, y) =>
            {
                if (x != null)
                {
                    if (x.Left == null)
                        x.Left = y;
                    else if (x.Right == null)
                        x.Right = y;
                    else
                        throw new InvalidOperationException("Both parent sequences full but we're trying to add a child sequence");
                }
            };


            // no more splits
            if (processingIndex >= algorithm.Length)
                return true;


            string[] splits = algorithm[processingIndex++].Split(':');
            if (splits[0] == "T")
            {
                var terminator = overseer.GetTerminator(splits[1]);
                if (terminator == null)
                    return false;
                var tseq = new GeneticSequence<T, TF>(overseer, parentSequence, terminator);
                add(parentSequence, tseq);
                return ImportSequence(overseer, ref parentSequence, ref processingIndex, algorithm);
            }

            if (splits[0] == "O")
            {
                var op = overseer.GetOperator(splits[1]);
                if (op == null)
                    return false;
                IGeneticSequence<T, TF> seq = new GeneticSequence<T, TF>(overseer, parentSequence, op);
                add(parentSequence, seq);
                return ImportSequence(overseer, ref seq, ref processingIndex, algorithm);
            }

            throw new ArgumentOutOfRangeException("Unexpected details. Read " + splits[0] + ", but expected T or O");
        }


        /// <summary>
        /// Compares the current best against the optional threshold simulation and returns both
        /// results.
        /// </summary>
        public (bool acceptable, TR expected, TR actual) Validate()
        {
            Rank();
            // With no threshold, training never stops early and the third value is TR's default.
            if (_acceptable == null)
                return (false, _participants[0].Simulation.Result, default);

            // The acceptable simulation is wrapped as tournament data so the comparer can rank it
            // against the current best. Any result from Compare that is not positive counts as acceptable,
            // so a tie with the threshold also stops training.
            var isAcceptable = _comparer.Compare(_participants[0], _datafactory.Create(null, _acceptable)) <= 0;
            return (isAcceptable, _participants[0].Simulation.Result, _acceptable.Result);


        }

        /// <summary>
        /// Shared output of Adapt's four tasks: survivors whose simulations can be reused, and new
        /// overseers that still need tournament data.
        /// </summary>
        private class AdaptCollection
        {
            /// <summary>
            /// Counts survivors plus new overseers; every task's cap and the fill step use this
            /// total.
            /// </summary>
            public int Count()
            {
                lock (_lock)
                {
                    return FinalList.Count + NewOverseerList.Count();
                }
            }


            public List<ITournamentData<T, TF, TR>> FinalList = new List<ITournamentData<T, TF, TR>>();
            public ConcurrentBag<IOverseer<T, TF>> NewOverseerList = new ConcurrentBag<IOverseer<T, TF>>();
            private object _lock = new object();
        }

    }
}
