/*
 * Builds the help text shown for buildings, public works and rival cities, as strings with
 * rich-text tags for colour, underlined links, bold headings, italics and sized sprite icons. The
 * two GetText overloads use a switch to pick a fixed paragraph for each enum value. They fill in
 * display names from GetName, numbers from RuleConstants or PublicWorkRules, and the small markup
 * helpers at the end of the class. GetCityInfo fills a RivalRuleText with favour, reward, raid and
 * strength lines for one of four rivals, with strength growing with player count. Each GetText
 * call stores its size in a field, and every enlarged sprite built afterwards uses it, including
 * those in the rival text.
 */
using RulesLibrary.Contracts;
using RulesLibrary.Implementations;
using RulesLibrary.Rules;
using System;
using System.Collections.Generic;
using TransportTypes.GameTypes;
using TransportTypes.Helpers;

/// <summary>
/// An instance holds mutable state in _size, so the icon size in any result depends on the most
/// recent GetText call made on the same instance.
/// </summary>
public class NoConvertRuleText : IRuleText
{
    /// <summary>
    /// Public work definitions keyed by type. GetStages reads the stage count and per-stage
    /// influence from here, so every PublicWorkType passed to the public-work GetText must have an
    /// entry or the dictionary indexer throws KeyNotFoundException.
    /// </summary>
    private Dictionary<PublicWorkType, PublicWork> _publicWorks;
    /// <summary>
    /// Base text size for enlarged sprites. It starts at 30 and is replaced by the size argument of
    /// each GetText call; Sprite adds 15 to it, so the default gives &lt;size=45&gt;.
    /// </summary>
    private float _size = 30;

    /// <summary>
    /// Stores the caller's dictionary instance rather than a copy, so later changes to that
    /// dictionary appear in the stage header text.
    /// </summary>
    public NoConvertRuleText(Dictionary<PublicWorkType, PublicWork> publicWorks)
    {
        _publicWorks = publicWorks;
    }

