/*
 * Builds player-facing rule descriptions for buildings, public works and rival cities. Each
 * description is one rich string that mixes fixed prose and numbers with sprite tags, links and
 * headings made by TextUtilities. Both GetText overloads first store the requested icon size in
 * _size, then pick a hard-coded text for the enum value with a switch, and return an empty string
 * for values they do not list. The public-work overload puts a stage summary from the
 * constructor's dictionary in front of its text and takes some figures from a new PublicWorkRules.
 * GetCityInfo fills a RivalRuleText through one helper per rival. All sprite helpers read _size,
 * so enlarged icons use the size from the latest GetText call, or 30 before any call.
 */
using RulesLibrary.Contracts;
using RulesLibrary.Implementations.Utilities;
using RulesLibrary.Rules;
using System;
using System.Collections.Generic;
using TransportTypes.GameTypes;
using TransportTypes.Helpers;

namespace RulesLibrary.Implementations
{
    /// <summary>
    /// Keeps two pieces of state: the public-work table given at construction and the current icon
    /// size. Every call on one instance shares the same _size, so the icon size in a text depends
    /// on the order of the GetText calls made on that instance.
    /// </summary>
    public class NoConvertRuleText : IRuleText
    {
        /// <summary>
        /// Public-work definitions keyed by type, read only by GetStages. Looking up a type that is
        /// not a key throws KeyNotFoundException there. That lookup runs before the public-work
        /// switch, so such a type throws even where the switch would have returned an empty string.
        /// </summary>
        Dictionary<PublicWorkType, PublicWork> _publicWorks;
        /// <summary>
        /// Icon size used by Sprite(string, bool) when an enlarged icon is asked for; the size
        /// passed on is this value plus 15, so 45 with this default. Each GetText overload
        /// overwrites it. GetCityInfo does not, so rival texts use whatever size the latest GetText
        /// call stored.
        /// </summary>
        private float _size = 30;

        /// <summary>
        /// Stores the reference the caller passes, not a copy. Later changes the caller makes to
        /// that dictionary therefore show up in the stage summaries GetStages builds.
        /// </summary>
        public NoConvertRuleText(Dictionary<PublicWorkType, PublicWork> publicWorks)
        {
            // A null argument is not rejected here; the failure would only come later, on the
            // first public-work lookup in GetStages.
            _publicWorks = publicWorks;
        }

