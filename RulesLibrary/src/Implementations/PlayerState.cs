/*
 * Holds one player's state: a resource inventory and a separate stash, four worker pools,
 * influence, raid tokens, buildings and owned tiles. Resource changes go through IncrementAmount
 * or IncrementStashAmount, which call Increment and raise InventoryChanged or StashChanged. Ready
 * workers live in the inventory's Workers field, while busy, resting and inactive workers are
 * counters moved by UseWorkers, AddWorkers, CycleWorkers and the activate methods. Pay runs
 * CanAfford before deducting, and cranes listed in a price stand in for missing ready workers.
 */
using HexGridStandard;
using RulesLibrary.Contracts;
using RulesLibrary.Implementations.AI;
using RulesLibrary.Rules;
using System;
using System.Collections.Generic;
using System.Linq;
using TransportTypes;
using TransportTypes.GameTypes;
using TransportTypes.Helpers;

namespace RulesLibrary.Implementations
{
	public class PlayerState
	{
		private IGameLogicLogger _logger;
		private IMathAbstraction _math;
		private Inventory Inventory { get; set; } = new Inventory();
		/// <summary>
		/// Only MoveBetweenInventoryAndStash fills the stash, and workers are never stored in it.
		/// </summary>
		private Inventory Stash { get; set; } = new Inventory();
        public IBaseAI AI { get; set; }
		public bool HasGoldTile { get; set; } = false;
		public event EventHandler<ResourceArgs> InventoryChanged;
		public event EventHandler<ResourceArgs> StashChanged;
		public event EventHandler<EventArgs> RaidTokensChanged;
		private int _raidTokens = 0;
		public int RaidTokens
		{
			get
			{
				return _raidTokens;
			}
			// Raises RaidTokensChanged even when the value is unchanged.
			set
			{
				_raidTokens = value;
				this.RaidTokensChanged?.Invoke(this, new EventArgs());
			}
		}

		public Guid ID { get; protected set; }
		public string Name { get; protected set; }
		public string Class { get; protected set; }
		public int busyPool { get; protected set; }
		public int inactivePool { get; protected set; } //reserve!
		public int restingPool { get; protected set; }
		public int influence { get; protected set; }
		public IBuildingManager Buildings { get; protected set; }
		public event EventHandler<PrestigeArgs> InfluenceChanged;
		public List<ITile> OwnedTiles { get; protected set; }
		/// <summary>
		/// The player's own rival rates; NoConvertRules trades through the rival banks and adds none.
		/// </summary>
		public ExchangeRateManager ExchangeRates { get; } = new ExchangeRateManager();

		/// <summary>
		/// Inventory, stash and buildings come from their own Copy methods, and owned tiles are
		/// looked up in store by coordinate so they refer to store's tiles; a null store leaves
		/// OwnedTiles empty. Logger, AI and event handlers are not carried over, the math object is
		/// shared, and ExchangeRates starts fresh.
		/// </summary>
		public PlayerState Copy(HexStore<Vector3, ITile> store)
		{
			var newState = new PlayerState();
			newState.Inventory = Inventory.Copy();
			newState._math = this._math;
			newState.Stash = Stash.Copy();
			newState.RaidTokens = RaidTokens;
			newState.ID = new Guid(this.ID.ToString());
			newState.Name = Name;
			newState.Class = Class;
			newState.busyPool = busyPool;
			newState.inactivePool = inactivePool;
			newState.restingPool = restingPool;
			newState.influence = influence;
			newState.Buildings = Buildings.Copy();
			newState.OwnedTiles = new List<ITile>();
			newState.HasGoldTile = HasGoldTile;
			if (store != null)
			{
				foreach (var tile in OwnedTiles)
				{
					newState.OwnedTiles.Add(store[tile.coordinate]);
				}
			}
			return newState;
		}

		private PlayerState()
		{
		}

		public PlayerState(TransportTypes.PlayerDetails details,
            Rival rival,
            IRules rules,
            IGameLogicLogger logger,
            IBuildingManager bmanager,
			IMathAbstraction math,
			IBaseAI ai = null)
		{
			this._logger = logger;
			this._math = math;
			this.Buildings = bmanager;
			this.OwnedTiles = new List<ITile>();
			this.AI = ai;
			// A new Guid is made when details is null or its Id is empty.
			this.ID = (details != null && details.Id != Guid.Empty) ? details.Id : Guid.NewGuid();
			if (details != null)
			{
				Name = details.Name;
				Class = details.Class;
			}
			// The rules calls receive this partly built object. Ready workers are assigned after
			// GetStartingResources, so ReadyPoolAtStart overwrites any ready count it set.
			if (rules != null)
			{
				rules.GetStartingResources(this);
				rules.GetStartingInfluence(this);
				Inventory.Workers = rules.ReadyPoolAtStart;
				restingPool = rules.RestingPoolAtStart;
				busyPool = rules.BusyPoolAtStart;
				inactivePool = 0;
			}
		}

