/*
 * Event data for a turn change: an int currPlayer, taken from the first constructor argument, and
 * the previous player's state.
 */
using System;
using TransportTypes.GameTypes;

namespace RulesLibrary.Implementations.Base
{
    public class TurnArgs : EventArgs
    {
        public int currPlayer = 0;
        public PlayerState lastPlayer;
        public TurnArgs(int e, PlayerState previous)
        {
            lastPlayer = previous;
            currPlayer = e;
        }
    }
}
