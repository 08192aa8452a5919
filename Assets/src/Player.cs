/*
 * Extends PlayerState for the Unity client with a colour, a trait list and fertility-rites flags.
 * The constructor passes the manager's rules and logger to the base and starts with no owned
 * tiles. When details ask for AI, it attaches a GreedyAI and initializes it. Null details give a
 * white colour and no traits. AdjustData later overwrites the ID, name, class and colour.
 */
using System.Collections.Generic;
using DalnoLix.AI;
using RulesLibrary.Contracts;
using RulesLibrary.Implementations;
using RulesLibrary.Implementations.AI;
using TransportTypes;
using TransportTypes.GameTypes;
using UnityEngine;

public class Player : PlayerState
{
	public List<TraitType> traits = new List<TraitType>();
	public Color colour { get; private set; }
	public bool FertilityRites { get; private set; }
	public bool FertilityRitesUsed { get; private set; }

    public Player(PlayerDetails details, IGameManager manager, IBuildingManager bmanager)
		: base(details, null, manager.Rules, manager.GameLogger, bmanager, null)
	{
		OwnedTiles = new List<ITile>();

		if (!ReferenceEquals(details, null))
		{
			
			if (details.UseAi)
			{
                AI = new GreedyAI(manager, manager.GameLogger, true);
                AI.Initialize(manager.GameState, manager.Rules, this);
            }

		}
		colour = details != null ? details.Colour.ToColor() : Color.white;

		if (details != null)
			traits.AddRange(details.GetTraits());
	}

	public void AdjustData(System.Guid id, string name, string @class, Color c)
	{
		ID = id;
		Name = name;
		Class = @class;
		colour = c;
	}
}