		/// <summary>
		/// Clamps at zero only while influence is not already negative and allowNegative is false:
		/// 3 with x = -5 gives 0, but -2 with x = -1 gives -3. The event fires for any nonzero x,
		/// even when clamping leaves the value at 0.
		/// </summary>
		public void AdjustInfluence(int x, bool allowNegative = false)
		{
			int oldInfluence = influence;
			if (!allowNegative && oldInfluence >= 0)
				influence = Math.Max(0, influence + x);
			else
				influence += x;
			if (x != 0)
				this.InfluenceChanged?.Invoke(this, new PrestigeArgs { NewPrestige = influence, OldPrestige = oldInfluence });
		}
		/// <summary>
		/// True only when no entry leaves a negative balance; an empty list counts as affordable.
		/// </summary>
		public bool CanAfford(List<ResourcePriceInfo> list, int cranesUsed = 0)
		{
			return list.All(resourcePrice => CanAfford(resourcePrice.resource, resourcePrice.amount, cranesUsed) >= 0);
		}
		/// <summary>
		/// Returns stored minus amount; for workers, cranes used count as extra ready workers, so 2
		/// ready, 1 crane and a need of 3 leave 0.
		/// </summary>
		protected int CanAfford(ResourceType resource, int amount, int cranesUsed)
		{
			var stored = GetAmount(resource);
			if (resource == ResourceType.Workers)
				stored += cranesUsed;
			return stored - amount;
		}

		/// <summary>
		/// Each shortage carries the negative leftover as its amount: holding 2 of a needed 5 gives
		/// -3. Affordable entries are left out.
		/// </summary>
		public List<ResourcePriceInfo> GetShortages(List<ResourcePriceInfo> list, int cranesUsed)
		{
			var shortages = new List<ResourcePriceInfo>(10);
			foreach (var item in list)
			{
				var amountLeftover = CanAfford(item.resource, item.amount, cranesUsed);
				if (amountLeftover < 0)
					shortages.Add(new ResourcePriceInfo(item.resource, amountLeftover, 0));
			}

			return shortages;
		}

		/// <summary>
		/// Goes through IncrementAmount, so a Workers entry is handled by UseWorkers rather than
		/// added to the ready pool.
		/// </summary>
		public bool Receive(List<ResourcePriceInfo> list)
		{
			foreach (var item in list)
				IncrementAmount(item.resource, item.amount, true);
			return true;
		}

		/// <summary>
		/// Example: 2 ready workers and a price of 3 workers plus 1 crane give 2 + 1 - 3 = 0, so
		/// the check passes if a crane is held; 2 workers then move from ready to busy, and the
		/// crane count drops by 1.
		/// </summary>
		public bool Pay(List<ResourcePriceInfo> list, bool onlyCheck = false)
		{
			var cranesUsed = list.FirstOrDefault(x => x.resource == ResourceType.Crane)?.amount ?? 0;
			if (onlyCheck)
				return CanAfford(list, cranesUsed);
			if (!CanAfford(list, cranesUsed))
				return false;
			foreach (var item in list)
			{
				// Capped at the ready count because cranes may have covered the rest; a negative
				// worker change moves that many from ready to busy.
				var amount = item.resource == ResourceType.Workers ? Math.Min(item.amount, GetAmount(ResourceType.Workers)) : item.amount;
				IncrementAmount(item.resource, -amount, true);
			}
			return true;
		}

		public void AdjustData(Guid id, string name, string c)
		{
			ID = id;
			Name = name;
			Class = c;
		}
		/// <summary>
		/// Counts all four pools, whereas TotalWorkers leaves out the inactive one.
		/// </summary>
		public int Population()
		{
			return Inventory.Workers + busyPool + restingPool + inactivePool;
		}

