/*
 * Supplies the building blocks for evolving float-valued expressions over a game state: binary
 * arithmetic operators for inner nodes and leaf values for the ends of a tree. GetOperators gives
 * multiply, add and subtract. Each one evaluates both child nodes against the same state and
 * combines the results. GetTerminators gives 29 fixed constants with weight 1, then one leaf per
 * model variable, weighted so that variables taken together roughly match the constants. Each call
 * builds new lists, and the two methods share no state.
 */
using System;
using System.Collections.Generic;
using RulesLibrary.Contracts;
using DalnoLix.AI.Genetics;
using DalnoLix.AI.Genetics.Contracts;

namespace DalnoLix.AI.AltAI
{
    /// <summary>
    /// Holds no fields, so every call returns independent objects built from scratch.
    /// </summary>
    public class DalnoLixGeneProvider : IGeneProvider<IGameState, float>
    {
        /// <summary>
        /// Returns the operators in the order Multiply, Add, Subtract, all marked as taking two
        /// operands.
        /// </summary>
        public List<Operator<IGameState, float>> GetOperators()
        {
            var result = new List<Operator<IGameState, float>>();

            // Function receives the state first and then the two child nodes, and evaluates both
            // children with that same state. Display wraps the operand texts in parentheses, so a
            // nested tree prints fully bracketed, for example ((a+b)*c).
            result.Add(new Operator<IGameState, float>()
            {
                 Display = (x, y) => $"({x}*{y})",
                 Name = "Multiply",
                 Function = (w, x, y) => x.Value(w) * y.Value(w),
                 SingleOperand = false
            });
            result.Add(new Operator<IGameState, float>()
            {
                Display = (x, y) => $"({x}+{y})",
                Name = "Add",
                Function = (w, x, y) => x.Value(w) + y.Value(w),
                SingleOperand = false
            });
            // Operand order matters here only: the first child minus the second, so swapping
            // children changes the result's sign.
            result.Add(new Operator<IGameState, float>()
            {
                Display = (x, y) => $"({x}-{y})",
                Name = "Subtract",
                Function = (w, x, y) => x.Value(w) - y.Value(w),
                SingleOperand = false
            });

            return result;
        }

