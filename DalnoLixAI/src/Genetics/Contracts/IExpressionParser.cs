/*
 * Contract for parsing an expression string and counting its terms.
 */
namespace DalnoLix.AI.Genetics.Contracts
{
    public interface IExpressionParser
    {
        string Parse(string input);
        int NumberOfTerms(string input);
    }
}