    /// <summary>
    /// Returns the description for one building type. Most cases end with bold "Upgrades from" and
    /// "Upgrades to" lines, each followed by a link to the neighbouring building in its upgrade
    /// chain. BuildingType.none and any value without a case fall through to an empty string.
    /// </summary>
    public string GetText(BuildingType building, float size)
    {
        // Must be set before the switch, because each interpolated string calls Sprite, which
        // reads _size at the moment the string is built.
        _size = size;

        // The singular display name is used in most sentences; the plural form is read only by the
        // Monument entries.
        string singularName = building.GetName(false);
        string pluralName = building.GetName(true);

        // Set only by the School, College and University cases, where it decides whether the
        // prestige clause is printed.
        bool bothRuleTypes = false;
        switch (building)
        {
            case BuildingType.Housing:
                // Worker icons use the enlarged "ready" sprite. Heading starts a new line, so this
                // text ends the Busy Pool sentence and then shows a bold "Upgrades from:" line
                // followed by a Metropolis link.
                return $"An {singularName} adds 3 {Sprite("ready", true)} once to the Idle Worker pool at the end of the turn. " +
                    $"Gives +1 influence/turn if on the same tile as another building in the Housing track. " +
                    $"When built on a Building slot, 2 {Sprite("ready", true)} are placed in the Busy Pool.{UpgradesFrom()} {Link(BuildingType.Metropolis)}.";
            case BuildingType.City:
                return $"An {singularName} moves 1 {Sprite("ready", true)} from the Idle to the Ready pool for free at the end of the turn. " +
                    $"{UpgradesFrom()} {Link(BuildingType.School)}.{UpgradesTo()} {Link(BuildingType.Town)}";
            case BuildingType.Mine:
                // Iron, gold and stone icons are drawn at normal size, unlike the enlarged goods
                // icons such as weapons and tools.
                return $"A {singularName} increases the amount of {Sprite("iron")}, {Sprite("gold")}, or {Sprite("stone")} gathered from a tile by 1. " +
                    $"Extra +1 {Sprite("iron")}/{Sprite("gold")}/{Sprite("stone")} when on a hill.{UpgradesTo()} {Link(BuildingType.MineAdvanced)}.";
            case BuildingType.Fort:
                // Carries two headings, Upgrades to and then River Bonus. Each starts on its own
                // line because Heading begins with a newline.
                return $"Each {singularName} provides the owner a +1 bonus when pillaging adjacent tiles, and a +1 bonus when defending against pillages in " +
                    $"adjacent tiles (including the {singularName}' tile).  Each {singularName} produces 1 {Sprite("weapon", true)} from 2 {Sprite("iron", true)} every turn." +
                    $"{UpgradesTo()} {Link(BuildingType.Citadel)}.{RiverBonus()} +1 Defensiveness on adjacent river tiles.";
            case BuildingType.Town:
                // Unique() puts an italic "Unique." line before the description.
                return $"{Unique()}The {singularName} moves 2 {Sprite("ready", true)} from the Idle to the Ready pool for free at the end of the turn. " +
                    $"{UpgradesFrom()} {Link(BuildingType.City)}.";
            case BuildingType.Village:
                return $"A {singularName} provides +1 Worker at the end of the turn it is built. " +
                    $"A free {singularName} is placed on the tile when it is purchased. Gives +1 influence/turn if on the same tile as another building in the Housing track." +
                    $"{UpgradesTo()} {Link(BuildingType.Metropolis)}.";
            case BuildingType.Life:
                // Link with plural set shows the plural display name inside the link, while the
                // link id stays the lowercased enum name.
                return $"Each {singularName} provides +2 prestige/turn and +3 influence/turn. The player with the most {Link(BuildingType.Life, true)} at the end of the turn receives an extra +5 influence. If two or more players are tied, no bonus is awarded. " +
                    $"Gives +3 influence/turn and +2 prestige/turn if located on the same tile as another {singularName}.{UpgradesFrom()} {Link(BuildingType.Metropolis)}.";
            case BuildingType.Metropolis:
                return $"A {singularName} adds 1 {Sprite("ready", true)} once to the Idle Worker pool at the end of the turn. " +
                    $"Gives +1 influence/turn if on the same tile as another building in the Housing track." +
                    $"{UpgradesFrom()} {Link(BuildingType.Village)}.{UpgradesTo()} {Link(BuildingType.Housing)} or {Link(BuildingType.Life)}";
            case BuildingType.Chain:
                // Environment.NewLine puts the base conversion and the River bonus on separate
                // lines.
                return $"Each {singularName} converts 2 {Sprite("iron")} into 1 {Sprite("tool", true)} every turn.{Environment.NewLine}Converts into 2 {Sprite("tool", true)}/turn if on the same tile as a {Link(BuildingType.River)}.{UpgradesTo()} {Link(BuildingType.Armory)} or {Link(BuildingType.Wainwright)}.";
            case BuildingType.Forge:
                // The longest production entry. It gives the base conversion, then the iron bonus
                // with its River, RiverBridge and deposit add-ons, each on its own line before the
                // Upgrades from heading.
                return $"The {singularName} converts 2 {Sprite("iron")} into 1 {Sprite("tool", true)} every turn. " +
                    $"Converts into 2 {Sprite("tool", true)}/turn if on the same tile as a {Link(BuildingType.River)}.{Environment.NewLine}The {singularName} adds +3{Sprite("iron")}/turn if the owner had any {Sprite("iron")} at the start of the End Phase.{Environment.NewLine}" +
                    $"Adds +1 more {Sprite("iron")}/turn if on the same tile as a {Link(BuildingType.River)} or +2 more {Sprite("iron")}/turn if on the same tile as a {Link(BuildingType.RiverBridge)}.{Environment.NewLine}" +
                    $"Adds +2 more {Sprite("iron")}/turn if connected to a worked {Sprite("iron")} deposit (the deposit must have any Gathering building).{UpgradesFrom()} {Link(BuildingType.Armory)}.";
            case BuildingType.Mint:
                return $"A {singularName} provides +5 {Sprite("coin")}/turn if the owner has a tile with {Sprite("gold")}, +3 {Sprite("coin")}/turn otherwise. Every " +
                    $"{singularName} after the first that a player owns provides -2 prestige/turn.{UpgradesFrom()} {Link(BuildingType.Goldsmith)}.{UpgradesTo()} {Link(BuildingType.Market)}.";
            case BuildingType.Workshop:
                // The Forge and Armory adjacency bonuses are listed separately and stated to
                // stack. With no River and next to both, the text adds up to 3 + 2 + 1 = 6 tools
                // for 1 iron.
                return $"A {singularName} provides the owner +3 {Sprite("tool", true)}/turn for 1 {Sprite("iron")}.{Environment.NewLine}Produces an extra +1 {Sprite("tool", true)}/turn if " +
                    $"on the same tile as {Link(BuildingType.River)}or an extra +2 {Sprite("tool", true)}/turn if on the same tile as {Link(BuildingType.RiverBridge)}.{Environment.NewLine}" +
                    $"Produces an extra +2 {Sprite("tool", true)}/turn if adjacent to a {Link(BuildingType.Forge)}{Environment.NewLine}Produces an extra +1 {Sprite("tool", true)}/turn if adjacent to at least 1 " +
                    $"{Link(BuildingType.Armory)}. The adjacency bonuses stack.{UpgradesFrom()} {Link(BuildingType.Wainwright)}.";
            case BuildingType.Architect:
                // Architect is reached from GoldExporter and leads to GreatArchitect, so its text
                // carries both headings.
                return $"Each {singularName} converts 2 {Sprite("timber")} into 1 {Sprite("scaffolds", true)}/turn. " +
                    $"Each {singularName} also provides a discount of -1 {Sprite("timber")} and -1 {Sprite("stone")} for all construction. " +
                    $"Allows for the construction of 2 Cranes/turn.{UpgradesFrom()} {Link(BuildingType.GoldExporter)}.{UpgradesTo()} {Link(BuildingType.GreatArchitect)}.";
            case BuildingType.GreatArchitect:
                // The single-instance upgrade of Architect. It doubles scaffold output and
                // describes owner-specific crane pricing.
                return $"{Unique()} The {singularName} converts 2 {Sprite("timber")} into 2 {Sprite("scaffolds", true)}/turn." +
                        $"The {singularName} also provides a discount of -1 "+
                    $"{Sprite("timber")} and -1 {Sprite("stone")} for all construction.{Environment.NewLine}Allows for the construction of 3 Cranes/turn, and changes the cost of cranes to "+
                    $"3 {Sprite("coin")} for the owner, and 4 {Sprite("coin")} for other players. The owner receives 1 free Crane/turn.{UpgradesFrom()} {Link(BuildingType.Architect)}.";
            case BuildingType.MasonLodge:
                // The MasonLodge discount is -2 stone and -2 timber, against -1 for Architect and
                // GoldExporter; Guild below raises it to -3 for its owner.
                return $"Each {singularName} converts 2 {Sprite("stone")} into 1 {Sprite("sculpture", true)}/turn. " +
                    $"Also provides a -2 {Sprite("stone")} and a -2 {Sprite("timber")} discount for construction. " +
                    $"Allows the purchase of 1 Crane/turn. Roads are 1 {Sprite("coin", true)} cheaper when either tile is adjacent to any {singularName}" +
                    $".{UpgradesFrom()} {Link(BuildingType.GoldExporter)}.{UpgradesTo()} {Link(BuildingType.Guild)}";
            case BuildingType.Bank:
                // Bank sits between Goldsmith and MonacoBank in its chain.
                return $"A {singularName} consumes 1 {Sprite("gold")} and makes 2 {Sprite("jewellery", true)}. It also provides the owner with +1 {Sprite("coin")} " +
                    $"whenever anyone uses {Sprite("sculpture", true)} during construction.{UpgradesFrom()} {Link(BuildingType.Goldsmith)}.{UpgradesTo()} {Link(BuildingType.MonacoBank)}.";
            case BuildingType.MonacoBank:
                // X is written literally as text; the current player count is not filled in here.
                return $"{Unique()}The {singularName} raises the Rival trading limit by +X/turn, where X is the number of players. The owner's limit is raised by an additional +2/turn. " +
                    $"The owner also sells all resources to the Rival for 1 {Sprite("coin")} more. It also provides +3 influence/turn. {UpgradesFrom()} {Link(BuildingType.Bank)}.";
            case BuildingType.Goldsmith:
                // Goldsmith has no Upgrades from heading, only two upgrade targets.
                return $"A {singularName} consumes 1 {Sprite("gold")} and makes 1 {Sprite("jewellery", true)}.{UpgradesTo()} {Link(BuildingType.Mint)} or {Link(BuildingType.Bank)}.";
            case BuildingType.Armory:
                return $"Each {singularName} converts 2 {Sprite("iron")} into 1 {Sprite("tool", true)} every turn. " +
                    $"Converts into 2 {Sprite("tool", true)}/turn if on the same tile as a {Link(BuildingType.River)}.{Environment.NewLine}" +
                    $" {singularName} adds +2{Sprite("iron")}/turn if the owner had any {Sprite("iron")} at the start of the End Phase.{Environment.NewLine}" +
                    $"Adds +1 more {Sprite("iron")}/turn if on the same tile as a {Link(BuildingType.River)}.{Environment.NewLine}" +
                    $"Adds +1 more {Sprite("iron")}/turn if connected to a worked {Sprite("iron")} deposit " +
                    $"(the deposit must have any Gathering building).{UpgradesTo()} {Link(BuildingType.Forge)}.";
            case BuildingType.Mine2:
                // Mine2 is described as a general gatherer that matches Mine on iron, gold or
                // stone. Both lead to MineAdvanced.
                return $"A {singularName} increases the amount of Natural Resources gathered from a tile " +
                    $"by 1. Functions identically to a {Link(BuildingType.Mine)} when built on top of " +
                    $"{Sprite("iron")}, {Sprite("gold")}, or {Sprite("stone")}.{UpgradesTo()} {Link(BuildingType.MineAdvanced)}.";
            case BuildingType.MineAdvanced:
                // MineAdvanced lists two predecessors, Mine2 and Mine, joined with "or".
                return $"A {singularName} increases the amount of Natural Resources gathered from a tile by 2. " +
                    $"Extra +1 {Sprite("iron")}/{Sprite("gold")}/{Sprite("stone")} when on a hill.{UpgradesFrom()} {Link(BuildingType.Mine2)} or {Link(BuildingType.Mine)}.{UpgradesTo()} {Link(BuildingType.Mine3)}.";
            case BuildingType.Mine3:
                return $"A {singularName} increases the amount of raw materials gathered from a tile by 3. " +
                    $"Extra +1 {Sprite("iron")}/{Sprite("gold")}/{Sprite("stone")} when on a hill.{UpgradesFrom()} {Link(BuildingType.MineAdvanced)}.";
            case BuildingType.Citadel:
                // Citadel is the attack branch from Fort; Citadel2 below is the defence branch.
                return $"A {singularName} provides the owner a +2 bonus when pillaging adjacent tiles. Each {singularName} produces 2 {Sprite("weapon", true)} from 2 {Sprite("iron", true)} every turn.{UpgradesFrom()} {Link(BuildingType.Fort)}.{UpgradesTo()} {Link(BuildingType.CitadelCannons)}.";
            case BuildingType.Citadel2:
                return $"A {singularName} provides the owner a +2 bonus when defending against pillages in adjacent tiles (including the tile the {singularName} is on).{Environment.NewLine}" +
                    $"A {singularName} also provides +2 influence/turn for each unique neighbour, including the owner, but not including the tile the {singularName} is built on.{Environment.NewLine}" +
                    $"Each {singularName} produces 1 {Sprite("weapon", true)} from 2 {Sprite("iron", true)} every turn.{UpgradesFrom()} {Link(BuildingType.Fort)}.{UpgradesTo()} {Link(BuildingType.Fortress)}.{RiverBonus()} +2 Defensiveness if built on a River site.{ConnectionBonus()} +1 Defensiveness if connected by an unpillaged road to another Fort the player owns.";
            case BuildingType.CitadelCannons:
                // The Environment.NewLine pair leaves a blank line before the weapon production
                // sentence.
                return $"{Unique()}The {singularName} provides the owner a +4 bonus when pillaging adjacent tiles. {Environment.NewLine}" +
                    $"The {singularName} provides the owner a  +1 bonus when pillaging any other tile.{Environment.NewLine}{Environment.NewLine}" +
                    $"Each {singularName} produces 4 {Sprite("weapon", true)} from 2 {Sprite("iron", true)} every turn." +
                    $"The {singularName} provides +1 influence/turn for each unique neighbour, including the owner, but not including the tile the {singularName} is built on.{UpgradesFrom()} {Link(BuildingType.Citadel)}.";
            case BuildingType.Fortress:
                // The adjacency bonus refers to Citadel2 through a link, so the reader can jump to
                // that entry.
                return $"{Unique()}The {singularName} provides the owner a +4 bonus when defending against pillages in adjacent tiles (including the tile the " +
                    $"{singularName} is on). {Environment.NewLine}"+
                    $"The {singularName} provides the owner a +1 bonus when defending against pillages in any other tile.{Environment.NewLine}"+
                    $"The {singularName} provides +3 influence/turn for each unique neighbour, including the owner, but not including the tile the " +
                    $"{singularName} is built on. A {singularName} now gives +2 defensiveness if built on a river site. If it is adjacent to at least 1 " +
                    $"{Link(BuildingType.Citadel2)}, it gains an extra +2 defensiveness.{Environment.NewLine}"+
                    $"Each {singularName} also produces 3 {Sprite("weapon", true)} from 2 {Sprite("iron", true)} every turn.{UpgradesFrom()} {Link(BuildingType.Citadel2)}.";
            case BuildingType.School:
                // True only when both constants are positive. With influence 2 and prestige 1 the
                // text reads "+2 influence/turn and +1 prestige/turn". With prestige 0 the second
                // clause is empty. With influence 0 the first clause is empty, and the prestige
                // clause is also dropped because both values must be positive.
                bothRuleTypes = RuleConstants.SchoolInfluence > 0 && RuleConstants.SchoolPrestige > 0;
                return $"A {singularName} provides {(RuleConstants.SchoolInfluence > 0 ? $"+{RuleConstants.SchoolInfluence} influence/turn": "")} {(bothRuleTypes ? $"and +{RuleConstants.SchoolPrestige} prestige/turn" : "")}" +
                    $".{UpgradesTo()} {Link(BuildingType.College)} or {Link(BuildingType.City)}.";
            case BuildingType.College:
                // Same pattern as School, driven by the College constants.
                bothRuleTypes = RuleConstants.CollegeInfluence > 0 && RuleConstants.CollegePrestige > 0;
                return $"A {singularName} provides {(RuleConstants.CollegeInfluence > 0 ? $"+{RuleConstants.CollegeInfluence} influence/turn" : "")} {(bothRuleTypes ? $"and +{RuleConstants.CollegePrestige} prestige/turn" : "")}" +
                    $".{UpgradesFrom()} {Link(BuildingType.School)}.{UpgradesTo()} {Link(BuildingType.University)}.";
            case BuildingType.University:
                // Same pattern again, driven by the University constants.
                bothRuleTypes = RuleConstants.UniversityInfluence > 0 && RuleConstants.UniversityPrestige > 0;
                return $"A {singularName} provides {(RuleConstants.UniversityInfluence > 0 ? $"+{RuleConstants.UniversityInfluence} influence/turn" : "")} {(bothRuleTypes ? $"and +{RuleConstants.UniversityPrestige} prestige/turn" : "")}" +
                    $".{UpgradesFrom()} {Link(BuildingType.School)}.{UpgradesTo()} {Link(BuildingType.University)}.";
            case BuildingType.Market:
                // The share rule is only described here, not computed. For example, a Supply
                // earning 14 coin split among 3 Market owners gives 14 / 2 = 7, then 7 / 3 = 2
                // after rounding down.
                return $"Each {singularName} provides the owner +6 {Sprite("coin")}/turn. The owner also receives a share of the profits the City Supply. " +
                    $"This share is calculated as half the {Sprite("coin")} earned by the Supply this turn, divided by the number of players who own a {singularName}, rounded down." +
                    $"{UpgradesFrom()} {Link(BuildingType.Mint)}";
            case BuildingType.Wainwright:
                // Same layout as Workshop with a base of +2 tools. Wainwright is reached from
                // Chain and leads to Workshop.
                return $"A {singularName} provides the owner +2 {Sprite("tool", true)}/turn for 1 {Sprite("iron")}.{Environment.NewLine}Produces an extra +1 {Sprite("tool", true)}/turn if on the same tile as {Link(BuildingType.River)}."+
                    $"{Environment.NewLine}Produces an extra +2 {Sprite("tool", true)}/turn if adjacent to a {Link(BuildingType.Forge)}{Environment.NewLine}Produces an extra +1 {Sprite("tool", true)}/turn if adjacent to at least 1 {Link(BuildingType.Armory)}. The adjacency bonuses stack.{UpgradesFrom()} {Link(BuildingType.Chain)}.{UpgradesTo()} {Link(BuildingType.Workshop)}..";
            case BuildingType.Guild:
                // Guild gives its owner a larger discount and free roads, and gives other players
                // a smaller discount.
                return $"{Unique()}The {singularName} converts 2 {Sprite("stone")} into 2 {Sprite("sculpture", true)}/turn. Also provides a -3 {Sprite("stone")} and a -3 {Sprite("timber")} construction discount for the owner " +
                    $"and a -1 {Sprite("stone")} and a -1 {Sprite("timber")} construction discount for all other players. Allows the purchase of 1 Crane/turn. " +
                    $"Roads don't cost any {Sprite("coin", true)} for the owner, and are 1 {Sprite("coin", true)} cheaper for other players. Additionally provides +4 influence/turn.{UpgradesFrom()} {Link(BuildingType.MasonLodge)}.";
            case BuildingType.GoldExporter:
                // GoldExporter starts the construction branch, leading to either Architect or
                // MasonLodge.
                return $"A {singularName} provides a -1 {Sprite("stone")} and a -1 {Sprite("timber")} discount for construction. Allows for the construction of 1 Crane/turn. " +
                    $"{UpgradesTo()} {Link(BuildingType.Architect)} or {Link(BuildingType.MasonLodge)}";
            case BuildingType.River:
                // Lists, as links, the buildings that get river efficiency bonuses. This entry has
                // no Upgrades headings.
                return $"A {singularName} is a building that can be built on river sites. Provides efficiency bonuses to" +
                    $"any {Link(BuildingType.Forge)}, {Link(BuildingType.Armory)}, " +
                    $"{Link(BuildingType.Chain)}, {Link(BuildingType.Wainwright)}, {Link(BuildingType.Workshop)}, {Link(BuildingType.Architect)}, {Link(BuildingType.GreatArchitect)}, {Link(BuildingType.MineAdvanced)}, {Link(BuildingType.Mine2)}, {Link(BuildingType.Mine)}, {Link(BuildingType.Mine3)}";
            case BuildingType.RiverBridge:
                // A shorter list than River, naming the buildings with a RiverBridge-specific
                // bonus.
                return $"A {singularName} is a building that can be built on river sites. Provides efficiency bonuses to" +
                    $"any {Link(BuildingType.Forge)}, {Link(BuildingType.Workshop)}, {Link(BuildingType.GreatArchitect)}, {Link(BuildingType.Mine3)}";
            case BuildingType.Monument:
                // Uses pluralName because the road connection links to every Monument in the city.
                return $"A {singularName} counts as a Road connection to all other {pluralName} in the city. Also gives +1 Buy/Sell trade bonus. Harvests food in the river tile that it is built in." +
                    $"{UpgradesTo()} {Link(BuildingType.MonumentPlus)} or {Link(BuildingType.NeptunesFountain)}.";
            case BuildingType.MonumentPlus:
                // The coin bonus applies to having any MonumentPlus, hence the plural name.
                return $"A {singularName} provides +1 buy and +1 sell limit when trading with the Rival city. Having any {pluralName} also provides +1 " +
                    $"{Sprite("coin")}/turn every time someone makes a trade with the rival city (excluding the owner themselves). Harvests food in the river tile that it is built in." +
                    $"{UpgradesFrom()} {Link(BuildingType.Monument)}.{UpgradesTo()} {Link(BuildingType.MonumentPlusPlus)}";
            case BuildingType.MonumentPlusPlus:
                return $"A {singularName} provides +2 buy and +2 sell limit when trading with the Rival city. The {singularName} also provides +2 " +
                    $"{Sprite("coin")}/turn every time someone makes a trade with the rival city (excluding the owner themselves). Harvests food in the river tile that it is built in." +
                    $"{UpgradesFrom()} {Link(BuildingType.MonumentPlus)}.";
            case BuildingType.NeptunesFountain:
                // Food bonuses depend on adjacent river tiles and on an adjacent NeptunesFortress,
                // which links forward to that entry.
                return $"A {singularName} provides +1 Food/turn from each adjacent river tile with a Food resource icon. " +
                    $"Provides an extra +1 Food/turn if adjacent to a {Link(BuildingType.NeptunesFortress)}. " +
                    $"Can only be built in a River site. Does not connect to the road network of the city." +
                    $"{UpgradesFrom()} {Link(BuildingType.Monument)}.{UpgradesTo()} {Link(BuildingType.NeptunesFortress)}";
            case BuildingType.NeptunesFortress:
                // The plural link to NeptunesFountain points back to the building this one
                // upgrades from.
                return $"{Unique()} A {singularName} provides +3 Food/turn, as well as +1 Food/turn for each river tile in the city with a Food resource icon. " +
                    $"Provides bonuses to adjacent {Link(BuildingType.NeptunesFountain, true)}. Can only be built in a River site. " +
                    $"Does not connect to the road network of the city.{UpgradesFrom()}{Link(BuildingType.NeptunesFountain)}";
            case BuildingType.none:
            // none and any value without a case leave the switch and return string.Empty below.
            default:
                break;
        }

        return string.Empty;
    }

