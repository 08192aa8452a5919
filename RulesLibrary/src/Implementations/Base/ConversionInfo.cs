/*
 * Pairs a list of values of any type with a source resource type and a target resource type.
 */
using System.Collections.Generic;
using TransportTypes.GameTypes;

namespace RulesLibrary.Implementations.Base
{
    public class ConversionInfo<T>
    {
        public List<T> Values { get; set; }
        public ResourceType Resource { get; set; }
        public ResourceType Target { get; set; }
    }
}