        /// <summary>
        /// Builds the leaf set, with constants first and variables appended last. The variable
        /// weighting below depends on that order.
        /// </summary>
        public List<Terminator<IGameState, float>> GetTerminators(IModelData<IGameState> data)
        {
            var result = new List<Terminator<IGameState, float>>();

            // Constant leaves ignore the state they are given. Each has probability 1, so all
            // constants are equally likely relative to one another.
            result.Add(new Terminator<IGameState, float>()
            {
                Probability = () => 1.0f,
                Name = $"Const_0",
                Value = (x) => 0.0f
            });

            result.Add(new Terminator<IGameState, float>()
            {
                Probability = () => 1.0f,
                Name = $"Const_1",
                Value = (x) => 1.0f
            });

            result.Add(new Terminator<IGameState, float>()
            {
                Probability = () => 1.0f,
                Name = $"Const_2",
                Value = (x) => 2.0f
            });

            result.Add(new Terminator<IGameState, float>()
            {
                Probability = () => 1.0f,
                Name = $"Const_3",
                Value = (x) => 3.0f
            });

            result.Add(new Terminator<IGameState, float>()
            {
                Probability = () => 1.0f,
                Name = $"Const_4",
                Value = (x) => 4.0f
            });

            result.Add(new Terminator<IGameState, float>()
            {
                Probability = () => 1.0f,
                Name = $"Const_5",
                Value = (x) => 5.0f
            });

            result.Add(new Terminator<IGameState, float>()
            {
                Probability = () => 1.0f,
                Name = $"Const_6",
                Value = (x) => 6.0f
            });

            result.Add(new Terminator<IGameState, float>()
            {
                Probability = () => 1.0f,
                Name = $"Const_7",
                Value = (x) => 7.0f
            });

            // Half-step values from 0.5 to 6.5 extend the integer grid, so evolved trees can reach
            // fractional coefficients without chaining operators.
            result.Add(new Terminator<IGameState, float>()
            {
                Probability = () => 1.0f,
                Name = $"Const_0.5",
                Value = (x) => 0.5f
            });
            result.Add(new Terminator<IGameState, float>()
            {
                Probability = () => 1.0f,
                Name = $"Const_1.5",
                Value = (x) => 1.5f
            });
            result.Add(new Terminator<IGameState, float>()
            {
                Probability = () => 1.0f,
                Name = $"Const_2.5",
                Value = (x) => 2.5f
            });
            result.Add(new Terminator<IGameState, float>()
            {
                Probability = () => 1.0f,
                Name = $"Const_3.5",
                Value = (x) => 3.5f
            });
            result.Add(new Terminator<IGameState, float>()
            {
                Probability = () => 1.0f,
                Name = $"Const_4.5",
                Value = (x) => 4.5f
            });

            result.Add(new Terminator<IGameState, float>()
            {
                Probability = () => 1.0f,
                Name = $"Const_5.5",
                Value = (x) => 5.5f
            });

            result.Add(new Terminator<IGameState, float>()
            {
                Probability = () => 1.0f,
                Name = $"Const_6.5",
                Value = (x) => 6.5f
            });
            // The negatives mirror the positive integers and half-steps, except that zero has no
            // negative counterpart.
            result.Add(new Terminator<IGameState, float>()
            {
                Probability = () => 1.0f,
                Name = $"Const_-1",
                Value = (x) => -1.0f
            });
            result.Add(new Terminator<IGameState, float>()
            {
                Probability = () => 1.0f,
                Name = $"Const_-2",
                Value = (x) => -2.0f
            });

            result.Add(new Terminator<IGameState, float>()
            {
                Probability = () => 1.0f,
                Name = $"Const_-3",
                Value = (x) => -3.0f
            });

            result.Add(new Terminator<IGameState, float>()
            {
                Probability = () => 1.0f,
                Name = $"Const_-4",
                Value = (x) => -4.0f
            });

            result.Add(new Terminator<IGameState, float>()
            {
                Probability = () => 1.0f,
                Name = $"Const_-5",
                Value = (x) => -5.0f
            });

            result.Add(new Terminator<IGameState, float>()
            {
                Probability = () => 1.0f,
                Name = $"Const_-6",
                Value = (x) => -6.0f
            });
            result.Add(new Terminator<IGameState, float>()
            {
                Probability = () => 1.0f,
                Name = $"Const_-7",
                Value = (x) => -7.0f
            });
            result.Add(new Terminator<IGameState, float>()
            {
                Probability = () => 1.0f,
                Name = $"Const_-0.5",
                Value = (x) => -0.5f
            });
            result.Add(new Terminator<IGameState, float>()
            {
                Probability = () => 1.0f,
                Name = $"Const_-1.5",
                Value = (x) => -1.5f
            });
            result.Add(new Terminator<IGameState, float>()
            {
                Probability = () => 1.0f,
                Name = $"Const_-2.5",
                Value = (x) => -2.5f
            });
            result.Add(new Terminator<IGameState, float>()
            {
                Probability = () => 1.0f,
                Name = $"Const_-3.5",
                Value = (x) => -3.5f
            });
            result.Add(new Terminator<IGameState, float>()
            {
                Probability = () => 1.0f,
                Name = $"Const_-4.5",
                Value = (x) => -4.5f
            });

            result.Add(new Terminator<IGameState, float>()
            {
                Probability = () => 1.0f,
                Name = $"Const_-5.5",
                Value = (x) => -5.5f
            });

            result.Add(new Terminator<IGameState, float>()
            {
                Probability = () => 1.0f,
                Name = $"Const_-6.5",
                Value = (x) => -6.5f
            });

            var variables = data.Variables();
            // result.Count is read before any variable is added, so it is the constant count, 29.
            // With 3 variables, 29 / 3 is 9 in integer division, so each variable weighs 9 and all
            // three together weigh 27, against 29 for the constants. With 40 variables the
            // division gives 0, and Math.Max raises it to 1. With no variables the weight is 0,
            // which also avoids dividing by zero.
            var variableWeight = variables.Count == 0 ? 0 : Math.Max(1, result.Count / variables.Count);
            // Each iteration's variableName is captured by its own lambda, so every leaf reads its
            // own variable. The same weight value is shared by all of them.
            foreach (var variableName in variables)
            {
                result.Add(new Terminator<IGameState, float>()
                {
                    Probability = () => variableWeight,
                    Name = variableName,
                    Value = (x) => x.GetVariable(null, variableName)
                });
            }

            // The list holds 29 constants followed by one entry per variable, in the order that
            // data.Variables() returned them.
            return result;
        }
    }
}