    /// <summary>
    /// Returns the description for a public work, starting with the stage summary from GetStages.
    /// As in the building overload, size is stored first so Sprite calls in the case strings use
    /// it.
    /// </summary>
    public string GetText(PublicWorkType publicWork, float size)
    {
        _size = size;
        string name = publicWork.GetName();
        // Runs before the switch, so the dictionary lookup happens even for PublicWorkType.none; a
        // missing key throws instead of reaching the empty-string return.
        string stages = GetStages(publicWork);
        // A new PublicWorkRules supplies the Temple numbers; the other public works have their
        // numbers written directly into the text.
        PublicWorkRules rules = new PublicWorkRules();
        switch (publicWork)
        {
            case PublicWorkType.Temple:
                // The draw case uses TempleCompletionPrestigeBonus(true) and the winner uses
                // TempleCompletionInfluenceBonus(false). The incomplete penalty goes through
                // Math.Abs, so a rule returning -30 still reads "a loss of 30 prestige".
                return $"{stages}When completed, the player who contributed the most stages gains +{rules.TempleCompletionInfluenceBonus(false)} influence " +
                    $"(in the event of a draw, the city gets {rules.TempleCompletionPrestigeBonus(true)} prestige instead)." +
                    $"{Environment.NewLine}Building the foundation provides +{rules.TempleFoundationPerTurnBonus()} prestige/turn. Failing to finish the {name} before the end of " +
                    $"the game results in a loss of {Math.Abs(rules.TempleIncompletePrestigePenalty())} prestige.{Environment.NewLine}The {name} owner gets +1 influence/turn for each adjacent city tile they own, " +
                    $"and +2 influence/turn for other adjacent city tiles.{Environment.NewLine}At the end of the turn, all players pay 1 ducat per 3 new workers added (rounded down). " +
                    $"Place this money on the {name} tile.{Environment.NewLine}The {name} generates +2 prestige/turn for each 5 gold that it has on its tile.{Environment.NewLine}When pillaging a tile with a completed {name}, " +
                    $"the attacker takes half the ducats on the tile (rounded down). The city loses 10 prestige.";
            case PublicWorkType.Cathedral:
                // Stage rule worked through: 90 workers gives 90 / 15 = 6 stages, while 60 workers
                // gives 4, which is raised to the minimum of 5. The Temple name comes from
                // GetName, so the prerequisite wording follows that display name.
                return $"{stages}May not be started until a {PublicWorkType.Temple.GetName()} has been finished.{Environment.NewLine}Building the foundation provides +10 prestige/turn. Failing to finish the {name} before the" +
                    $" end of the game results in a loss of 100 prestige.{Environment.NewLine}Requires 1 stage for each 15 workers living in the city (rounded down), but no less than 5 stages.{Environment.NewLine}" +
                    $"When completed, the player who contributed the most stages gains +5 influence/total stage (in the event of a draw, the city gets 2 prestige/ total stage instead)." +
                    $"{Environment.NewLine}The {name} owner gets +2 influence/turn for each adjacent city tile they own, and +3 influence/turn for other adjacent city tiles." +
                    $"{Environment.NewLine}At the end of the turn, all players pay 1 ducat per 3 workers new workers added (rounded down). Place double the amount of ducats on the {name} tile." +
                    $"{Environment.NewLine}The {name} generates +4 prestige/turn for each 5 gold that it has on its tile.{Environment.NewLine}When pillaging a completed {name}, " +
                    $"the attacker takes half the ducats on the tile (rounded down). The city loses 20 prestige.";
            case PublicWorkType.Piazza:
                // The chain names in the penalty line are plain GetName text, not links. X counts
                // the adjacency bonus conditions listed above it.
                return $"{stages}When completed, provides +2 prestige/turn to the city and +2 influence/turn to the owner.{Environment.NewLine}" +
                    $"When completed, provides the following bonuses:{Environment.NewLine}" +
                    $"   +4 prestige/turn if a Cathedral is built on an adjacent tile.{Environment.NewLine}" +
                    $"   +4 influence/turn to the owner if a Town Hall is built on an adjacent tile.{Environment.NewLine}" +
                    $"   +5 ducats/turn for each player if a Grand Bazaar is built on an adjacent tile.{Environment.NewLine}" +
                    $"When completed, -2 prestige/turn for each adjacent tile with a building from the " +
                    $"{BuildingType.Chain.GetName()}, {BuildingType.GoldExporter.GetName()}, {BuildingType.Fort.GetName()}, {BuildingType.Mine.GetName()} chains." +
                    $"{Environment.NewLine}If the {name} incurs no prestige penalties, the city gains +X prestige/turn, where X is the number of bonus conditions met.";
            case PublicWorkType.Malecon:
                // Coin flows to the owner on an owned tile, or to every player on a neutral tile,
                // with prestige set by the same condition.
                return $"{stages}Each player pays 2 {Sprite("coin")}/turn to the {name} owner, if able. If the {name} is built on a neutral tile, every player gets 2 {Sprite("coin")}/turn instead. Grants +4 prestige/turn if on a neutral tile, and +2/turn otherwise.";
            case PublicWorkType.FortConstruction:
                // The influence grant depends on a non-neutral tile, meaning the work has an
                // owner.
                return $"{stages}Gives a +3 defense bonus to all adjacent tiles, including itself. Generates +5 prestige/turn. If built on a non-neutral tile, generates +8 influence for the owner.";
            case PublicWorkType.Aqueducts:
                // The resource bonus applies to adjacent plain tiles and the work's own tile, for
                // any player.
                return $"{stages}Gives +2 influence/turn for the tile owner (if any), as well as +4 prestige/turn. Adds +1/turn extra resources on adjacent plain tiles (including on its' own) for any player.";
            case PublicWorkType.TheatreConstruction:
                // Plural links to the education buildings let the reader open each one from the
                // discount and bonus sentences.
                return $"{stages}Grants a 3 {Sprite("coin")} discount for {Link(BuildingType.College, true)}/{Link(BuildingType.University, true)}.{Environment.NewLine}Adds +2 prestige/turn and +2 influence/turn for all {Link(BuildingType.School, true)}/{Link(BuildingType.College, true)}/{Link(BuildingType.University, true)}, and an extra +2 prestige/turn and +2 influence/turn if they are adjacent to the {name}.{Environment.NewLine}The {name} owner gains an additional +4 influence/turn.";
            case PublicWorkType.Works:
                // The worker bonus scales with the number of Villages a player has upgraded.
                return $"{stages}Adds 1 {Sprite("ready", true)} (and an extra 1 for the owner, if any) once to the Idle Worker pool at the end of the turn for each {Link(BuildingType.Village)} a player has upgraded.{Environment.NewLine}Adds +6 prestige/turn and +2 influence/turn to the owner (if any).";
            case PublicWorkType.LandReclamation:
                // Ownership for stone placement is fixed when the final stage completes, and the
                // work itself counts as a Mine3.
                return $"{stages}Must be placed on a hill. When completed, adds {Sprite("stone")} to adjacent hills using the " +
                    $"following rules: if on a neutral tile, placed in all adjacent tiles (and its own tile). " +
                    $"If placed on a tile owned by a player, only placed in tiles owned by the player. " +
                    $"Doesn't replace existing resources. " +
                    $"Ownership calculated at completion of the final stage. The public work itself is treated " +
                    $"like a {Link(BuildingType.Mine3)}.  Adds +3 prestige/turn and +1 influence/turn.";
            case PublicWorkType.none:
            default:
                break;
        }

        return string.Empty;
    }

