using TransportTypes.GameTypes;
using TransportTypes.Helpers;

namespace RulesLibrary.Extensions
{
    /// <summary>
    /// Display names of the enums, as extension methods over the transport types' helpers.
    /// </summary>
    public static class EnumNameExtensions
    {
        public static string GetName(this ResourceType value, bool plural = false, bool throwNotFound = true) =>
            ResourceTypeHelper.GetName(value, plural, throwNotFound);

        public static string GetName(this BuildingType building, bool plural = false) =>
            BuildingTypeHelper.GetName(building, plural);

        public static string GetName(this PublicWorkType work) => PublicWorkHelper.GetName(work);
    }
}