		/// <summary>
		/// No bounds are checked, so either pool can go negative, and only a Busy change is
		/// announced; DeactivateWorker is the reverse.
		/// </summary>
		public void ActivateWorker(int amount)
		{
			busyPool += amount;
			inactivePool -= amount;
			if (this.InventoryChanged != null && amount != 0)
				this.InventoryChanged(this, new ResourceArgs(ResourceType.Busy));
		}
		public void DeactivateWorker(int amount)
		{
			busyPool -= amount;
			inactivePool += amount;
			if (this.InventoryChanged != null && amount != 0)
				this.InventoryChanged(this, new ResourceArgs(ResourceType.Busy));
		}
		/// <summary>
		/// onlyCheck returns true without acting. A negative count removes workers from busy, then
		/// resting, then ready; if it reaches their total, all three are zeroed and inactive
		/// workers stay. Busy 2, resting 3 and ready 4 with -4 leave busy 0, resting 1 and ready 4.
		/// A positive count goes to the pool named by workerType; other types add nothing.
		/// </summary>
		public bool AddWorkers(int workersNeeded, ResourceType workerType = ResourceType.Idle, bool onlyCheck = false)
		{
			if (onlyCheck)
				return true;
			if (workersNeeded < 0)
			{
				int totalWorker = TotalWorkers();
				int totalWorkerNeed = _math.Abs(workersNeeded);
				if (totalWorkerNeed >= totalWorker)
				{
					restingPool = 0;
					Inventory.Workers = 0;
					busyPool = 0;
				}
				else
				{
					var workerUsed = _math.Min(totalWorkerNeed, busyPool);
					totalWorkerNeed -= workerUsed;
					busyPool -= workerUsed;
					if (totalWorkerNeed > 0)
					{
						workerUsed = _math.Min(totalWorkerNeed, restingPool);
						totalWorkerNeed -= workerUsed;
						restingPool -= workerUsed;
						if (totalWorkerNeed > 0)
						{
							workerUsed = _math.Min(totalWorkerNeed, Inventory.Workers);
							totalWorkerNeed -= workerUsed;
							Inventory.Workers -= workerUsed;
						}
					}
				}
			}
			else
			{
				switch (workerType)
				{
					case ResourceType.Idle:
						restingPool += workersNeeded;
						break;
					case ResourceType.Workers:
						Inventory.Workers += workersNeeded;
						break;
					case ResourceType.Busy:
						busyPool += workersNeeded;
						break;
				}
			}

			// All three pool events fire for any nonzero count, whichever pool moved.
			if (this.InventoryChanged != null && workersNeeded != 0)
				this.InventoryChanged(this, new ResourceArgs(ResourceType.Workers));
			if (this.InventoryChanged != null && workersNeeded != 0)
				this.InventoryChanged(this, new ResourceArgs(ResourceType.Busy));
			if (this.InventoryChanged != null && workersNeeded != 0)
				this.InventoryChanged(this, new ResourceArgs(ResourceType.Idle));

			return true;
		}


		/// <summary>
		/// A count above the ready pool returns false with no change; a negative count passes the
		/// check and moves its absolute value from ready to busy.
		/// </summary>
		public bool UseWorkers(int workersNeeded, bool onlyCheck = false)
		{
			if (workersNeeded > GetAmount(ResourceType.Workers))
				return false;
			if (onlyCheck)
				return true;
			var workers = Math.Abs(workersNeeded);
			Inventory.Workers -= workers;
			busyPool += workers;

			_logger?.LogLine(string.Format("Moving {0} workers from ready to busy", workers), LogLevel.Off);

			if (this.InventoryChanged != null && workersNeeded != 0)
				this.InventoryChanged(this, new ResourceArgs(ResourceType.Workers));
			if (this.InventoryChanged != null && workersNeeded != 0)
				this.InventoryChanged(this, new ResourceArgs(ResourceType.Busy));
			return true;
		}

		public int TotalWorkers()
		{
			return GetAmount(ResourceType.Workers) + busyPool + restingPool;
		}

		/// <summary>
		/// Pools are read directly. Other types are read by incrementing by zero with events off,
		/// which stores a zero entry in Others for an absent type that has no property of its own.
		/// </summary>
		public int GetAmount(ResourceType myResourceType)
		{
			if (myResourceType == ResourceType.Workers)
				return Inventory.Workers;
			if (myResourceType == ResourceType.Busy)
				return busyPool;
			if (myResourceType == ResourceType.Idle)
				return restingPool;
			return IncrementAmount(myResourceType, 0, false);
		}

		public List<(ResourceType, int)> GetTradingAmounts(IRules rules)
		{
			var output = new List<(ResourceType, int)>();
			foreach (var resource in rules.NaturalResources)
			{
				output.Add((resource, IncrementAmount(resource, 0, false)));
			}
			foreach (var resource in rules.Goods)
			{
				output.Add((resource, IncrementAmount(resource, 0, false)));
			}
			return output;
		}

		/// <summary>
		/// Each pool shifts one step: resting joins ready, busy becomes resting and busy empties,
		/// so ready 1, resting 2 and busy 3 become 3, 3 and 0. No event is raised.
		/// </summary>
		public void CycleWorkers((HospitalArgs busy, HospitalArgs idle, HospitalArgs ready) workerInfo)
		{
			_logger?.LogLine("Cycling workers for " + Name, LogLevel.Off);
			this.Inventory.Workers += restingPool;
			restingPool = busyPool;
			busyPool = 0;
		}