    /// <summary>
    /// Builds the rival city panel for one of four rivals. The method returns as soon as one rival
    /// matches and its helper has filled the result. Any other Rival value returns the
    /// RivalRuleText as newly constructed, with none of its lists set here.
    /// </summary>
    public RivalRuleText GetCityInfo(Rival rival, IGameState state)
    {
        RivalRuleText result = new RivalRuleText();

        if (rival == Rival.Rome)
        {
            RomeRuleText(ref result, state);
            return result;
        }
        if (rival == Rival.Milan)
        {
            MilanRuleText(ref result, state);
            return result;
        }
        if (rival == Rival.Genoa)
        {
            GenoaRuleText(ref result, state);
            return result;
        }

        if (rival == Rival.Florence)
        {
            FlorenceRuleText(ref result, state);
            return result;
        }
        return result;
    }

    private void RomeRuleText(ref RivalRuleText result, IGameState state)
    {
        // Rome's favour conditions, rewards and raid rewards centre on sculptures and jewellery.
        result.FavourConditions = new List<string>
        {
            $"+1 Favour for selling 3 {Sprite(ResourceType.sculpture)}/turn",
            $"+2 Favour for selling 5 {Sprite(ResourceType.sculpture)}/turn"
        };
        result.RewardConditions = new List<string>
        {
            $"Have a {BuildingType.Guild.GetName()}",
            $"Have a completed {PublicWorkType.Temple.GetName()}"
        };
        result.Rewards = new List<string>
        {
            $"+8 prestige/turn",
            $"+2 {Sprite(ResourceType.stone)}/turn for all players",
            $"+4 {Sprite(ResourceType.sculpture)} sell limit to Rome"
        };
        result.RaidRewards = new List<string>
        {
            $"1 {Sprite(ResourceType.jewellery)} (per weapon)",
            $"1 {Sprite(ResourceType.sculpture)} (per weapon)",
            $"+4 prestige (total)"
        };
        // Strength grows with player count, e.g. 4 players gives 18 + 3 * 4 = 30 weapons.
        result.Strength = $"{18 + (3 * state.NumberOfPlayers)} {Sprite(ResourceType.weapon)}";
    }