        /// <summary>
        /// Returns the full description for one building type by concatenating literals,
        /// interpolated constants and helper output in the order it is written. A type with no case
        /// falls to default and gets string.Empty. The size argument only affects icons drawn
        /// through Sprite with increase set to true.
        /// </summary>
        public string GetText(BuildingType building, float size)
        {
            // Must be set before any Sprite call below, because Sprite(string, true) reads the
            // field and not this parameter.
            _size = size;
            // Both the singular and the plural name come from BuildingTypeHelper. The plural is
            // used only in the AthensOlivePress and OliveJarTrade texts.
            string name = BuildingTypeHelper.GetName(building);
            string pluralName = BuildingTypeHelper.GetName(building, true);
            // Read only by the QualityManufactory, Bank and FinanceButtress cases, which set it
            // first; it decides whether a prestige clause is added to the sentence.
            bool military = false;

            // Every listed case returns at once, so no case falls through into the next one. Only
            // unlisted values reach the final return.
            switch (building)
            {
                // Interpolation holes holding literal integers, such as {3}, just format that
                // number into the text; they behave the same as writing the digit in the literal.
                case BuildingType.AutomaticLoom:
                    return $"An {name} adds {3} {Sprite("ready", true)} once to the "
                        + "Idle Worker pool at the end of the turn."
                        + $" Gives +{1} influence/turn if on the same tile as another building in the Housing track."
                        + UpgradesFrom() + " " + Link(BuildingType.Grocery) + ".";
                // Link(x, false) passes the same plural flag as the default, so it gives the same
                // result as Link(x).
                case BuildingType.Dock:
                    return "Move 2 workers from Busy to Idle before the beginning of the end phase." 
                        + "If this tile is raided, lose 2 prestige. "
                        + UpgradesFrom() + " " + Link(BuildingType.QualityManufactory, false) + ". "
                        + UpgradesTo() + " " + Link(BuildingType.Dockyard, false);
                case BuildingType.FlaxWorks:
                    return $"A {name} increases the amount of " + Sprite("iron")
                        + ", " + Sprite("gold") + ", or " + Sprite("stone") + " gathered from a tile by 1. Extra +1 "
                        + Sprite("iron") + "/" + Sprite("gold") + "/" + Sprite("stone") + " when on a hill."
                        + $"Extra +1 if on the same tile as a {BuildingTypeHelper.GetName(BuildingType.Well)}, +2 if on the same tile as a {BuildingTypeHelper.GetName(BuildingType.Aquifer)}. These effects do not stack."
                        + UpgradesTo() + " " + Link(BuildingType.OrsagaBrewery) + ".";
                // RiverBonus() inserts a level-1 heading, so the river sentence that follows is
                // shown under its own heading rather than run into the upgrade line.
                case BuildingType.Fort:
                    return $"Each {name} provides the owner a +1 bonus when pillaging adjacent tiles, and a +1 bonus when defending against pillages in adjacent tiles (including the {name}' tile).  Each {name} produces 2 "
                        + Sprite("weapon", true) + " from 1 " + Sprite("iron", true) + " every turn." + UpgradesTo() + " " + Link(BuildingType.CarackWharf) + "." + RiverBonus()
                        + " +1 Defensiveness on adjacent river tiles.";
                case BuildingType.Dockyard:
                    return "Move 2 workers from Busy to Idle before the beginning of the end phase."
                        + "If this tile is raided, lose 5 prestige. "
                        + UpgradesFrom() + " " + Link(BuildingType.Dock, false) + ".";
                case BuildingType.PowerLoom:
                    return $"A {name} provides +1 Worker at the end of the turn it is built. A free {name} is placed on the tile when it is purchased."
                        + $" Gives +{1} influence/turn if on the same tile as another building in the Housing track."
                        + UpgradesTo() + " " + Link(BuildingType.Grocery) + ".";
                case BuildingType.Merchant:
                    // Link(building, true) links the plural form of the building being described,
                    // here inside the sentence about the player who owns the most of them.
                    return $"Each {name} provides +{2} prestige/turn and +{3} influence/turn. The player with the most "
                        + Link(building, true) + $" at the end of the turn receives an extra +{5} influence. If two or more players are tied, no bonus is awarded."
                        + $" Gives +{3} influence/turn and +{2} prestige/turn if located on the same tile as another {name}."
                        + $" Gives +{2} prestige/turn for each adjacent completed Public Work (except {PublicWorkHelper.GetName(PublicWorkType.Coppersmelt)})."
                        + UpgradesFrom() + " " + Link(BuildingType.Grocery) + ".";
                case BuildingType.SheetMill:
                    // Environment.NewLine inserts the platform's line break, so the Well bonus
                    // sentence starts on a new line.
                    return $"Each {name} converts 2 " + Sprite("iron") + " into 1 "
                        + Sprite("tool", true) + " every turn." + Environment.NewLine
                        + $"Converts into 2 " + Sprite("tool", true) + $"/turn if on the same tile as a {Link(BuildingType.Well)}."
                        + UpgradesTo() + " " + Link(BuildingType.SmithyCircle) + " or " + Link(BuildingType.WireMill) + ".";
                case BuildingType.SteelMill:
                    return $"The {name} converts 2 " + Sprite("iron") + " into 1 "
                        + Sprite("tool", true) + " every turn. Converts into 2 " + Sprite("tool", true) + $"/turn if on the same tile as a {Link(BuildingType.Well)}."
                        + Environment.NewLine
                        + $"The {name} adds +3" + Sprite("iron") + $"/turn if the owner had any {Sprite("iron")} at the start of the End Phase."
                        + Environment.NewLine
                        + $"Adds +1 more {Sprite("iron")}/turn if on the same tile as a {Link(BuildingType.Well)} or +2 more {Sprite("iron")}/turn if on the same tile as a {Link(BuildingType.Aquifer)}."
                        + Environment.NewLine
                        + $"Adds +2 more {Sprite("iron")}/turn if connected to a worked {Sprite("iron")} deposit (the deposit must have any Gathering building)."
                        + UpgradesFrom() + " " + Link(BuildingType.SmithyCircle) + ".";
                case BuildingType.Jewellery:
                    // Both an Upgrades from and an Upgrades to heading appear here, each followed
                    // by its own link and a full stop.
                    return $"A {name} provides +{5} " + Sprite("coin") + "/turn if the owner has a tile with " + Sprite("gold") + $", +{3} " + Sprite("coin") + $"/turn otherwise. Every {name} after the first that a player owns provides -{2} prestige/turn."
                        + UpgradesFrom() + " " + Link(BuildingType.Goldsmith) + "." + UpgradesTo() + " " + Link(BuildingType.Leavenburg, false) + ".";
                case BuildingType.ToolShop:
                    return $"A {name} provides the owner +{3} " + Sprite("tool", true) + "/turn for 1 " + Sprite("iron") + "." + Environment.NewLine
                        + $"Produces an extra +{1} " + Sprite("tool", true) + $"/turn if on the same tile as {Link(BuildingType.Well)}or an extra +{2} " + Sprite("tool", true) + $"/turn if on the same tile as {Link(BuildingType.Aquifer)}." + Environment.NewLine
                        + $"Produces an extra +{2} " + Sprite("tool", true) + $"/turn if adjacent to a {Link(BuildingType.SteelMill)}" + Environment.NewLine
                        + $"Produces an extra +{1} " + Sprite("tool", true) + $"/turn if adjacent to at least 1 {Link(BuildingType.SmithyCircle)}. The adjacency bonuses stack." 
                        + UpgradesFrom() + " " + Link(BuildingType.WireMill) + ".";
                case BuildingType.QuarryCraft:
                    return $"Each {name} converts 2 " + Sprite("timber") + " into 1 " + Sprite("scaffolds", true) + $"/turn. Each {name} "
                        + $"also provides a discount of -{1} " + Sprite("timber") + $" and -{1} " + Sprite("stone") + " for all construction."
                        + $" Also provides a refund of {2} " + Sprite("coin", true) + $" for all adjacent construction (for any player). This refund does not stack with other {BuildingTypeHelper.GetName(BuildingType.CogBuilding)} line buildings (choose only the best one)."
                        + " Allows for the construction of 2 Cranes/turn."
                        + UpgradesFrom() + " " + Link(BuildingType.CogBuilding, false) + "." + UpgradesTo() + " " + Link(BuildingType.Hall) + ".";
                case BuildingType.Hall:
                    // Unique() ends in a line break, so the marker stands on its own line and the
                    // leading space begins the next line of text.
                    return Unique() + $" The {name} converts 2 " + Sprite("timber") + " into 2 " + Sprite("scaffolds", true) + "/turn."
                        + $"The {name} also provides a discount of -{1} " + Sprite("timber") + $" and -{1} " + Sprite("stone") + " for all construction."
                        + $" Also provides a refund of {3} " + Sprite("coin", true) + $" for all construction within {2} tiles (for any player). This refund does not stack with other {BuildingTypeHelper.GetName(BuildingType.CogBuilding)} line buildings (choose only the best one)."
                        + Environment.NewLine + "Allows for the construction of 3 Cranes/turn, and changes the cost of cranes to 3 " + Sprite("coin")
                        + $" for the owner, and 4 {Sprite("coin")} for other players. The owner receives 1 free Crane/turn and +{4} influence/turn."
                        + UpgradesFrom() + " " + Link(BuildingType.QuarryCraft, false) + ".";
                case BuildingType.Masonry:
                    return $"Each {name} converts 2 " + Sprite("stone") + $" into 1 {Sprite("sculpture", true)}/turn."
                        + $" Also provides a -{2} " + Sprite("stone") + " and a -" + 2 + " " + Sprite("timber") 
                        + $" discount for construction. Allows the purchase of 1 Crane/turn."
                        + $" Also provides a refund of {2} " + Sprite("coin", true) + $" for all adjacent construction (for any player). This refund does not stack with other {BuildingTypeHelper.GetName(BuildingType.CogBuilding)} line buildings (choose only the best one)."
                        +$" Allows for the construction of 1 Crane/turn."
                        + UpgradesFrom() + " " + Link(BuildingType.CogBuilding, false) + "." + UpgradesTo() + " " + Link(BuildingType.Lodge);
                case BuildingType.Grocery:
                    return $"A {name} adds 1 " + Sprite("ready", true)
                        + " once to the Idle Worker pool at the end of the turn. Gives +1 influence/turn if on the same tile as another building in the Housing track."
                        + UpgradesFrom() + " " + Link(BuildingType.PowerLoom, false) + "." + UpgradesTo() + " "
                        + Link(BuildingType.AutomaticLoom) + " or " + Link(BuildingType.Merchant, false);
                case BuildingType.CogBuilding:
                    return $"A {name} provides a -{1} " + Sprite("stone") + " and a -" + 1 + " " + Sprite("timber") + " discount for construction."
                        + $" Also provides a refund of {1} " + Sprite("coin", true) + $" for all adjacent construction (for any player). This refund does not stack with other {BuildingTypeHelper.GetName(BuildingType.CogBuilding)} line buildings (choose only the best one)."
                        + " Allows for the construction of 1 Crane/turn. "
                        + UpgradesTo() + " " + Link(BuildingType.QuarryCraft) + " or " + Link(BuildingType.Masonry);
                case BuildingType.Lodge:
                    // Unlike Hall, no space follows the Unique() prefix; the line break inside
                    // Unique() is the only thing that separates the marker from the sentence.
                    return Unique() + $"The {name} converts 2 " + Sprite("stone") + $" into 2 {Sprite("sculpture", true)}/turn."
                        + $" Also provides a -{3} " + Sprite("stone") + $" and a -{3} " + Sprite("timber") 
                        + $" construction discount for the owner and a -{1} " + Sprite("stone") 
                        + $" and a -{1} " + Sprite("timber") + $" construction discount for all other players. Allows the purchase of 1 Crane/turn."
                        + $" Also provides a refund of {3} " + Sprite("coin", true) + $" for all construction within {2} tiles (for any player). This refund does not stack with other {BuildingTypeHelper.GetName(BuildingType.CogBuilding)} line buildings (choose only the best one)."
                        + $" Additionally provides +{4} influence/turn." + UpgradesFrom() + " " 
                        + Link(BuildingType.Masonry, false) + ".";
                case BuildingType.LoganariusHouse:
                    // The X in this text is a literal letter, explained in the same sentence as
                    // the number of players, not a value the code fills in.
                    return Unique() + $"The {name} raises the Rival trading limit by +X/turn, where X is the number of players."
                        + " The owner's limit is raised by an additional +2/turn. The owner also sells all resources to"
                        + $" the Rival for 1 " + Sprite("coin") + " more." 
                        + $" It also provides +3 influence/turn. Consumes {3} " + Sprite("gold") + $" and makes {4} {Sprite("jewellery", true)} "
                        + UpgradesFrom() + " " + Link(BuildingType.PortSignals, false) + ".";
                case BuildingType.Wheat:
                    return $"A {name} increases the amount of Natural Resources gathered from a tile by 1. Functions identically to a "
                        + Link(BuildingType.FlaxWorks) + $" when built on top of {Sprite("iron")}, {Sprite("gold")}, or {Sprite("stone")}."
                        + $"Extra +1 if on the same tile as a {BuildingTypeHelper.GetName(BuildingType.Well)}, +2 if on the same tile as a {BuildingTypeHelper.GetName(BuildingType.Aquifer)}."
                        + $" These effects do not stack." + UpgradesTo() + " " + Link(BuildingType.OrsagaBrewery) + ".";
                case BuildingType.OrsagaBrewery:
                    return $"A {name} increases the amount of Natural Resources gathered from a tile by 2. Extra +1 "
                        + Sprite("iron") + "/" + Sprite("gold") + "/" + Sprite("stone") + " when on a hill."
                        + $"Extra +1 if on the same tile as a {BuildingTypeHelper.GetName(BuildingType.Well)}, +2 if on the same tile as a {BuildingTypeHelper.GetName(BuildingType.Aquifer)}."
                        + $" These effects do not stack."
                        + $"{UpgradesFrom()} {Link(BuildingType.Wheat)} or {Link(BuildingType.FlaxWorks)}.{UpgradesTo()} {Link(BuildingType.JewelBaker)}.";
                case BuildingType.JewelBaker:
                    return $"A {name} increases the amount of raw materials gathered from a tile by 3."
                        + $"Extra +1 if on the same tile as a {BuildingTypeHelper.GetName(BuildingType.Well)}, +2 if on the same tile as a {BuildingTypeHelper.GetName(BuildingType.Aquifer)}."
                        + $" These effects do not stack. Extra +1 "
                        + Sprite("iron") + "/" + Sprite("gold") + "/" + Sprite("stone") + " when on a hill."
                        + UpgradesFrom() + " " + Link(BuildingType.OrsagaBrewery) + ".";
                case BuildingType.CarackWharf:
                    return $"A {name} provides the owner a +2 bonus when pillaging adjacent tiles."
                        + $" Each {name} produces 3 " + Sprite("weapon", true)
                        + " from 1 " + Sprite("iron", true) + " every turn." + UpgradesFrom() + " " + Link(BuildingType.Fort)
                        + "." + UpgradesTo() + " " + Link(BuildingType.BuilthRepository) + ".";
                case BuildingType.CastelReal:
                    return $"A {name} provides the owner a +2 bonus when defending against pillages in adjacent tiles (including the tile the {name} is on)." + Environment.NewLine
                        + $"A {name} also provides +2 influence/turn for each unique neighbour, including the owner, but not including the tile the {name} is built on." + Environment.NewLine
                        + $"Each {name} produces 2 " + Sprite("weapon", true) + " from 1 " + Sprite("iron", true) + " every turn."
                        + UpgradesFrom() + " " + Link(BuildingType.Fort) + "." + UpgradesTo() + " " + Link(BuildingType.CastelOfFasila) + "." + RiverBonus()
                        + $" +2 Defensiveness if built on a River site." + ConnectionBonus()
                        + $" +1 Defensiveness if connected by an unpillaged road to another Fort the player owns.";
                case BuildingType.BuilthRepository:
                    return Unique() + $"The {name} provides the owner a +4 bonus when pillaging adjacent tiles. "
                        + Environment.NewLine + $"The {name} provides the owner a  +1 bonus when pillaging any other tile."
                        + Environment.NewLine + Environment.NewLine
                        + $"Each {name} produces 4 " + Sprite("weapon", true) + " from 1 " + Sprite("iron", true) + " every turn."
                        + $"The {name} provides +1 influence/turn for each unique neighbour,"
                        + $" including the owner, but not including the tile the {name} is built on." + UpgradesFrom() + " " + Link(BuildingType.CarackWharf) + ".";
                case BuildingType.CastelOfFasila:
                    return Unique() + $"The {name} provides the owner a +4 bonus when defending against pillages in adjacent tiles (including the tile the {name} is on). "
                        + Environment.NewLine + $"The {name} provides the owner a +1 bonus when defending against pillages in any other tile."
                        + Environment.NewLine + $"The {name} provides +3 influence/turn for each unique neighbour, including the owner, but not including the tile the {name} is built on."
                        + $" A {name} now gives +2 defensiveness if built on a river site. If it is adjacent to at least 1 " + Link(BuildingType.CastelReal, false) + ", it gains an extra +2 defensiveness." 
                        + Environment.NewLine + $"Each {name} also produces 2 " + Sprite("weapon", true) + " from 1 " + Sprite("iron", true) + " every turn." + UpgradesFrom() + " " 
                        + Link(BuildingType.CastelReal, false) + ".";
                case BuildingType.QualityManufactory:
                    // Set to false, so the conditional below yields an empty string and the
                    // sentence carries only the influence figure.
                    military = false;
                    // Traced with military false: "+1 influence/turn" is followed by " ", then the
                    // empty conditional, then ".", so no prestige clause appears.
                    return $"A {name} provides " + $"+{1} influence/turn" + " " + (military ? $"and +{0} prestige/turn" : "") + "." 
                        + UpgradesTo() + " " + $"{Link(BuildingType.Bank)}" + " or " + $"{Link(BuildingType.Dock)}" + ".";
                case BuildingType.Bank:
                    // Set to true, so the conditional adds "and +2 prestige/turn" after the
                    // influence figure.
                    military = true;
                    return $"A {name} provides " + $"+{2} influence/turn" + " " + (military ? $"and +{2} prestige/turn" : "" ) + "." 
                        + UpgradesFrom() + " " + $"{Link(BuildingType.QualityManufactory)}" + "." + UpgradesTo() + " "
                        + $"{Link(BuildingType.FinanceButtress)}" + ".";
                case BuildingType.FinanceButtress:
                    // Set to true as well, adding "and +4 prestige/turn" after the "+6
                    // influence/turn" figure.
                    military = true;
                    return $"A {name} provides " + $"+{6} influence/turn" + " " + (military ? $"and +{4} prestige/turn" : "") + "." 
                        + UpgradesFrom() + " " + $"{Link(BuildingType.QualityManufactory)}" + "." + UpgradesTo() + " "
                        + $"{Link(BuildingType.FinanceButtress)}" + ".";
                case BuildingType.Leavenburg:
                    // The share of City Supply profits is described in words only. This method
                    // computes no amount; it just states the halving, division and rounding rule.
                    return Unique() + $"Each {name} provides the owner +6 " + Sprite("coin")
                        + $"/turn. The owner also receives a share of the profits the City Supply. This share is calculated as half the "
                        + Sprite("coin") + " earned by the Supply this turn, divided by the number of players who own a "
                        +$"{name}" + $", rounded down." + UpgradesFrom() + " " + $"{Link(BuildingType.Jewellery)}";
                case BuildingType.WireMill:
                    return $"A {name} provides the owner +{2} " + Sprite("tool", true) + "/turn for 1 " + Sprite("iron") + "." + Environment.NewLine
                        + $"Produces an extra +{1} " + Sprite("tool", true) + $"/turn if on the same tile as {Link(BuildingType.Well)}." + Environment.NewLine
                        + $"Produces an extra +{2} " + Sprite("tool", true) + $"/turn if adjacent to a {Link(BuildingType.SteelMill)}" + Environment.NewLine
                        + $"Produces an extra +{1} " + Sprite("tool", true) + $"/turn if adjacent to at least 1 {Link(BuildingType.SmithyCircle)}. The adjacency bonuses stack."
                        + UpgradesFrom() + " " + Link(BuildingType.SheetMill) + "." + UpgradesTo() + " " + Link(BuildingType.ToolShop) + "..";
                case BuildingType.PortSignals:
                    return $"A {name} consumes {2} {Sprite("gold")} and makes {2} {Sprite("jewellery", true)}."
                        + $" It also provides the owner with +1 {Sprite("coin")} whenever anyone uses {Sprite("sculpture", true)} during construction."
                        + $"{UpgradesFrom()} {Link(BuildingType.Goldsmith)}.{UpgradesTo()} {Link(BuildingType.LoganariusHouse)}.";
                case BuildingType.SmithyCircle:
                    return $"Each {name} converts 2 " + Sprite("iron") + " into 1 " + Sprite("tool", true)
                        + " every turn. Converts into 2 " + Sprite("tool", true) + $"/turn if on the same tile as a {Link(BuildingType.Well)}."
                        + Environment.NewLine
                        + $" {name} adds +2" + Sprite("iron") + $"/turn if the owner had any {Sprite("iron")} at the start of the End Phase."
                        + Environment.NewLine
                        + $"Adds +1 more {Sprite("iron")}/turn if on the same tile as a {Link(BuildingType.Well)}."
                        + Environment.NewLine
                        + $"Adds +1 more {Sprite("iron")}/turn if adjacent to a worked {Sprite("iron")} deposit (the deposit must have any Gathering building)."
                        + UpgradesTo() + " " + Link(BuildingType.SteelMill) + ".";
                case BuildingType.Goldsmith:
                    return $"A {name} consumes 1 " + Sprite("gold") + " and makes 1 " + Sprite("jewellery", true) + "."
                        + UpgradesTo() + " " + Link(BuildingType.Jewellery) + " or " + Link(BuildingType.PortSignals) + ".";
                case BuildingType.Well:
                    return $"A {name} is a building that can be built on river sites. Provides efficiency bonuses toany "
                        + Link(BuildingType.SteelMill) + ", " + Link(BuildingType.SmithyCircle) + ", " + Link(BuildingType.SheetMill) + ", "
                        + Link(BuildingType.WireMill) + ", " + Link(BuildingType.ToolShop) + ", " + Link(BuildingType.QuarryCraft) + ", "
                        + Link(BuildingType.Hall) + ", " + Link(BuildingType.OrsagaBrewery) + ", " + Link(BuildingType.Wheat) + ", "
                        + Link(BuildingType.FlaxWorks) + ", " + Link(BuildingType.JewelBaker);
                case BuildingType.Aquifer:
                    return $"A {name} is a building that can be built on river sites. Provides efficiency bonuses toany "
                        + Link(BuildingType.SteelMill) + ", " + Link(BuildingType.ToolShop) + ", " + Link(BuildingType.Hall) + ", "
                        + Link(BuildingType.JewelBaker);
                case BuildingType.AthensOlivePress:
                    // pluralName is used here so the road-connection sentence names the plural
                    // form of this same building.
                    return $"A {name} counts as a Road connection to all other {pluralName} in the city. Also gives +1 Buy/Sell trade bonus."
                        + " Harvests food in the river tile that it is built in."
                        + UpgradesTo() + " " + Link(BuildingType.OliveJarTrade) + " or " + Link(BuildingType.GrainStorage) + ".";
                case BuildingType.OliveJarTrade:
                    return $"A {name} provides +1 buy and +1 sell limit when trading with the Rival city. Having any {pluralName} also provides +1 "
                        + Sprite("coin") + "/turn every time someone makes a trade with the rival city (excluding the owner themselves)."
                        + " Harvests food in the river tile that it is built in."
                        + UpgradesFrom() + " " + Link(BuildingType.AthensOlivePress) + "." + UpgradesTo() + " " + Link(BuildingType.OliveExchange);
                case BuildingType.OliveExchange:
                    return $"A {name} provides +2 buy and +2 sell limit when trading with the Rival city. The {name} also provides +2 "
                        + Sprite("coin") + "/turn every time someone makes a trade with the rival city (excluding the owner themselves)."
                        + " Harvests food in the river tile that it is built in."
                        + UpgradesFrom() + " " + Link(BuildingType.OliveJarTrade) + ".";
                case BuildingType.GrainStorage:
                    return $"A {name} provides +1 Food/turn from each adjacent river tile with a Food resource icon."
                        + $" Provides an extra +1 Food/turn if adjacent to a {Link(BuildingType.WildWheatGrowth)}."
                        + " Can only be built in a River site. Does not connect to the road network of the city."
                        + UpgradesFrom() + " " + Link(BuildingType.AthensOlivePress) + "." + UpgradesTo() + " " + Link(BuildingType.WildWheatGrowth);
                case BuildingType.WildWheatGrowth:
                    // The interpolated Unique() is followed by a space, so the sentence that
                    // starts after the marker's line break begins with that space.
                    return $"{Unique()} A {name} provides +{5} Food/turn, as well as +1 Food/turn for each river tile in the city with a Food resource icon."
                        + $" Provides bonuses to adjacent {Link(BuildingType.GrainStorage, true)}. Can only be built in a River site. Does not connect to the road network of the city."
                        + UpgradesFrom() + Link(BuildingType.GrainStorage);
                // The braces only form a block around the break; control then goes to the
                // empty-string return.
                default:
                    {
                        break;
                    }
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns the description for one public work, made of the GetStages summary followed by
        /// text chosen per type. Some cases take their figures from PublicWorkRules methods, so
        /// their text follows those values; the others use numbers written in the literals.
        /// Unlisted types get an empty string, but only after GetStages has already run.
        /// </summary>
        public string GetText(PublicWorkType publicWork, float size)
        {
            // Set first for the same reason as in the building overload: Sprite reads _size, not
            // the size parameter.
            _size = size;
            string name = PublicWorkHelper.GetName(publicWork);
            // Evaluated before the switch, so it needs the type to be a key of _publicWorks even
            // when the switch would return string.Empty.
            string stages = GetStages(publicWork);
            // A new instance is made on every call. Its methods are called with the arguments
            // written below, including null where no specific building or state is passed.
            PublicWorkRules rules = new PublicWorkRules();

            switch (publicWork)
            {
                case PublicWorkType.Cathedral:
                    // Concatenating the int 10 with strings converts it to the text "10".
                    return stages + "Provides Provides +" + 10 + " prestige/turn.";
                case PublicWorkType.Aqueduct:
                    // After the stage summary comes prose that names the Well and the Aquifer
                    // through BuildingTypeHelper, so those names match the building texts.
                    return stages + $"Provides fresh water to all tiles connected to the {name} via an aqueduct line. "
                        + $"After 1 stage, all connected tiles count as having built a {BuildingTypeHelper.GetName(BuildingType.Well)}."
                          + $"After completing the second stage, provides the effect of a constructed {BuildingTypeHelper.GetName(BuildingType.Aquifer)}. The aqueduct stages don't take up a public work slot, but the {name} does."
                          + Environment.NewLine + " Client detail: Subsequent Aqueduct pieces are treated as public works with no stages, so you only need to construct the foundation.";
                case PublicWorkType.Coliseum:
                    // The influence and prestige figures come from the Temple methods with the
                    // flags written here. The penalty goes through Math.Abs so that "a loss of" is
                    // followed by a positive number; a penalty of -50, for example, is shown as
                    // 50.
                    return stages + $"When completed, the player who contributed the most stages gains +{rules.TempleCompletionInfluenceBonus(false)} influence (in the event of a draw, the city gets {rules.TempleCompletionPrestigeBonus(true)} prestige instead)."
                        + Environment.NewLine + "Failing to finish the " + name + " before the end of " + $"the game results in a loss of {Math.Abs(rules.TempleIncompletePrestigePenalty())} prestige."
                        + Environment.NewLine + "The " + name + " owner gets +1 influence/turn for each adjacent city tile they own, and +2 influence/turn for other adjacent city tiles."
                        + Environment.NewLine + "At the end of the turn, all players pay 1 ducat per 3 new workers added (rounded down). Place this money on the " + name + " tile."
                        + Environment.NewLine + "The " + name + " generates +2 prestige/turn for each 5 gold that it has on its tile."
                        + Environment.NewLine + "When pillaging a tile with a completed " + name + ", the attacker takes half the ducats on the tile (rounded down). The city loses 10 prestige.";
                case PublicWorkType.Circus:
                    // Every figure in this text is a literal, so changing the Circus rules
                    // elsewhere will not update this description.
                    return stages
                        + "May not be started until a " + PublicWorkHelper.GetName(PublicWorkType.Coliseum) + " has been finished."
                        + Environment.NewLine + "Failing to finish the " + name + " before the end of the game results in a loss of 100 prestige."
                        + Environment.NewLine + "Requires 1 stage for each 15 workers living in the city (rounded down), but no less than 5 stages."
                        + Environment.NewLine + "When completed, the player who contributed the most stages gains +5 influence/total stage (in the event of a draw, the city gets 2 prestige/ total stage instead)."
                        + Environment.NewLine + "The " + name + " owner gets +2 influence/turn for each adjacent city tile they own, and +3 influence/turn for other adjacent city tiles."
                        + Environment.NewLine + "At the end of the turn, all players pay 1 ducat per 3 workers new workers added (rounded down). Place double the amount of ducats on the " + name + " tile."
                        + Environment.NewLine + "The " + name + " generates +4 prestige/turn for each 5 gold that it has on its tile."
                        + Environment.NewLine + "When pillaging a completed " + name + ", the attacker takes half the ducats on the tile (rounded down). The city loses 20 prestige.";
                case PublicWorkType.Kronborg:
                    // Indented lines begin with spaces after each line break, which sets the bonus
                    // conditions apart from the rest of the text.
                    return stages
                        + "When completed, provides +2 prestige/turn to the city and +2 influence/turn to the owner (if any)."
                        + Environment.NewLine + "When completed, provides the following bonuses at the end of each turn:"
                        + Environment.NewLine + "   +4 prestige if a " + PublicWorkHelper.GetName(PublicWorkType.Circus) + " is placed (doesn't have to be complete) on an adjacent tile."
                        + Environment.NewLine + "   If a " + PublicWorkHelper.GetName(PublicWorkType.CityHall) + " is placed (doesn't have to be complete) on an adjacent tile, +4 influence to the respective owners (if any)."
                        + Environment.NewLine + "   +5 " + Sprite("coin") + " for each player if a " + BuildingTypeHelper.GetName(BuildingType.LoganariusHouse) 
                        + " is built on an adjacent tile, and an extra +5 " + Sprite("coin") + " for the " + BuildingTypeHelper.GetName(BuildingType.LoganariusHouse) + " owner."
                        + Environment.NewLine + "When completed, -2 prestige/turn for each adjacent tile with a building from the " 
                        + BuildingTypeHelper.GetName(BuildingType.SheetMill) + ", " + BuildingTypeHelper.GetName(BuildingType.CogBuilding) + ", "
                        + BuildingTypeHelper.GetName(BuildingType.Fort) + ", " + BuildingTypeHelper.GetName(BuildingType.FlaxWorks) + " chains."
                        + Environment.NewLine + "If the " + name + " incurs no prestige penalties, the city gains +X prestige/turn, where X is the number of bonus conditions met.";
                case PublicWorkType.CityHall:
                    // The two CityHallPrestigeBonus calls differ only in their boolean argument,
                    // so the text states both outcomes side by side.
                    return stages + "Each player pays 2 " + Sprite("coin")
                        + "/turn to the " + name + " owner. If a player doesn't have enough, they must buy with influence (including dipping into negative influence)."
                        + " If the " + name + " is built on a neutral tile, every player gets 2 " + Sprite("coin") + "/turn instead."
                        + $" Grants +{rules.CityHallPrestigeBonus(null, true)} prestige/turn if on a neutral tile, and +{rules.CityHallPrestigeBonus(null, false)}/turn otherwise.";
                case PublicWorkType.CastelOfGpsMoney:
                    // Both defence figures come from the Kronborg methods with a null argument;
                    // the prestige and influence numbers after them are literals.
                    return stages + $"When built on a neutral tile, gives a +{rules.KronborgNeutralDefenseBonus(null)}"
                        + " defense bonus to all adjacent tiles. "
                        + $"When built on a player owned tile, gives a +{rules.KronborgPlayerDefenseBonus(null)} defense bonus"
                        + " to all adjacent tiles owned by that player, including itself. Generates +5 prestige/turn."
                        + " If built on a non-neutral tile, generates +8 influence for the owner.";
                case PublicWorkType.MainPiazza:
                    // All five numbers shown come from LaRotonda methods, each called with null.
                    return stages
                        + $"Gives +{rules.LaRotondaInfluenceBonus(null)} influence/turn for the tile owner (if any)"
                        + $", as well as +{rules.LaRotondaPrestigeBonus(null)} prestige/turn. Adds +{rules.LaRotondaGatheringBonus(null)}/turn"
                        + $" extra resources on adjacent plains and wheat tiles (including on its' own) for any player."
                        + $"All adjacent {Sprite("wheat")} tiles with a gathering building provide +{rules.LaRotondaWaterWheelBonus(null)} if "
                        + $"{name} is connected to a {BuildingTypeHelper.GetName(BuildingType.Well)}, or +{rules.LaRotondaWaterMillBonus(null)} if connected to a {BuildingTypeHelper.GetName(BuildingType.Aquifer)}.";
                case PublicWorkType.Library:
                    // The discount is computed for BuildingType.Bank alone but is shown for both
                    // Bank and FinanceButtress. Likewise, the bonus figures below are computed for
                    // QualityManufactory and shown for all three buildings.
                    return stages
                        + $"Grants all players a {rules.BibliotekaDiscount(BuildingType.Bank, null)} "
                        + Sprite("coin") + $" discount for {Link(BuildingType.Bank, true)}/{Link(BuildingType.FinanceButtress, true)}."
                        + Environment.NewLine
                        + $"Adds +{rules.BibliotekaPrestigeBonus(BuildingType.QualityManufactory, null)} prestige/turn and +{rules.BibliotekaInfluenceBonus(BuildingType.QualityManufactory, null)}"
                        + $" influence/turn for all {Link(BuildingType.QualityManufactory, true)}/{Link(BuildingType.Bank, true)}/{Link(BuildingType.FinanceButtress, true)}, "
                        + $"and an extra +{rules.BibliotekaAdjacencyPrestigeBonus(BuildingType.QualityManufactory, null)} "
                        + $"prestige/turn and +{rules.BibliotekaAdjacencyInfluenceBonus(BuildingType.QualityManufactory, null)} "
                        + $"influence/turn if they are adjacent to the {name}."
                        + Environment.NewLine + $"The {name} also provides +{rules.BibliotekaCityPrestigeBonus(null)}, and the" 
                        + $" owner gains an additional +{rules.BibliotekaTileOwnerInfluenceBonus(null)} influence/turn.";
                case PublicWorkType.Korsor:
                    // Worker, prestige and influence figures come from the SanPietro methods with
                    // null. The interpolated Environment.NewLine puts the prestige sentence on its
                    // own line.
                    return stages 
                        + $"Adds {rules.SanPietroWorkerBonus(null)} "
                        + Sprite("ready", true) + $" (and an extra +{rules.SanPietroOwnerWorkerBonus(null)}"
                        + $" for the owner, if any) to the Idle Worker pool at the end of the turn that {name}"
                        + " was constructed, for each " + Link(BuildingType.PowerLoom) + " a player has upgraded."
                        + $"{Environment.NewLine}Adds +{rules.SanPietroPrestigeBonus(null)} prestige/turn and"
                        + $" +{rules.SanPietroInfluenceBonus(null)} influence/turn to the owner (if any).";
                case PublicWorkType.Coppersmelt:
                    // Only the last sentence draws numbers from PublicWorkRules, through the
                    // Carrariae methods; the placement rules before it are literal prose.
                    return stages + "Must be placed on a hill. When completed, adds " + Sprite("stone") 
                        + " to adjacent hills using the following rules: if on a neutral tile, placed "
                        + $"in all adjacent tiles (and its own tile). If placed on a tile owned by a player, only placed in tiles owned by the"
                        + $" player. Doesn't replace existing resources. Ownership calculated at completion of the final stage."
                        + $" The public work itself is treated like a {Link(BuildingType.JewelBaker)}. "
                        + $" Adds +{rules.CarrariaePrestigeBonus(null)} prestige/turn and +{rules.CarrariaeInfluenceBonus(null)} influence/turn.";
                default:
                    break;
            }

            return string.Empty;
        }

        /// <summary>
        /// Builds the info card for one rival city by passing a new RivalRuleText to the matching
        /// helper. A rival matched by none of the four comparisons gets the object back in the
        /// state its constructor leaves it.
        /// </summary>
        public RivalRuleText GetCityInfo(Rival rival, IRules rules, IGameState state)
        {
            // One new instance per call, so cards returned by earlier calls are never changed by
            // later ones.
            RivalRuleText result = new RivalRuleText();

            // Each helper gets the result by ref, so its field assignments reach the variable
            // returned below, whether RivalRuleText is a class or a struct.
            if (rival == Rival.Rome)
                RomeRuleText(ref result, rules, state);
            else if (rival == Rival.Milan)
                MilanRuleText(ref result, rules, state);
            else if (rival == Rival.Genoa)
                GenoaRuleText(ref result, rules, state);
            else if (rival == Rival.Florence)
                FlorenceRuleText(ref result, rules, state);

            return result;
        }

        /// <summary>
        /// Assigns new lists to all four list fields and a Strength string. Repeated calls
        /// therefore replace the entries each time instead of adding to them.
        /// </summary>
        private void RomeRuleText(ref RivalRuleText result, IRules rules, IGameState state)
        {
            // Sprite(ResourceType) draws irremissable at the enlarged size, so these icons depend
            // on the _size value left by the latest GetText call.
            result.FavourConditions = new List<string>
            {
                "+1 Favour for selling 3 " + Sprite(ResourceType.irremissable) +"/turn",
                "+2 Favour for selling 5 " + Sprite(ResourceType.irremissable) + "/turn"
            };
            result.RewardConditions = new List<string>
            {
                "Have a " + BuildingTypeHelper.GetName(BuildingType.Lodge),
                "Have a completed " + PublicWorkHelper.GetName(PublicWorkType.Coliseum)
            };
            result.Rewards = new List<string>
            {
                $"+{8} prestige/turn",
                $"+{2} " + Sprite(ResourceType.adaptable) + "/turn for all players",
                $"+{4} " + Sprite(ResourceType.irremissable) + " sell limit to Rome"
            };
            result.RaidRewards = new List<string>
            {
                "1 " + Sprite(ResourceType.bow) + " (per weapon)",
                "1 " + Sprite(ResourceType.irremissable) + " (per weapon)",
                $"+4 prestige (total)",
            };
            // Strength is worked out when this card is built, from rules.RivalStrength for Rome
            // and the game state passed in, followed by an enlarged iron icon.
            result.Strength = $"{rules.RivalStrength(Rival.Rome, state)} {Sprite(ResourceType.iron)}";
        }

        /// <summary>
        /// Fills the same five fields as the Rome helper, with Milan's entries and Milan's
        /// strength.
        /// </summary>
        private void MilanRuleText(ref RivalRuleText result, IRules rules, IGameState state)
        {
            result.FavourConditions = new List<string>
            {
                "+1 Favour if any 7 items traded with Milan",
                "+2 Favour if any 10 items traded with Milan"
            };
            result.RewardConditions = new List<string>
            {
                $"Sell {4} {Sprite(ResourceType.bow)}/turn",
                $"Buy any {6} items/turn",
                "Build a " + BuildingTypeHelper.GetName(BuildingType.LoganariusHouse)
            };
            // Sprite(ResourceType.influence) falls in the group drawn without enlargement, unlike
            // the bow icon used in the conditions above.
            result.Rewards = new List<string>
            {
                $"+1 " + Sprite(ResourceType.influence) +" sell price increase for Goods to all rivals",
                $"+2 sell limit on all resources to all rivals",
                $"+2 prestige for each player that profits from trading/turn"
            };
            result.RaidRewards = new List<string>
            {
                "2 " + Sprite(ResourceType.bow) + " (per weapon)",
                "2 prestige (total)",
            };
            // Calls rules.RivalStrength with Rival.Milan, so each card reports the strength of its
            // own city.
            result.Strength = $"{rules.RivalStrength(Rival.Milan, state)} {Sprite(ResourceType.iron)}";
        }

        /// <summary>
        /// Fills the same five fields for Genoa. The Rewards list here has two entries, each built
        /// from several concatenated pieces.
        /// </summary>
        private void GenoaRuleText(ref RivalRuleText result, IRules rules, IGameState state)
        {
            result.FavourConditions = new List<string>
            {
                "+1 Favour if a military building built/upgraded this turn",
                $"+2 Favour if Garrison increased by {10} or more this turn"
            };
            result.RewardConditions = new List<string>
            {
                $"Have a total garrison of {30} "+Sprite(ResourceType.iron),
                "Build " + PublicWorkHelper.GetName(PublicWorkType.CastelOfGpsMoney)
            };
            // The + at the end of a line continues the same element, so the first entry holds both
            // sentences about attacking another Rival.
            result.Rewards = new List<string>
            {
                $"+5 " + Sprite(ResourceType.iron) + 
                " when attacking another Rival. Count casualties first against these " + Sprite(ResourceType.iron),
                $"Spend 5 " + Sprite(ResourceType.influence) + $" to gain +1 {Sprite(ResourceType.iron)} in a non-Genoan" +
                $" campaign. These {Sprite(ResourceType.iron)}" + $" don't count for rewards."
            };
            result.RaidRewards = new List<string>
            {
                $"2 " + Sprite(ResourceType.iron) + " (per weapon)",
                $"+6 prestige (total)"
            };
            // Genoa's strength is taken from rules.RivalStrength with the state passed in, like
            // the other three rivals.
            result.Strength = $"{rules.RivalStrength(Rival.Genoa, state)} {Sprite(ResourceType.iron)}";
        }

        /// <summary>
        /// Fills the same five fields for Florence. Its RaidRewards list has one entry.
        /// </summary>
        private void FlorenceRuleText(ref RivalRuleText result, IRules rules, IGameState state)
        {
            result.FavourConditions = new List<string>
            {
                $"+1 Favour if an education building upgraded this turn",
                $"+2 Favour if {BuildingTypeHelper.GetName(BuildingType.FinanceButtress)} owned by the influence leader at the end of the turn."
            };
            // "OR" is a list entry of its own, placed between the two alternatives, so the list
            // holds three entries.
            result.RewardConditions = new List<string>
            {
                $"Complete " + PublicWorkHelper.GetName(PublicWorkType.Library),
                "OR",
                PublicWorkHelper.GetName(PublicWorkType.Library) + " started AND every city tile is adjacent to an education branch building."
            };
            // These reward lines name the buildings through BuildingTypeHelper as plain text, not
            // as links.
            result.Rewards = new List<string>
            {
                $"+1 influence/+1 prestige for each " + BuildingTypeHelper.GetName(BuildingType.QualityManufactory),
                $"+2 influence/+2 prestige for each " + BuildingTypeHelper.GetName(BuildingType.Bank),
                $"+3 influence/+3 prestige for " + BuildingTypeHelper.GetName(BuildingType.FinanceButtress)
            };
            result.RaidRewards = new List<string>
            {
                $"+2 " + Sprite(ResourceType.influence) + " (per weapon)"
            };
            result.Strength = $"{rules.RivalStrength(Rival.Florence, state)} {Sprite(ResourceType.iron)}";
        }

        /// <summary>
        /// Formats the stage summary that starts every public-work text, ending in a line break so
        /// the type-specific text begins on a new line. With Stages 3, InfluenceStage 2,
        /// PrestigeStage 1, PrestigeFoundation 4 and PrestigeCompletion 10, it yields lines showing
        /// 3 stages, a stage bonus of 2 influence and 1 prestige, a foundation bonus of 4 influence
        /// and 4 prestige, and a completion bonus of 10 prestige.
        /// </summary>
        private string GetStages(PublicWorkType publicWork)
        {
            // The dictionary indexer throws KeyNotFoundException for a type that was not supplied
            // at construction.
            PublicWork work = _publicWorks[publicWork];

            // The foundation influence is not read from the definition; it is always twice
            // InfluenceStage, so InfluenceStage 2 shows as 4.
            return $"Number of Stages: {work.MainPhase.Stages}" + Environment.NewLine
                + $"Stage bonus: {work.InfluenceStage} influence, {work.PrestigeStage} prestige." + Environment.NewLine
                + $"Foundation bonus: {2 * work.InfluenceStage} influence, {work.PrestigeFoundation} prestige." + Environment.NewLine
                + $"Completion bonus: {work.PrestigeCompletion} prestige." + Environment.NewLine;
        }

        /// <summary>
        /// Passes building and plural flag straight to TextUtilities.Link; the default is the
        /// singular form.
        /// </summary>
        private string Link(BuildingType building, bool plural = false)
        {
            return TextUtilities.Link(building, plural);
        }

        /// <summary>
        /// Wraps the marker in &lt;i&gt; tags and ends it with a line break, so whatever follows
        /// starts on the next line.
        /// </summary>
        private string Unique()
        {
            return "<i>Unique.</i>" + Environment.NewLine;
        }

        /// <summary>
        /// The four heading helpers differ only in the title they pass to Heading, so all of them
        /// render at the same level.
        /// </summary>
        private string UpgradesFrom()
        {
            return Heading("Upgrades from");
        }

        private string UpgradesTo()
        {
            return Heading("Upgrades to");
        }

        private string RiverBonus()
        {
            return Heading("River Bonus");
        }

        private string ConnectionBonus()
        {
            return Heading("Connection Bonus");
        }

        /// <summary>
        /// Every heading in this class goes through here with level 1. Changing the level here
        /// changes all four headings at once.
        /// </summary>
        private string Heading(string title)
        {
            return TextUtilities.Heading(title, 1);
        }

        /// <summary>
        /// Enlarged icons are passed _size + 15, so 45 when _size is 30 and 55 after GetText(...,
        /// 40). Icons that are not enlarged are passed 0, whatever _size holds.
        /// </summary>
        private string Sprite(string sprite, bool increase = false)
        {
            return TextUtilities.Sprite(sprite, increase ? _size + 15 : 0);
        }

        /// <summary>
        /// Maps a resource type to a sprite name with TextUtilities.SpriteToName. Five types
        /// (fleece, textiles, adaptable, gold, influence) are drawn at the plain size, six (iron,
        /// bow, wheat, metalware, irremissable, arms) at the enlarged size, and any other type
        /// yields an empty string, so no icon appears in the text.
        /// </summary>
        private string Sprite(ResourceType type)
        {
            switch (type)
            {
                case ResourceType.fleece:
                case ResourceType.textiles:
                case ResourceType.adaptable:
                case ResourceType.gold:
                case ResourceType.influence:
                    // Calls the string overload with increase left false, so the size passed on is
                    // 0.
                    return Sprite(TextUtilities.SpriteToName(type));
                case ResourceType.iron:
                case ResourceType.bow:
                case ResourceType.wheat:
                case ResourceType.metalware:
                case ResourceType.irremissable:
                case ResourceType.arms:
                    // Calls the string overload with increase true, so the size passed on is _size
                    // + 15.
                    return Sprite(TextUtilities.SpriteToName(type), true);
                default:
                    // Returns an empty string rather than throwing, so a rival card that uses an
                    // unmapped resource type simply shows no icon in that place.
                    return "";
            }
        }
    }
}