		/// <summary>
		/// Sets the pool rather than adding to it, raises no event and returns the new value; an
		/// unknown type returns 0 with no change.
		/// </summary>
		public int AdjustWorkers(WorkerPoolType type, int amount)
		{
			switch (type)
			{
				case WorkerPoolType.Busy:
					busyPool = amount;
					return busyPool;
				case WorkerPoolType.Idle:
					restingPool = amount;
					return restingPool;
				case WorkerPoolType.Ready:
					Inventory.Workers = amount;
					return Inventory.Workers;
				case WorkerPoolType.Inactive:
					inactivePool = amount;
					return inactivePool;
				default: return 0;
			}
		}

        /// <summary>
        /// A negative amount moves stock from the stash back to the inventory; for workers only the
        /// inventory side changes.
        /// </summary>
        public void MoveBetweenInventoryAndStash(ResourceType resourceType, int amountToStash, bool triggerInventoryChange = true)
        {
            IncrementAmount(resourceType, -amountToStash, triggerInventoryChange);
            IncrementStashAmount(resourceType, amountToStash, triggerInventoryChange);
        }

        /// <summary>
        /// UseWorkers moves Abs(change) from ready to busy when change does not exceed the ready
        /// count, otherwise it does nothing, and the ready count is returned. Other types go to
        /// Increment. The event fires only for a nonzero change with triggerInventoryChange set.
        /// </summary>
        public int IncrementAmount(ResourceType myResourceType, int change, bool triggerInventoryChange = true)
        {
            var invoke = this.InventoryChanged != null && change != 0 && triggerInventoryChange;
            var value = 0;
            if (myResourceType == ResourceType.Workers)
            {
                UseWorkers(change);
                value = Inventory.Workers;
            }
            else
            {
                value = Increment(Inventory, myResourceType, change);
            }
            if (invoke)
                this.InventoryChanged(this, new ResourceArgs(myResourceType));
            return value;
        }

        /// <summary>
        /// Returns 0 for workers without storing them, yet still raises StashChanged for a nonzero
        /// change.
        /// </summary>
        private int IncrementStashAmount(ResourceType myResourceType, int change, bool triggerStashChange = true)
        {
            var invoke = this.StashChanged != null && change != 0 && triggerStashChange;
            var value = 0;
            if (myResourceType != ResourceType.Workers)
            {
                value = Increment(Stash, myResourceType, change);
            }
            if (invoke)
                this.StashChanged(this, new ResourceArgs(myResourceType));
            return value;
        }

        /// <summary>
        /// Values are not bounded, so a resource can go negative. A type without a property of its
        /// own is counted in the inventory's Others.
        /// </summary>
        private int Increment(Inventory inventory, ResourceType myResourceType, int change)
		{
            if (myResourceType != ResourceType.Workers && change != 0)
                _logger?.LogLine(string.Format("Adjusting {0} by {1}", myResourceType, change), LogLevel.Off);
			switch (myResourceType)
			{
				case ResourceType.Ducat:
					inventory.Ducats += change;
					return inventory.Ducats;
				case ResourceType.Sculpture:
					inventory.Sculpture += change;
					return inventory.Sculpture;
				case ResourceType.Scaffolds:
					inventory.Scaffolds += change;
					return inventory.Scaffolds;
				case ResourceType.Tools:
					inventory.Tools += change;
					return inventory.Tools;
				case ResourceType.Gold:
					inventory.Gold += change;
					return inventory.Gold;
				case ResourceType.Iron:
					inventory.Iron += change;
					return inventory.Iron;
				case ResourceType.Jewellery:
					inventory.Jewellery += change;
					return inventory.Jewellery;
				case ResourceType.Planks:
					inventory.Planks += change;
					return inventory.Planks;
				case ResourceType.Stone:
					inventory.Stone += change;
					return inventory.Stone;
				case ResourceType.Timber:
					inventory.Timber += change;
					return inventory.Timber;
				case ResourceType.Weapons:
					inventory.Weapons += change;
					return inventory.Weapons;
				case ResourceType.Crane:
					inventory.Cranes += change;
					return inventory.Cranes;
				case ResourceType.Wheat:
					inventory.Wheat += change;
					return inventory.Wheat;
				default:
					// TryGetValue leaves held at 0 for an absent type, so the first change creates
					// the entry.
					inventory.Others.TryGetValue(myResourceType, out var held);
					return inventory.Others[myResourceType] = held + change;
			}
		}
	}
}