    private void MilanRuleText(ref RivalRuleText result, IGameState state)
    {
        // Milan's conditions are about trade volume with Milan itself.
        result.FavourConditions = new List<string>
        {
            "+1 Favour if any 15 items traded with Milan",
            "+2 Favour if any 25 items traded with Milan"
        };
        result.RewardConditions = new List<string>
        {
            $"Sell 4 {Sprite(ResourceType.jewellery)}/turn",
            $"Buy any 6 items/turn",
            $"Build a {BuildingType.MonacoBank.GetName()}"
        };
        result.Rewards = new List<string>
        {
            $"+1 {Sprite(ResourceType.coin)} sell price increase for Goods",
            "+2 sell limit on all resources",
            "+2 prestige for each player that profits from trading/turn"
        };
        result.RaidRewards = new List<string>
        {
            $"2 {Sprite(ResourceType.jewellery)} (per weapon)",
            "2 prestige (total)"
        };
        // With 2 players this gives 12 + 2 * 2 = 16 weapons.
        result.Strength = $"{12 + (2 * state.NumberOfPlayers)} {Sprite(ResourceType.weapon)}";
    }

    private void GenoaRuleText(ref RivalRuleText result, IGameState state)
    {
        // Genoa's conditions are military: building military structures and growing the garrison.
        result.FavourConditions = new List<string>
        {
            "+1 Favour if a military building built/upgraded this turn",
            "+2 Favour if Garrison increases by 10/turn"
        };
        result.RewardConditions = new List<string>
        {
            $"Have a total garrison of 30 {Sprite(ResourceType.weapon)}",
            $"Build {PublicWorkType.FortConstruction.GetName()}"
        };
        result.Rewards = new List<string>
        {
            $"+5 {Sprite(ResourceType.weapon)} when attacking another Rival. Count casualties first against these {Sprite(ResourceType.weapon)}",
            $"Spend 5 {Sprite(ResourceType.coin)} to gain +1 {Sprite(ResourceType.weapon)} in a non-Genoan campaign. These {Sprite(ResourceType.weapon)} don't count for rewards."
        };
        result.RaidRewards = new List<string>
        {
            $"2 {Sprite(ResourceType.weapon)} (per weapon)",
            "+6 prestige (total)"
        };
        // With 3 players this gives 25 + 5 * 3 = 40 weapons; at 5 per player it grows faster than
        // any of the other three rivals.
        result.Strength = $"{25 + (5 * state.NumberOfPlayers)} {Sprite(ResourceType.weapon)}";
    }

