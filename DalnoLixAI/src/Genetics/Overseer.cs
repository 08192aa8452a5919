/*
 * Holds one tree of genetic sequences, with operators as inner nodes and terminators as leaves,
 * and the rules for growing, crossing and mutating it. Every registered node is kept in a
 * dictionary keyed by its ID, and Root tracks the node that has no parent. GenerateRandom builds
 * trees. Crossover and Mutate pick nodes by a random walk (TraverseAndGather) and rewrite the tree
 * through ReplaceSequence. ReplaceSequence unregisters the old subtree and then links the
 * replacement to the old node's parent. The operator and terminator pools must be filled through
 * AddOperator and AddTerminator before any random generation or mutation.
 */
using DalnoLix.AI.Genetics.Contracts;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DalnoLix.AI.Genetics
{
    public class Overseer<T, TF> : IOverseer<T, TF>
    {
        private RulesLibrary.Contracts.IRandom _random;
        private RulesLibrary.Contracts.IRandomFactory _factory;

        public double MutationChance { get; set; } = 0.01;
        public double CrossoverChance { get; set; } = 0.01;

        List<Operator<T, TF>> _operators = new List<Operator<T, TF>>();
        List<Terminator<T, TF>> _terminators = new List<Terminator<T, TF>>();
        /// <summary>
        /// Registry of every node in the tree. Count, GetSequence and the traversal's stop test all
        /// read from it, so it must stay in step with the parent and child links.
        /// </summary>
        Dictionary<Guid, IGeneticSequence<T, TF>> _sequences = new Dictionary<Guid, IGeneticSequence<T, TF>>();

        public int Count { get => _sequences.Count; }

        public IGeneticSequence<T, TF> Root { get; private set; }
        public double IntermediateProbability { get; set; }
        public int Seed
        {
            get
            {
                // Returns int.MinValue when no factory was given and no random source exists.
                return _random?.Seed ?? int.MinValue;
            }
        }
        public Guid ID { get; }

        /// <summary>
        /// Picks terminators by weight, while operators are picked uniformly. It is fed in parallel
        /// with _terminators by AddTerminator.
        /// </summary>
        WeightedChanceExecutor _weightedTerminators;

        public Overseer(RulesLibrary.Contracts.IRandomFactory random, double interProb = 0.5)
        {
            _factory = random;
            _random = _factory?.Create();
            IntermediateProbability = interProb;
            ID = Guid.NewGuid();

            _weightedTerminators = new WeightedChanceExecutor(_random);
        }

        public Operator<T, TF> GetOperator(string name)
        {
            return _operators.FirstOrDefault(x => x.Name == name);
        }
        public Terminator<T, TF> GetTerminator(string name)
        {
            return _terminators.FirstOrDefault(x => x.Name == name);
        }
        public void AddOperator(params Operator<T, TF>[] op)
        {
            _operators.AddRange(op);
        }
        public void AddTerminator(params Terminator<T, TF>[] function)
        {
            foreach (var func in function)
            {
                _terminators.Add(func);
                _weightedTerminators.AddParameter(func);
            }
        }
        /// <summary>
        /// A node becomes a terminator only once minDepth has reached zero, and then either by
        /// chance or because maxDepth is zero. Otherwise it becomes an operator whose child
        /// builders recurse with both depths lowered by one and receive the new node as their
        /// parent. Example: (2, 1) always gives an operator root. Its children at (1, 0) are leaves
        /// with IntermediateProbability chance, and any grandchildren at (0, -1) are always leaves.
        /// </summary>
        public IGeneticSequence<T, TF> GenerateRandom(int maxDepth, int minDepth = 1, IGeneticSequence<T, TF> parent = null)
        {
            IGeneticSequence<T, TF> sequence;

            //intermediate or make termnator
            var prob = _random.Next();
            if (minDepth <= 0 && (prob <= IntermediateProbability || maxDepth == 0))
            {
                sequence = new GeneticSequence<T, TF>(this, parent, _weightedTerminators.Execute() as Terminator<T, TF>);
                return sequence;
            }

            Operator<T, TF> opr = GetRandomOperator();

            if (!opr.SingleOperand)
                sequence = new GeneticSequence<T, TF>(this, parent, opr, x => GenerateRandom(maxDepth - 1, minDepth - 1, x), x => GenerateRandom(maxDepth - 1, minDepth - 1, x));
            else
                sequence = new GeneticSequence<T, TF>(this, parent, opr, x => GenerateRandom(maxDepth - 1, minDepth - 1, x), null);

            return sequence;
        }

        Operator<T, TF> GetRandomOperator()
        {
            // Uniform pick from _operators, so at least one operator must have been added.
            int index = _random.Next(0, _operators.Count);
            return _operators[index];
        }

        public IOverseer<T, TF> Clone()
        {
            // The copy shares the factory and pools but gets no sequences. IntermediateProbability
            // takes the fixed 0.5 rather than this instance's value.
            Overseer<T, TF> newOverseer = new Overseer<T, TF>(_factory, 0.5);
            newOverseer.MutationChance = MutationChance;
            newOverseer.CrossoverChance = CrossoverChance;
            foreach (Terminator<T, TF> term in _terminators)
                newOverseer.AddTerminator(term);
            foreach (Operator<T, TF> opr in _operators)
                newOverseer.AddOperator(opr);

            return newOverseer;
        }

        public IOverseer<T, TF> FullClone()
        {
            IOverseer<T, TF> newOverseer = Clone();
            // Clones the whole tree into the new overseer with a null parent, so the copy sits at
            // root level there.
            Root.Clone(newOverseer, null);

            return newOverseer;
        }

        public void AddSequence(IGeneticSequence<T, TF> sequence)
        {
            if (sequence.Parent == null)
                Root = sequence;

            _sequences.Add(sequence.ID, sequence);
        }

        /// <summary>
        /// Works on clones of both trees, so neither parent overseer is changed. With
        /// ignoreChildren set, the gathered points never include a node inside another chosen
        /// node's subtree. Those points also never include a root, so each replacement goes through
        /// a parent link.
        /// </summary>
        public List<IGeneticSequence<T, TF>> Crossover(IOverseer<T, TF> partner)
        {
            IGeneticSequence<T, TF> clone = Root.Clone(this.Clone(), null);
            var crossoversOne = clone.Overseer.GetCrossoverPoints(true);

            IGeneticSequence<T, TF> cloneTwo = partner.Root.Clone(partner.Clone(), null);
            var crossoversTwo = cloneTwo.Overseer.GetCrossoverPoints(true);

            int indexOne = _random.Next(0, crossoversOne.Count);
            int indexTwo = _random.Next(0, crossoversTwo.Count);

            var firstClone = crossoversTwo[indexTwo].Clone(clone.Overseer, crossoversOne[indexOne].Parent);
            clone.Overseer.ReplaceSequence(crossoversOne[indexOne].ID, (x, y) => firstClone);

            // The node replaced above was only dropped from the registry and still holds its
            // subtree, so it can still be cloned into the second tree.
            var secondClone = crossoversOne[indexOne].Clone(cloneTwo.Overseer, crossoversTwo[indexTwo].Parent);
            cloneTwo.Overseer.ReplaceSequence(crossoversTwo[indexTwo].ID, (x, y) => secondClone);

            return new List<IGeneticSequence<T, TF>>() { clone, cloneTwo };
        }

        public IGeneticSequence<T, TF> GetSequence(int index)
        {
            // Out-of-range indexes give null. Otherwise the position follows the dictionary's
            // enumeration order.
            if (_sequences.Count <= index || index < 0)
                return null;

            return _sequences.ElementAt(index).Value;
        }

        public void Mutate()
        {
            NaiveMutate();
        }

        void OptimisedMutate()
        {

        }
        void NaiveMutate()
        {
            HashSet<Guid> visitedIDs = new HashSet<Guid>();

            List<IGeneticSequence<T, TF>> mutationPoints = new List<IGeneticSequence<T, TF>>();
            // The root may be chosen here and whole subtrees are walked, so a node and its
            // descendants can both be picked.
            TraverseAndGather(Root, false, MutationChance, ref mutationPoints, ref visitedIDs, true);

            if (mutationPoints.Count == 0)
                mutationPoints.Add(_sequences.ElementAt(_random.Next(0, Count)).Value);

            foreach (var mutationPoint in mutationPoints)
            {
                // Skips a point that an earlier replacement in this loop has already unregistered.
                if (!_sequences.ContainsKey(mutationPoint.ID))
                    continue;

                //Change type or subtype
                int mutationKind = mutationPoint.Parent == null ? 1 : _random.Next(1, 3);

                if (mutationPoint.SequenceType == SequenceType.Terminator)
                {
                    if (mutationKind == 1)
                    {
                        //Change
                        var terminatorOpts = _terminators.Where(x => x.ID != mutationPoint.SequenceTypeId).ToList();

                        mutationPoint.Mutate(terminatorOpts[_random.Next(0, terminatorOpts.Count)]);
                    }
                    else
                    {
                        // minDepth 1 forces an operator whose children, at depth (0, 0), are
                        // leaves, so the leaf grows into a one-operator subtree.
                        IGeneticSequence<T, TF> newSeq = GenerateRandom(1, 1, mutationPoint.Parent);

                        if (mutationPoint.Parent.Left.ID == mutationPoint.ID)
                            ReplaceSequence(mutationPoint.Parent.Left.ID, (o, p) => newSeq);
                        else if (mutationPoint.Parent.Right.ID == mutationPoint.ID)
                            ReplaceSequence(mutationPoint.Parent.Right.ID, (o, p) => newSeq);
                    }
                }
                else
                {
                    if (mutationKind == 1)
                    {
                        var operatorOpts = _operators.Where(x => x.ID != mutationPoint.SequenceTypeId).ToList();

                        mutationPoint.Mutate(operatorOpts[_random.Next(0, operatorOpts.Count)]);
                    }
                    else
                    {
                        // (0, 0) always yields a terminator, so the operator's whole subtree
                        // collapses to one leaf.
                        IGeneticSequence<T, TF> newSeq = GenerateRandom(0, 0, mutationPoint.Parent);
                        if (mutationPoint.Parent.Left.ID == mutationPoint.ID)
                        {
                            mutationPoint.Parent.Left.Clone(null, null);
                            ReplaceSequence(mutationPoint.Parent.Left.ID, (o, p) => newSeq);
                        }
                        else if (mutationPoint.Parent.Right.ID == mutationPoint.ID)
                        {
                            mutationPoint.Parent.Right.Clone(null, null);
                            ReplaceSequence(mutationPoint.Parent.Right.ID, (o, p) => newSeq);
                        }
                    }
                }
            }
        }

        (int, int) GetMutationDepth()
        {
            int decreaseDepth = _random.Next(0, 3);
            int increaseDepth = _random.Next(0, 3);

            return (0, 0);
        }

        /// <summary>
        /// Throws KeyNotFoundException for an unregistered ID. The parent is read before removal
        /// because removal unregisters the node. The builder receives this overseer and that
        /// parent. Its result is linked on whichever side held the removed ID, or becomes Root when
        /// there was no parent. The result is not added to the registry here.
        /// </summary>
        public void ReplaceSequence(Guid nodeToRemove, Func<IOverseer<T, TF>, IGeneticSequence<T, TF>, IGeneticSequence<T, TF>> replaceWith)
        {

            var parent = _sequences[nodeToRemove].Parent;
            RemoveSequence(_sequences[nodeToRemove]);

            var sequenceToAdd = replaceWith(this, parent);

            if (parent != null)
            {
                bool isLeft = parent.Left.ID == nodeToRemove;

                if (isLeft)
                    parent.Left = sequenceToAdd;
                else
                    parent.Right = sequenceToAdd;
            }
            else
            {
                Root = sequenceToAdd;
            }
        }

        /// <summary>
        /// Unregisters the node and its whole subtree but leaves the node links intact.
        /// </summary>
        void RemoveSequence(IGeneticSequence<T, TF> sequence)
        {
            _sequences.Remove(sequence.ID);

            if (sequence.Left != null)
                RemoveSequence(sequence.Left);
            if (sequence.Right != null)
                RemoveSequence(sequence.Right);
        }

        public List<IGeneticSequence<T, TF>> GetCrossoverPoints(bool ignoreChildren, List<IGeneticSequence<T, TF>> crossoverSequences = null)
        {
            HashSet<Guid> visitedNodes = new HashSet<Guid>();
            List<IGeneticSequence<T, TF>> crossovers = new List<IGeneticSequence<T, TF>>();

            TraverseAndGather(Root, ignoreChildren, CrossoverChance, ref crossovers, ref visitedNodes, false);

            if (crossovers.Count == 0)
            {
                // Fallback when the random walk chose nothing: any non-root node, so the tree must
                // hold at least two nodes.
                var nodes = _sequences.Where(x => x.Value.Parent != null).ToList();
                crossovers.Add(nodes.ElementAt(_random.Next(0, nodes.Count)).Value);
            }

            return crossovers;
        }

        /// <summary>
        /// Depth-first pre-order walk. On a node's first visit, the node is selected with
        /// selectionChance, and a root counts only when allowRoot is set. With ignoreChildren, the
        /// walk stops below a selected node. Example: a chance of 0.01 on a 50-node tree usually
        /// selects nothing, which is why callers have fallbacks.
        /// </summary>
        void TraverseAndGather(IGeneticSequence<T, TF> node, bool ignoreChildren, double selectionChance, ref List<IGeneticSequence<T, TF>> crossovers, ref HashSet<Guid> visitedNodes, bool allowRoot)
        {
            // Stops early once every registered node has been visited.
            if (visitedNodes.Count == _sequences.Count)
                return;

            if (node == null)
                return;

            if (visitedNodes.Contains(node.ID))
            {
                if (node.Left != null && !visitedNodes.Contains(node.Left.ID))
                    TraverseAndGather(node.Left, ignoreChildren, selectionChance, ref crossovers, ref visitedNodes, allowRoot);
                if (node.Right != null && !visitedNodes.Contains(node.Right.ID))
                    TraverseAndGather(node.Right, ignoreChildren, selectionChance, ref crossovers, ref visitedNodes, allowRoot);
            }
            else
            {
                visitedNodes.Add(node.ID);

                bool added = _random.Next() <= selectionChance && (node.Parent != null | allowRoot);
                if (added)
                {
                    crossovers.Add(node);
                }

                if (!(added && ignoreChildren))
                {
                    if (node.Left != null)
                        TraverseAndGather(node.Left, ignoreChildren, selectionChance, ref crossovers, ref visitedNodes, allowRoot);
                    if (node.Right != null)
                        TraverseAndGather(node.Right, ignoreChildren, selectionChance, ref crossovers, ref visitedNodes, allowRoot);
                }
            }
        }

        bool ShouldWeCheckThisNode(IGeneticSequence<T, TF> node, int intermediateTarget, int terminatorTarget)
        {
            // True when a node's kind, intermediate or terminator, still has a positive target
            // count left.
            return (node.SequenceType == SequenceType.Intermediate && intermediateTarget > 0) ||
                   (node.SequenceType == SequenceType.Terminator && terminatorTarget > 0);
        }
    }
}
