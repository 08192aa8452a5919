/*
 * Holds a player-facing warning text and, when enabled, forwards each newly set text to a logging
 * callback. The constructor decides once whether logging is on: the showWarnings delegate is
 * invoked immediately and its result is combined with whether a callback was supplied, so later
 * changes to whatever the delegate reads have no effect. Setting Warning always stores the text
 * and only then, if logging is on, passes it to the callback. The messages in the Warnings region
 * are private constants, so only code inside this class can assign them.
 */
using System;

namespace RulesLibrary.Implementations
{
    public class ActionResultDecorator
    {
        #region Warnings

        private const string NotAdjacentForPlanting = "Can't plant in a tile not adjacent to your tiles";
        private const string OwnerConflictDuringPlanting = "Can't plant on other players' tiles.";
        private const string PlantOverExistingResourcesWhenNotOwner = "Can't plant over existing resource outside your tiles.";
        private const string PlantSameResource = "Can't plant resource on tile that already has the same resource";
        private const string InvalidPlantingResource = "This resource can't be planted.";
        private const string PlantingTooExpensive = "You can't afford to plant this resource.";
        private const string PlayerIsNull = "Action can only be done for a player.";
        private const string TileIsNull = "Please select one of your tiles.";
        private const string GarrisonWrongOwner = "Can't garrison a tile you don't own.";
        private const string NotEnoughWeapons = "Not enough weapons to move";
        private const string NotEnoughWorkersForWeapons = "Not enough workers to move weapons";
        private const string InvalidFarmingResource = "Can't farm when there is no resource here.";
        private const string FarmingOwnerError = "Can't farm somebody elses tile.";
        private const string FarmingSameTileAgain = "Can't farm a tile that has been farmed this turn.";
        private const string CantFarmPillagedTile = "Can't farm a tile that has been pillaged this turn.";

        private const string NoResources = "Not enough resources.";

        private const string BuySomeoneElsesTile = "Can't buy a tile someone owns";
        private const string CantAffordTile = "Can't afford to buy a tile";
        private const string CantBuildOnOthersLand = "Can't build outside your lands.";
        private const string CantBuildOnExistingBuilding = "Can't build over an existing building.";

        private const string CantAffordBuilding = "You can't afford this building";

        private const string MinePlacementRestriction = "Mine must be built on a hill.";

        private const string MiningResourceIssue = "This resource can't be mined.";

        private const string NoBuildingForUpgrade = "Can't upgrade when no building present.";

        #endregion

        private string _warning;
        private readonly bool _showWarnings;
        private readonly Action<string> _logWarning;

        public string Warning
        {
            get => _warning;
            set
            {
                // The value is stored before the callback runs, so a callback that reads Warning
                // sees the new text; a null value is stored and passed on in the same way.
                _warning = value;
                if (_showWarnings)
                    _logWarning?.Invoke(_warning);
            }
        }

        public ActionResultDecorator(Func<bool> showWarnings, Action<string> logWarnings = null)
        {
            _logWarning = logWarnings;
            // With no callback, _showWarnings is false whatever the delegate returns, so the
            // setter never reaches the invoke. showWarnings itself must not be null, because
            // Invoke is called on it directly.
            _showWarnings = showWarnings.Invoke() && _logWarning != null;
        }
    }
}
