/*
 * Holds player states before and after a turn ends, plus game state snapshots labelled original,
 * post-trigger, post-raid, post-favour and final.
 */
using RulesLibrary.Contracts;

namespace RulesLibrary.Implementations.Base
{
    public class EndTurnArgs
    {
        public PlayerState[] oldStates;
        public PlayerState[] newStates;
        public IGameState originalState;
        public IGameState postTriggersState;
        public IGameState postRaidState;
        public IGameState postFavourState;
        public IGameState finalState;
    }
}
