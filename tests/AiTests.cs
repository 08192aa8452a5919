/*
 * Tests the GreedyAI players on the game that RulesTests.NewGame sets up, run by the game's
 * TempGameManager. AiGame gives every test a fresh manager with two AI seats. Each test then
 * drives the game through TakeAction, or calls the AI's own methods (SetupPhase, PossibleMoves,
 * NextMove, EvaluateTrade, Export, Reload) directly. The tests check buying tiles, building or
 * planting, judging a trade, and saving and restoring the AI's plan.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.GameBase;
using DalnoLix.AI;
using RulesLibrary.Contracts;
using RulesLibrary.Implementations;
using RulesLibrary.Implementations.AI;
using RulesLibrary.Implementations.Base;
using TransportTypes;
using TransportTypes.GameTypes;
using Xunit;

public class AiTests
{
    /// <summary>
    /// The rules' game of RulesTests, run by the game's TempGameManager with two GreedyAI players.
    /// </summary>
    static (TempGameManager manager, List<GreedyAI> ais) AiGame()
    {
        var (state, rules, _) = RulesTests.NewGame();
        // The game logger is given the system temp folder and the name "ai", so a test run writes
        // its log there.
        var manager = new TempGameManager(System.Guid.NewGuid()) { Rules = rules, GameLogger = new GameLogger(new BasicFileHandler(), System.IO.Path.GetTempPath(), null, "ai") };
        var ais = new List<GreedyAI> { new GreedyAI(manager, null, false), new GreedyAI(manager, null, false) };
        var details = new Dictionary<int, PlayerDetails> { { 0, new PlayerDetails { Name = "A", UseAi = true } }, { 1, new PlayerDetails { Name = "B", UseAi = true } } };
        // Seats 0 and 1 in details are both marked UseAi, and each GreedyAI is wrapped in an AIBox
        // through its ai3 field, in the same list order.
        manager.SetupGame(details, state, ais.Select(ai => new AIBox { ai3 = ai }).ToList());
        return (manager, ais);
    }

    [Fact]
    public void InPhaseZeroTheAiBuysATileItCanAfford()
    {
        var (manager, _) = AiGame();
        var player = manager.GameState.CurrentPlayer;
        // One TakeAction lets the current player's AI act once. The asserts then expect exactly
        // one tile owned by that player, listed in its OwnedTiles, and the turn passed to the
        // other player.
        manager.TakeAction();
        // Assert.Single with a predicate fails when no tile matches or when more than one does.
        var bought = Assert.Single(manager.GameState.GameTiles.All(), t => t.Owner == player.ID);
        Assert.Contains(bought, player.OwnedTiles);
        Assert.NotEqual(player, manager.GameState.CurrentPlayer);
    }

    [Fact]
    public void WithDucatsTheAiBuysAnotherTileAtItsPrice()
    {
        var (manager, _) = AiGame();
        var state = manager.GameState;
        var player = state.CurrentPlayer;
        manager.TakeAction();
        // Sets the turn back to seat 0, taken here to be the player who bought first, so the
        // second TakeAction is that same player's move.
        state.CurrentPlayerIndex = 0;
        player.IncrementAmount(ResourceType.Ducat, 20);
        manager.TakeAction();
        Assert.Equal(2, player.OwnedTiles.Count);
        // Starting from the 20 ducats added, a second purchase must leave fewer than 20, so the
        // tile's price was paid.
        Assert.True(player.GetAmount(ResourceType.Ducat) < 20);
    }

    [Fact]
    public void InPhaseTwoTheAiBuildsOrPlantsWhenItCanAfford()
    {
        var (manager, ais) = AiGame();
        var state = manager.GameState;
        var player = state.CurrentPlayer;
        // The tile is bought through Actions directly, so the player owns a tile to build on
        // before the phase is set to 1.
        manager.Actions.BuyTile(state.GameTiles[0], player, null);
        state.CurrentPhase = 1;
        state.CurrentPlayerIndex = 0;
        // Enough of everything that the first-level buildings cost.
        foreach (var building in manager.Rules.Buildings(BuildingLevel.One))
            foreach (var price in manager.Rules.GetPrice(building, player, state.GameTiles[0], state))
                player.IncrementAmount(price.resource, 50);
        var ai = ais[0];
        // SetupPhase is called before PossibleMoves and NextMove, since this test skips the
        // manager's own TakeAction.
        ai.SetupPhase();
        var move = ai.NextMove(ai.PossibleMoves(player, state));
        Assert.Contains(move.Type, new[] { MoveType.BuildBuilding, MoveType.PlantResource });
    }

    [Fact]
    public void EvaluateTradeValuesATrade()
    {
        var (manager, ais) = AiGame();
        var (me, partner) = (manager.GameState.Players[0], manager.GameState.Players[1]);
        var gift = new List<(ResourceType, int)> { (ResourceType.Wool, 5) };
        var nothing = new List<(ResourceType, int)>();
        // The same 5 wool is on one side and nothing on the other, in both orders. The check
        // accepts one order and refuses the swapped one, so the result depends on which side holds
        // the wool.
        Assert.True(ais[0].EvaluateTrade(partner, gift, nothing));
        Assert.False(ais[0].EvaluateTrade(partner, nothing, gift));
    }

    [Fact]
    public void ExportAndReloadRoundTripThroughTheStruct()
    {
        var (manager, ais) = AiGame();
        manager.TakeAction();
        var saved = ais[0].Export();
        // A second, fresh game's AI reloads the export, and its own export must match on these
        // four fields; no other field is compared.
        var (_, fresh) = AiGame();
        fresh[0].Reload(saved);
        var again = fresh[0].Export();
        Assert.Equal(saved.tilesBought, again.tilesBought);
        Assert.Equal(saved.moneySpentOnTiles, again.moneySpentOnTiles);
        Assert.Equal(saved.desiredBuilding, again.desiredBuilding);
        Assert.Equal(saved.desiredResources, again.desiredResources);
    }
}