    private void FlorenceRuleText(ref RivalRuleText result, IGameState state)
    {
        result.FavourConditions = new List<string>
        {
            "+1 Favour if a education building upgraded this turn",
            $"+2 Favour if {BuildingType.University.GetName()} owned by the influence leader at the end of the turn."
        };
        // "OR" is its own list entry, separating the two alternative ways to meet the reward
        // condition when the list is shown line by line.
        result.RewardConditions = new List<string>
        {
            $"Complete {PublicWorkType.TheatreConstruction.GetName()}",
            "OR",
            $"{PublicWorkType.TheatreConstruction.GetName()} started AND every tile adjacent to an education branch building."
        };
        result.Rewards = new List<string>
        {
            $"+1 influence/+1 prestige for each {BuildingType.School.GetName()}",
            $"+2 influence/+2 prestige for each {BuildingType.College.GetName()}",
            $"+3 influence/+3 prestige for {BuildingType.University.GetName()}"
        };
        result.RaidRewards = new List<string>
        {
            $"+2 {Sprite(ResourceType.coin)} (per weapon)"
        };
        // With 5 players this gives 10 + 2 * 5 = 20 weapons.
        result.Strength = $"{10 + (2 * state.NumberOfPlayers)} {Sprite(ResourceType.weapon)}";
    }

