using System;
using System.Collections.Generic;
using TransportTypes.GameTypes;

namespace RulesLibrary.Extensions
{
    public static class InventoryListExtensions
    {
        //true if our current amounts are higher than or equal to the given amounts
        public static bool IsLessThanOrEqual(
            this List<(ResourceType, int)> list,
            List<(ResourceType, int)> incoming
        )
        {
            // Incoming can have more entries only if it holds resources this list lacks, so the
            // answer is false.
            if (incoming.Count > list.Count)
            {
                return false;
            }

            // Resources missing from this list count as held at zero, and duplicate entries must each
            // meet the amount.
            foreach (var compareResource in incoming)
            {
                bool found = false;
                foreach (var listResource in list)
                {
                    if (compareResource.Item1 == listResource.Item1)
                    {
                        found = true;
                        if (listResource.Item2 < compareResource.Item2)
                        {
                            return false;
                        }
                    }
                }
                if (!found && compareResource.Item2 > 0)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
