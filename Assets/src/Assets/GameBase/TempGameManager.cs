/*
 * Holds the rules, game state and current action, and drives play order. Ending an action or
 * passing asks the rule state manager for the next player, updates CurrentPlayerIndex and AiTurn,
 * logs, and raises CurrentPlayerChanged. EndPhase advances the phase counter and calls EndTurn
 * once the rules' phase count is reached. EndTurn snapshots player states before and after
 * Rules.EndTurn and raises TurnEnding with them. Rules, GameState and GameLogger must be set
 * before any of these run, since none is checked for null.
 */
using System;
using Assets.Extensions;
using RulesLibrary.Implementations.AI;
using RulesLibrary.Implementations.Base;
using RulesLibrary.Contracts;
using RulesLibrary.Implementations;
using TransportTypes;
using UnityEngine;

namespace Assets.GameBase
{
public partial class TempGameManager : IGameManager
{
    public IRules Rules { get; set; }
    public IGameState GameState { get; set; }
    public IActionExecution Actions { get; set; }

    ActionState _currentAction;

    public int threadID { get; }

    /// <summary>
    /// The last turn, where CurrentTurn equals MaxTurns, is still played; the game is over only
    /// once CurrentTurn goes past MaxTurns.
    /// </summary>
    public bool GameOver => GameState.CurrentTurn > GameState.MaxTurns;

    public ActionState CurrentAction 
    { 
        get { return _currentAction;}
        set
        {
            _currentAction = value;
            // With null parameters the name lookup is skipped and a shorter message is logged.
            if(value.Parameters == null)
            {
                Debug.Log($"CURRAC: {value.Active} with null parameters");
                return;
            }
            Debug.Log($"CURRAC: {value.Active} and {value.Parameters?.Info?.Name?.Name}");
        }
    }

    public Guid GameId { get; set; }

    /// <summary>
    /// One instance is created per manager, and EndAction assigns this same object each time.
    /// </summary>
    public ActionState IdleAction { get; } = new ActionState
    {
        Active = ActionStateValue.Inactive,
        Parameters = new ActionArgs
        {
            Info = new ActionInfo
            {
                Name = (ActionName.Idle)
            }
        }
    };

    public bool AiTurn {get;set;}

    /// <summary>
    /// Returns the player with the highest influence. Only a strictly greater value replaces the
    /// best, so ties go to the earliest index: influences 4, 7, 7 give the player at index 1.
    /// </summary>
    public PlayerState WinningPlayer {
      get { 
        int max = Int32.MinValue;
        int player = 0;

        for(int i = 0; i < this.GameState.Players.Count; i++)
        {
          if (this.GameState.Players[i].influence > max)
          {
            max = this.GameState.Players[i].influence;
            player = i;
          }
        }

        return this.GameState.Players[player];
      } 
    }

    public IGameLogicLogger GameLogger { get; set; }

    public event EventHandler<TurnArgs> CurrentPlayerChanged;
    public event EventHandler<EventArgs> ActionTaken;
    public event EventHandler<EndTurnArgs> TurnEnding;

    public TempGameManager(Guid gameId)
    {
        this.GameId = gameId;
    }

    /// <summary>
    /// Ends the current player's action like EndAction but leaves CurrentAction as it is.
    /// </summary>
    public void AdvancePhase()
    {
        GameState.RuleStateManager.EndAction(GameState.CurrentPlayer);
        SwitchPlayer(GameState.CurrentPlayerIndex);
    }

    public void EndAction()
    {
        // Resetting to idle lets a later EndTurn run, since EndTurn returns early while an action
        // is active.
        CurrentAction = IdleAction;
        GameState.RuleStateManager.EndAction(GameState.CurrentPlayer);
        SwitchPlayer(GameState.CurrentPlayerIndex);
    }

