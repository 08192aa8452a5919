/*
 * Offers comparers a three-way integer comparison whose sign can be flipped so that smaller values
 * rank higher.
 */
namespace DalnoLix.AI
{
    public abstract class BaseComparer
    {
        protected int CompareInts(int x, int y, bool inverse = false)
        {
            if(x > y)
                return inverse ? -1 : 1;
            if(x < y)
                return inverse ? 1 : -1;
            return 0;
        }
    }
}
