using System.Collections.Generic;

namespace DalnoLix.AI.Genetics.Contracts
{
    //A specification of genes, when provides the genes which are known to something may require and that what it provides 
    public interface IGeneProvider<T,TF>
    {
        List<Operator<T,TF>> GetOperators();
        /// <summary>
        /// Terminators depend on the model data, since they read its named variables.
        /// </summary>
        List<Terminator<T,TF>> GetTerminators(IModelData<T> data);
    }
}
