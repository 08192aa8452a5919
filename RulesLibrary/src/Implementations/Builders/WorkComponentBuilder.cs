/*
 * Collects a stage count and per-resource costs through chained Add calls, then hands both to a
 * new WorkComponent in Build.
 */
using RulesLibrary.Contracts;
using RulesLibrary.Rules;
using System.Collections.Generic;
using TransportTypes.GameTypes;



namespace RulesLibrary.Implementations.Builders
{
	public class WorkComponentBuilder
	{
		private WorkComponent component;
		private Dictionary<ResourceType, int> tempCosts;
		private int _stages;
		private PublicWorkType _type;

		public WorkComponentBuilder(int stages)
		{
			_stages = stages;
			tempCosts = new Dictionary<ResourceType, int>();
		}

		/// <summary>
		/// Both entries are added even when zero, and Dictionary.Add throws ArgumentException on a
		/// repeated key, so a second AddFarmed call throws, as does repeating any nonzero type in
		/// the other methods.
		/// </summary>
		public WorkComponentBuilder AddFarmed(int wheat = 0, int timber = 0)
		{
			tempCosts.Add(ResourceType.Wheat, wheat);
			tempCosts.Add(ResourceType.Timber, timber);
			return this;
		}
		public WorkComponentBuilder AddMined(int iron = 0, int gold = 0, int stone = 0)
		{
			if (stone != 0) tempCosts.Add(ResourceType.Stone, stone);
			if (iron != 0) tempCosts.Add(ResourceType.Iron, iron);
			if (gold != 0) tempCosts.Add(ResourceType.Gold, gold);
			return this;
		}

		/// <summary>
		/// Ducats are always added; workers only when nonzero.
		/// </summary>
		public WorkComponentBuilder AddCosts(int ducats = 0, int workers = 0)
		{
			tempCosts.Add(ResourceType.Ducat, ducats);
			if (workers != 0) tempCosts.Add(ResourceType.Workers, workers);
			return this;
		}

		public WorkComponentBuilder AddGoods(int jewellery = 0, int scaffolds = 0, int tools = 0, int weapons = 0, int sculpture = 0)
		{
			if (jewellery != 0) tempCosts.Add(ResourceType.Jewellery, jewellery);
			if (scaffolds != 0) tempCosts.Add(ResourceType.Scaffolds, scaffolds);
			if (tools != 0) tempCosts.Add(ResourceType.Tools, tools);
			if (weapons != 0) tempCosts.Add(ResourceType.Weapons, weapons);
			if (sculpture != 0) tempCosts.Add(ResourceType.Sculpture, sculpture);
			return this;
		}

		/// <summary>
		/// The dictionary is passed, not copied, so a second Build yields a component sharing the
		/// same costs, and later Add calls change components already built.
		/// </summary>
		public WorkComponent Build()
		{
			component = new WorkComponent(_stages, tempCosts);
			return component;
		}
	}
}