    /// <summary>
    /// Builds the three-line header for a public work from its definition. The foundation bonus is
    /// twice the per-stage influence, so InfluenceStage 3 prints "Stage bonus: 3 influence" and
    /// "Foundation bonus: 6 influence". Every line ends in a newline, so the caller's text starts
    /// on a fresh line.
    /// </summary>
    private string GetStages(PublicWorkType publicWork)
    {
        PublicWork publicWorkType = _publicWorks[publicWork];
        return $"Number of Stages: {publicWorkType.MainPhase.Stages}{Environment.NewLine}" +
            $"Stage bonus: {publicWorkType.InfluenceStage} influence{Environment.NewLine}" +
            $"Foundation bonus: {publicWorkType.InfluenceStage * 2} influence{Environment.NewLine}";
    }

    /// <summary>
    /// Wraps the display name in blue, underlined link markup. The link id is the enum name in
    /// lower case, e.g. MonumentPlusPlus becomes "monumentplusplus", while the visible text is the
    /// singular or plural display name.
    /// </summary>
    private string Link(BuildingType building, bool plural = false)
    {
        return $"<color=\"blue\"><u><link=\"{building.ToString().ToLower()}\">{building.GetName(plural)}</link></u></color>";
    }

    /// <summary>
    /// Returns italic "Unique." followed by a newline, so the description after it starts on the
    /// next line.
    /// </summary>
    private string Unique()
    {
        return "<i>Unique.</i>" + Environment.NewLine;
    }

