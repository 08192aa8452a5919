/*
 * Plain data record pairing a resource type and amount with a timestamp and an update flag, all
 * set by the constructor.
 */
using System;
using GameTypes = TransportTypes.GameTypes;

public class NetworkCommand
{
    public GameTypes.ResourceType type;
    public int amount;
    public DateTime lastCommand;
    public bool needsUpdate;

    public NetworkCommand(GameTypes.ResourceType t, int a, DateTime c, bool n)
    {
        type = t;
        amount = a;
        lastCommand = c;
        needsUpdate = n;
    }
}
