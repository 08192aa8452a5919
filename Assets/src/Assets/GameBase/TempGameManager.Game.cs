using System.Collections.Generic;
using Assets.CommonComponents;
using RulesLibrary.Contracts;
using RulesLibrary.Implementations;
using RulesLibrary.Implementations.Base;
using TransportTypes;

namespace Assets.GameBase
{
/// <summary>
/// The game-running half of the manager: a copy for the AI to look ahead on, the AI players'
/// turns, and a game set up from player details with their AIs.
/// </summary>
public partial class TempGameManager
{
    /// <summary>
    /// A separate manager over a copy of the state, acting through the rules alone; the copy's
    /// players carry no AI.
    /// </summary>
    public IGameManager Copy()
    {
        var copy = new TempGameManager(GameId) { Rules = Rules, GameLogger = GameLogger, AiTurn = AiTurn };
        copy.GameState = GameState.Copy(Rules);
        copy.Actions = new PhaseActionsBase(GameLogger, copy.GameState, Rules, null);
        copy._currentAction = IdleAction;
        return copy;
    }

    public void SetupPhase()
    {
        foreach (var player in GameState.Players)
        {
            player.AI?.SetupPhase();
        }
    }

    /// <summary>
    /// The current player's AI acts; a human player's turn does nothing here.
    /// </summary>
    public void TakeAction()
    {
        if (GameState.CurrentPlayer.AI == null) return;
        GameState.CurrentPlayer.AI.TakeAction();
        ActionTaken?.Invoke(this, System.EventArgs.Empty);
    }

    /// <summary>
    /// Players are made from the details in key order, each with the AI of the same position;
    /// the state needs its tiles and city, and Rules must be set.
    /// </summary>
    public void SetupGame(Dictionary<int, PlayerDetails> details, IGameState gameState, List<AIBox> ais)
    {
        GameState = gameState;
        GameState.Players = new List<PlayerState>();
        var i = 0;
        foreach (var detail in details)
        {
            var ai = i < ais.Count ? ais[i].ai3 : null;
            var player = new PlayerState(detail.Value, null, Rules, GameLogger, new BuildingManager(), new UnityMathAbstraction(), ai);
            GameState.Players.Add(player);
            i++;
        }
        foreach (var player in GameState.Players)
        {
            player.AI?.Initialize(GameState, Rules, player);
        }
        GameState.NumberOfPlayers = GameState.Players.Count;
        GameState.MaxTurns = Rules.GetMaxTurns(GameState.Players.Count);
        GameState.PublicWorks = Rules.ResetPublicWorks();
        GameState.RuleStateManager = new BasicRuleStateManager(GameState, GameState.Players[0].ID, GameState.GameTiles.Count);
        Actions = new PhaseActionsBase(GameLogger, GameState, Rules, null);
        CurrentAction = IdleAction;
        SetupPhase();
        AiTurn = GameState.CurrentPlayer.AI != null;
    }
}
}
