/*
 * Contract for model input data whose named variables are read as floats.
 */
using System.Collections.Generic;

namespace DalnoLix.AI.Genetics.Contracts
{
    public interface IModelData<T> {
        T InputData { get; set; }
        List<string> Variables();
        float GetVariable(T input, string name);
    }
}