    /// <summary>
    /// The call sites add a space and a Link after this heading.
    /// </summary>
    private string UpgradesFrom()
    {
        return Heading("Upgrades from");
    }

    private string UpgradesTo()
    {
        return Heading("Upgrades to");
    }

    /// <summary>
    /// Used by Fort and Citadel2 ahead of their river defensiveness sentences.
    /// </summary>
    private string RiverBonus()
    {
        return Heading("River Bonus");
    }

    /// <summary>
    /// Used only by Citadel2, before its road-connection defensiveness bonus.
    /// </summary>
    private string ConnectionBonus()
    {
        return Heading("Connection Bonus");
    }

    /// <summary>
    /// Starts a new line and bolds the title with a trailing colon, so "Upgrades to" becomes a
    /// newline followed by "&lt;b&gt;Upgrades to:&lt;/b&gt;".
    /// </summary>
    private string Heading(string title)
    {
        return $"{Environment.NewLine}<b>{title}:</b>";
    }

    /// <summary>
    /// Returns an inline sprite from the HelpSprites set by name. With increase set, the sprite is
    /// wrapped in a size tag of _size + 15, e.g. size 24 gives &lt;size=39&gt;; this enlarges goods
    /// and worker icons compared with raw resources.
    /// </summary>
    private string Sprite(string sprite, bool increase = false)
    {
        if(increase)
        {
            return $"<size={_size + 15}><sprite=\"HelpSprites\" name=\"{sprite}\"></size>";
        }
        return $"<sprite=\"HelpSprites\" name=\"{sprite}\">";
    }

    /// <summary>
    /// Maps a resource to its sprite name and size. Gold, iron, stone, timber and coin stay at
    /// normal size, while weapon, jewellery, scaffolds, tool and sculpture are enlarged. Worker
    /// uses the "ready" sprite, matching the worker icon in the building text.
    /// </summary>
    private string Sprite(ResourceType type)
    {
        switch(type)
        {
            case ResourceType.gold:
                return Sprite("gold");
            case ResourceType.iron:
                return Sprite("iron");
            case ResourceType.stone:
                return Sprite("stone");
            case ResourceType.timber:
                return Sprite("timber");
            case ResourceType.weapon:
                return Sprite("weapon", true);
            case ResourceType.jewellery:
                return Sprite("jewellery", true);
            case ResourceType.coin:
                return Sprite("coin");
            case ResourceType.scaffolds:
                return Sprite("scaffolds", true);
            case ResourceType.tool:
                return Sprite("tool", true);
            case ResourceType.sculpture:
                return Sprite("sculpture", true);
            case ResourceType.worker:
                return Sprite("ready", true);
        }
        // A resource without a case returns an empty string, so no icon appears in its place.
        return "";
    }
}
