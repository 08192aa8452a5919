/*
 * Builds a small game straight from the rules library, with no scene or engine, and checks rule
 * outcomes on it. NewGame puts together the city, rivals, players, a seven-tile board and the rule
 * state, then hands back the state, the rules and a PhaseActionsBase over both. Each test starts a
 * fresh game and then either goes through the phase actions, as a turn would, or calls the rules
 * directly. Every assertion reads back the shared GameState.
 */
using System.Collections.Generic;
using System.Linq;
using HexGridStandard;
using RulesLibrary.Implementations;
using RulesLibrary.Implementations.Base;
using RulesLibrary.Implementations.Utilities;
using RulesLibrary.Rules;
using TransportTypes;
using TransportTypes.GameTypes;
using Xunit;

public class RulesTests
{
    /// <summary>
    /// A game set up the way GameInfoFactory.Create sets one up, on seven stone tiles.
    /// </summary>
    internal static (GameState state, NoConvertRules rules, PhaseActionsBase actions) NewGame(int players = 2)
    {
        // The game opens in turn 1, phase 0, which is what the turn-passing tests count from.
        var state = new GameState("", false, null) { CurrentTurn = 1, CurrentPhase = 0, NumberOfPlayers = players };
        state.City = new CityManager();
        state.City.ResetPrestige(0);
        state.Players = new List<PlayerState>();
        var rules = new NoConvertRules(null, new NetMathAbstraction(), null);
        // The rule text gets a public works set of its own, separate from the one stored in the
        // state below.
        rules.RuleText = new NoConvertRuleText(rules.ResetPublicWorks());
        state.PublicWorks = rules.ResetPublicWorks();
        state.City.AddRival(Rival.Rome, rules, new Bank(null, rules, state), 0, 0);
        state.City.AddRival(Rival.Milan, rules, new Bank(null, rules, state), 0, 0);
        for (var i = 0; i < players; i++)
            state.Players.Add(new PlayerState(new PlayerDetails { Name = "P" + i }, null, rules, null, new BuildingManager(), new NetMathAbstraction()));
        // The players must already be added, because the turn limit depends on how many there are.
        state.MaxTurns = rules.GetMaxTurns(players);
        var centre = new CubeCoordinate(new Vector3(0, 0, 0));
        // Ring(1) gives the centre's six neighbours, and Prepend adds the centre first, so the
        // board has seven tiles.
        foreach (var c in new HexGrid<CubeCoordinate>().Ring(1, centre).Prepend(centre))
        {
            // Every tile is plain and yields stone, so production can be checked by counting
            // stone.
            var tile = new CopyTile("T" + state.GameTiles.Count, ResourceType.Stone) { coordinate = c.Position, TileType = TileType.Plain };
            state.GameTiles.Add(c.Position, null, _ => tile);
        }
        // This needs both the players and the tiles in place, since it takes the first player's ID
        // and the tile count of seven.
        state.RuleStateManager = new BasicRuleStateManager(state, state.Players[0].ID, state.GameTiles.Count);
        return (state, rules, new PhaseActionsBase(null, state, rules, null));
    }

    [Fact]
    public void SetUpGameHandsOutStartingResourcesAndRivals()
    {
        var (state, rules, _) = NewGame();
        Assert.Equal(new[] { Rival.Rome, Rival.Milan }, state.City.Rivals);
        Assert.Contains(PublicWorkType.Cathedral, state.PublicWorks.Keys);
        Assert.All(state.Players, p => Assert.Equal(3, p.IncrementAmount(ResourceType.Wool, 0, false)));
        // Each upgrade chain ends, so a building with upgrades has downgrade info.
        Assert.NotEmpty(rules.GetDowngradeInfo(BuildingType.Academy, state.Players[0], state.GameTiles[0], state));
    }

    [Fact]
    public void BuyTileGivesTheTileAndPassesTheTurnOn()
    {
        var (state, _, actions) = NewGame();
        var buyer = state.CurrentPlayer;
        var result = actions.BuyTile(state.GameTiles[0], buyer, null);
        Assert.Equal(PhaseActionResult.Success, result.Result);
        Assert.Equal(buyer.ID, state.GameTiles[0].Owner);
        // Buying a tile also ends that player's go.
        Assert.NotEqual(buyer, state.CurrentPlayer);
    }

    [Fact]
    public void EndTurnProducesFromOwnedTiles()
    {
        var (state, _, actions) = NewGame();
        // Because each purchase passes play on, the second tile goes to the other player, and so
        // each player owns one stone tile.
        actions.BuyTile(state.GameTiles[0], state.CurrentPlayer, null);
        actions.BuyTile(state.GameTiles[1], state.CurrentPlayer, null);
        var stone = state.Players.Select(p => p.IncrementAmount(ResourceType.Stone, 0, false)).ToList();
        // The loop makes at most four passes and stops as soon as the turn number changes.
        for (var i = 0; i < 4 && state.CurrentTurn == 1; i++)
            actions.PassPhase(state.CurrentPlayer, null, false, null);
        Assert.Equal(2, state.CurrentTurn);
        // Each player owns one stone tile, so each player's stone rises by exactly 1 at the end of
        // the turn.
        Assert.Equal(stone.Select(s => s + 1), state.Players.Select(p => p.IncrementAmount(ResourceType.Stone, 0, false)));
    }

    [Fact]
    public void AnActionTheRulesRefuseChangesNothing()
    {
        var (state, _, actions) = NewGame();
        var player = state.CurrentPlayer;
        // These rules price no ghost camp, so placing one fails, and the tile's defence stays as it was.
        var tile = state.GameTiles[0];
        Assert.Throws<System.ArgumentOutOfRangeException>(() => actions.BuildBuilding(tile, player, null, BuildingSlot.Building, 0, BuildingType.GhostCamp));
        Assert.Equal(0, tile.GetDefensiveness().Score);
        // With no workers left, farming is refused and the hook is not called.
        player.UseWorkers(player.GetAmount(ResourceType.Workers));
        var hooked = false;
        Assert.Equal(PhaseActionResult.Warning, actions.FarmResource(tile, player, _ => hooked = true).Result);
        Assert.False(hooked);
    }

    [Fact]
    public void ATenementHousesTwoWorkersMoreThanAHouse()
    {
        var (state, rules, _) = NewGame();
        rules.UpgradeHousing(state.CurrentPlayer, state, BuildingType.Tenement, BuildingType.House);
        Assert.Equal(2, state.RuleStateManager.GetWorkersToAdd(state.CurrentPlayer));
    }

    [Fact]
    public void AGoldPriceStaysAboveZero()
    {
        var (state, rules, _) = NewGame();
        // A Stonemason two tiles away takes 3 off a gold price of 2 on a plain tile.
        var tile = state.GameTiles[1];
        // On this board the centre is one step from every ring tile, so any two tiles two apart
        // are both on the ring, and the Stonemason goes on a ring tile.
        state.GameTiles.All().First(x => new CubeCoordinate(x.coordinate).Distance(new CubeCoordinate(tile.coordinate)) == 2).PlaceBuilding(BuildingType.Stonemason);
        // Without a floor, 2 − 3 would give −1, yet the adjusted price comes back as 1.
        Assert.Equal(1, rules.AdjustPrice(ResourceType.Gold, 2, state.CurrentPlayer, tile, state).amount);
    }
}