    /// <summary>
    /// Passes the phase, if there are enough other players to do so, otherwise it just ends the phase
    /// </summary>
    public void PassPhase()
    {
        // The passing player's index is kept because CurrentPlayerIndex is overwritten below, and
        // TurnArgs reports that player as the previous one.
        var index = GameState.CurrentPlayerIndex;
        var currentPlayerIndex = GameState.RuleStateManager.Pass(GameState.CurrentPlayer);
        var nextPlayer = GameState.RuleStateManager.Next(currentPlayerIndex, Rules.IsSnakeOrder(GameState));
        Debug.Log("NExt called: " + currentPlayerIndex.ToString() + (GameState.CurrentPhase == 0 ? " and snake":" and no snake"));
        GameLogger.LogLine($"{GameState.Players[index].Name} passes phase");
        // A result of -1 means play does not move on; the phase ends instead and the event is
        // raised from EndPhase.
        if (nextPlayer == -1)
        {
            EndPhase();
            return;
        }
        else
        {
            GameState.CurrentPlayerIndex = nextPlayer;
        }

        GameLogger.LogLine($"Phase moves to {GameState.Players[GameState.CurrentPlayerIndex].Name}");

        AiTurn = GameState.CurrentPlayer.AI != null;
        CurrentPlayerChanged?.Invoke(this, new TurnArgs(GameState.CurrentPlayerIndex, GameState.Players[index]));
    }

    public void EndPhase()
    {
        GameLogger.LogLine($"Phase {GameState.CurrentPhase} is over.");
        // The starter is read before the rule state manager's EndPhase is called and is applied
        // after SetupPhase.
        var playerToStartNextPhase = GameState.RuleStateManager.FirstPlayerForNextPhase;
        GameState.RuleStateManager.EndPhase();

 
        GameState.CurrentPhase++;

        SetupPhase();

        var index = GameState.CurrentPlayerIndex;
        if (playerToStartNextPhase.HasValue)
            GameState.CurrentPlayerIndex = GameState.Players.GetFirstIndex(x => x.ID == playerToStartNextPhase.Value);
        else
            GameState.CurrentPlayerIndex = 0;

        // With three phases, the turn ends when CurrentPhase reaches 3. CurrentPhase is not reset
        // in this method.
        if (GameState.CurrentPhase >= Rules.NumberOfPhases)
        {
            EndTurn();
        }
        
        AiTurn = GameState.CurrentPlayer.AI != null;
        CurrentPlayerChanged?.Invoke(this, new TurnArgs(GameState.CurrentPlayerIndex, GameState.Players[index]));
    }

    public void EndTurn()
    {
        var index = GameState.CurrentPlayerIndex;
        var beforeResolve = GetPlayerStates();
        // Returns without resolving while an action is active, although the before snapshot has
        // already been taken.
        if (CurrentAction.Active != ActionStateValue.Inactive)
        {
            return;
        }
        (IGameState finalGamestate, IGameState postTriggersGamestate, IGameState postRaidState, IGameState postFavourState) postTriggersState = Rules.EndTurn(GameState, true);
        var afterResolve = GetPlayerStates(); 
        var finalState = GameState.Copy(Rules);
        TurnEnding?.Invoke(this, new EndTurnArgs() { oldStates = beforeResolve, 
          newStates = afterResolve, originalState = postTriggersState.finalGamestate, finalState = finalState, postFavourState= postTriggersState.postFavourState, postRaidState = postTriggersState.postRaidState, postTriggersState = postTriggersState.postTriggersGamestate}); 
    }

    /// <summary>
    /// Builds one Copy(null) per player, in the same order as GameState.Players.
    /// </summary>
    PlayerState[] GetPlayerStates()
    {
      var output = new PlayerState[GameState.Players.Count];
      for(int i = 0; i < output.Length; i++)
        output[i] = GameState.Players[i].Copy(null);
      return output;
    }

    /// <summary>
    /// whereToStart is the position Next searches from; AdvancePhase and EndAction pass the current
    /// index.
    /// </summary>
    public void SwitchPlayer(int whereToStart)
    {
        var index = GameState.CurrentPlayerIndex;
        Debug.Log("NExt called: " + whereToStart.ToString() + (GameState.CurrentPhase == 0 ? " and snake":" and no snake"));
        // Next may return a negative index when nobody is due, so CurrentPlayer is only read
        // for a valid index.
        GameState.CurrentPlayerIndex = GameState.RuleStateManager.Next(whereToStart, Rules.IsSnakeOrder(GameState));
        AiTurn = GameState.CurrentPlayerIndex >= 0 && GameState.CurrentPlayer.AI != null;
        // The message repeats the negative-index check, so a result of nobody is logged without
        // indexing Players.
        GameLogger.LogLine($"End of action by {GameState.Players[index].Name}, and {(GameState.CurrentPlayerIndex < 0?"nobody is due to start":$"{GameState.Players[GameState.CurrentPlayerIndex].Name} is due to start")}");
        // Raised only if something is subscribed.
        CurrentPlayerChanged?.Invoke(this, new TurnArgs(GameState.CurrentPlayerIndex, GameState.Players[index]));

    }
}
}
