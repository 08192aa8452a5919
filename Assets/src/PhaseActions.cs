/*
 * Carries out players' game actions. Each method reaches the shared rules and game state through
 * GameManager.Info.Manager, and its changes then show up on Unity tiles, in the history list, in
 * the log and, in networked games, over a SignalR hub. Most methods have the rules check or apply
 * the action, add a HistoryItem and return an ActionResult. That result's PhaseActionResult tells
 * the caller to carry on (Success or Continue), to wait on a UI panel (Busy), or to show a
 * warning. The injected GameManager moves the phase on. Building and upgrade work runs in two
 * steps: a public method checks the action with the rules, then an internal tail-end method pays
 * and applies it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Extensions;
using DalnoLix.AI;
using HexGridStandard;
using Microsoft.AspNetCore.SignalR.Client;
using NLog;
using RulesLibrary.Contracts;
using RulesLibrary.Extensions;
using RulesLibrary.Implementations;
using RulesLibrary.Implementations.Base;
using RulesLibrary.Rules;
using TransportTypes.GameTypes;
using TransportTypes.Helpers;
using LogLevel = RulesLibrary.Contracts.LogLevel;

/// <summary>
/// Built once with its collaborators, which no member reassigns afterwards.
/// </summary>
public class PhaseActions : IActionExecution {
	/// <summary>
	/// May be null; BuyTile checks for null before reading IsNetworked, and treats a null
	/// controller as an offline game.
	/// </summary>
	public INetworkController _network;
	/// <summary>
	/// Used only to relay tile purchases to the server.
	/// </summary>
	private GameHub _hub;
	private IGameUiManager _uiManager;
	/// <summary>
	/// Receives the phase calls from BuyTile (offline only), EndAction and PassPhase.
	/// </summary>
	private GameManager _manager;

	/// <summary>
	/// Creates an action class
	/// </summary>
	public PhaseActions(INetworkController network, GameHub hub, GameManager manager, IGameUiManager uiManager) {
		_manager = manager;
		_uiManager = uiManager;
		_hub = hub;
		_network = network;
	}

	/// <summary>
	/// Farms a tile through the rules, then updates the tile's Resource component; a farm the
	/// rules refuse changes nothing and reports NoResources, as CanFarmResource does.
	/// </summary>
	public ActionResult FarmResource(Tile tileToFarm, PlayerState currentPlayer) {
		int cost;
		// The rules both decide and apply the farm; the cost they report is not used here.
		if (!GameManager.Info.Manager.Rules.FarmResource(tileToFarm, currentPlayer, false, GameManager.Info.Manager.GameState, out cost))
			return new ActionResult(PhaseActionResult.Warning, ActionWarning.NoResources);
		// Only reached once the rules accept, so a refused farm leaves the scene as it was; the
		// tile needs a Resource component among its children.
		tileToFarm.gameObject.GetComponentInChildren<Resource>().FarmResource();
		return new ActionResult(PhaseActionResult.Success, ActionWarning.NoWarning);
	}

	/// <summary>
	/// The rules fill actionResult, and it is returned unchanged.
	/// </summary>
	public ActionResult Garrison(ITile tile, PlayerState currentPlayer, int amount = 0) {
		ActionResult actionResult;
		GameManager.Info.Manager.Rules.GarrisonTile(tile, currentPlayer, amount, false, out actionResult);
		// History is written only for AI players, and it is written whatever result the rules
		// gave.
		if (currentPlayer.AI != null)
		{
			GameManager.Info.Manager.GameState.History.Add(new HistoryItem(currentPlayer.ID, $"{currentPlayer.Name} changed garrison to {amount} on tile {tile}", DateTime.Now));
			
		}
        return actionResult;

	}

    public ActionResult PlantResource(ITile targetTile, PlayerState currentPlayer, ITile sourceTile)
    {
        ActionResult result;
        List<ResourcePriceInfo> price;

        // The bool this returns is ignored; the outcome reaches the caller only through result,
        // and the price is dropped.
        GameManager.Info.Manager.Rules.CanPlantResource(targetTile, currentPlayer, sourceTile, false, GameManager.Info.Manager.GameState, out result, out price);
		// The history entry is added even when result is a warning; a null source tile is recorded
		// as Forest.
		GameManager.Info.Manager.GameState.History.Add(new HistoryItem(currentPlayer.ID,$"{currentPlayer.Name} planted {(sourceTile == null ? ResourceType.Forest : sourceTile.ResourceType).GetName()} on tile {targetTile}", DateTime.Now));
		return result;
    }

	public ActionResult BuyTile(ITile tileToBuy, PlayerState currentPlayer, Action<bool, int, PlayerState> advancePhaseHook) {
		ActionResult result;
		GameManager.Info.Manager.Rules.CanPurchaseTile(tileToBuy, currentPlayer, false, GameManager.Info.Manager.GameState, out _, out result);
		// History and log are written before the network branch and whatever result the purchase
		// gave.
		GameManager.Info.Manager.GameState.History.Add(new HistoryItem(currentPlayer.ID, $"{currentPlayer.Name} bought tile {tileToBuy}", DateTime.Now));
		GameManager.Info.Manager.GameLogger?.LogLine($"{currentPlayer.Name} bought tile {tileToBuy}");
		if (_network != null && _network.IsNetworked) {
			var username = Account.UserName;
			// First throws InvalidOperationException if no player's Name matches the account's
			// user name.
			var isLocalPlayer = GameManager.Info.Manager.GameState.Players.First(x => x.Name == username).ID == currentPlayer.ID;
			// Only the client whose account owns the buying player sends BuyTile, so the server
			// gets one message per purchase, and the returned task is not awaited.
			if (isLocalPlayer) {
				// networked
				_hub.Connection.InvokeAsync("BuyTile", _network.NetworkRoom, _network.Key, tileToBuy.Name, currentPlayer.ID);
			}

			// The UI is put on hold on every networked client, the sender included.
			_uiManager.SetUiHoldStatus(true);
		} else {
			// Offline, the phase moves on at once, with no wait for the server.
			_manager.AdvancePhase();
		}

		return result;
	}

	public void EndAction(PlayerState player, Action<bool, int, PlayerState> advancePhaseHook) {
		GameManager.Info.Manager.GameState.History.Add(new HistoryItem(player.ID, $"{player.Name} ended action", DateTime.Now));
		_manager.EndAction();
	}

	public ActionResult Pillage(ITile tileToPillage, PlayerState owner, PlayerState currentPlayer, int attackers, List<(ITile tile, int id, int amt)> casualties, List<ResourcePriceInfo> resources, Action unityHook) {
		// These checks run in order, and the first one that fails returns its warning before the
		// rules or any state are touched.
		if (tileToPillage.Owner == null) return new ActionResult(PhaseActionResult.Warning, ActionWarning.PillageNoOwner);
		if (tileToPillage.Owner == currentPlayer.ID) return new ActionResult(PhaseActionResult.Warning, ActionWarning.PillageSelf);
		if (tileToPillage.ResourceType == ResourceType.Nothing) return new ActionResult(PhaseActionResult.Warning, ActionWarning.PillageNoResources);
		if (tileToPillage.Pillaged) return new ActionResult(PhaseActionResult.Warning, ActionWarning.PillagePillagedTile);

		var attackValues = GameManager.Info.Manager.Rules.GetAttackValues(currentPlayer, tileToPillage, GameManager.Info.Manager.GameState);
		var defendValues = GameManager.Info.Manager.Rules.GetDefendValues(owner, tileToPillage, GameManager.Info.Manager.GameState);
		// Combines the attack and defence totals with the attacking count and the tile's current
		// garrison.
		var result = new PillageResult(attackValues.Total, defendValues.Total, attackers, tileToPillage.GetDefensiveness().Garrison);
		GameManager.Info.Manager.Rules.PillageTile(tileToPillage, currentPlayer, result, casualties, resources, GameManager.Info.Manager.GameState);
		// Reads resources after PillageTile has run and lists only entries with a positive amount,
		// e.g. "2 Wood, 1 Stone".
		GameManager.Info.Manager.GameState.History.Add(new HistoryItem(currentPlayer.ID, $"{currentPlayer.Name} pillaged {tileToPillage}" + "for " + string.Join(", ", resources.Where(y => y.amount > 0).Select(x => $"{x.amount} {x.resource.GetName()}")), DateTime.Now));

		// A human player gets the results panel and Busy, so the flow waits on the UI; an AI
		// player gets Continue and goes straight on.
		if (currentPlayer.AI == null)
		{

			UnityEngine.Object.FindObjectOfType<GuiReferences>().WarningPanel.Show(WarningPanelType.PillageResults);
			return new ActionResult(PhaseActionResult.Busy, ActionWarning.NoWarning);
		}

		return new ActionResult(PhaseActionResult.Continue, ActionWarning.NoWarning);
	}

	public ActionResult BuildWonder(ITile tileToBuy, PlayerState currentPlayer, PublicWork work, int cranesUsed, Action<ITile, ITile> unityHook, bool buildFoundation = false) {
		if (tileToBuy == null) throw new ArgumentNullException(nameof(tileToBuy), "We can't have this be null");
		if (work == null) throw new ArgumentNullException(nameof(work), "We can't have this be null");

		// The base price comes first, then the crane adjustment is applied to it, so cranesUsed
		// changes what Pay is charged.
		var price = work.GetPrice(GameManager.Info.Manager.Rules, currentPlayer, tileToBuy, GameManager.Info.Manager.GameState);
		price = GameManager.Info.Manager.Rules.AdjustPriceForCranes(price, cranesUsed, currentPlayer, tileToBuy, GameManager.Info.Manager.GameState);
		// If Pay fails, CannotAfford is returned and none of the steps below run.
		if (currentPlayer.Pay(price, false)) {
			// The work's own progress is advanced before the rules' stage and goldsmith hooks,
			// which all receive the same adjusted price and work.
			work.Advance(GameManager.Info.Manager.GameState.City, currentPlayer, true);
			GameManager.Info.Manager.Rules.ResolveGoldsmithLine(GameManager.Info.Manager.GameState, currentPlayer, price);
			GameManager.Info.Manager.GameState.RuleStateManager.BuildWonderComponent(currentPlayer, work.WorkType, GameManager.Info.Manager.GameState);
			GameManager.Info.Manager.Rules.OnPublicWorkStage(work, buildFoundation, GameManager.Info.Manager.GameState, tileToBuy, currentPlayer);

			// A foundation places the work on the tile; later stages advance the work already
			// placed there.
			if (buildFoundation) {
				tileToBuy.PlacePublicWork(work.WorkType);
			} else {
				tileToBuy.AdvancePublicWork(work);
			}

			// Finished is checked after Advance, so the stage that completes the work also runs
			// the completion hook in the same call.
			if (work.Finished) {
				tileToBuy.CompletePublicWork(work);
				GameManager.Info.Manager.Rules.OnPublicWorkCompletion(work, GameManager.Info.Manager.GameState, tileToBuy, currentPlayer);
			}

			GameManager.Info.Manager.GameState.History.Add(new HistoryItem(currentPlayer.ID, $"{currentPlayer.Name} built {(buildFoundation ? "the foundation" : "a stage of")} {work.WorkType} on tile {tileToBuy}", DateTime.Now));
			return new ActionResult(PhaseActionResult.Success, ActionWarning.NoWarning);
		}

		return new ActionResult(PhaseActionResult.Warning, ActionWarning.CannotAfford);
	}

	public ActionResult BuildBuilding(ITile targetTile, PlayerState currentPlayer, HexDirections? riverSite, BuildingSlot? slot, int cranesUsed, BuildingType type = BuildingType.None) {
		// Becomes null when targetTile is not a Unity Tile, and that null is handed on to
		// PlaceBuildingTailEnd.
		var tile = targetTile as Tile;

		// With no type chosen, the buildings panel opens and Busy is returned without touching the
		// rules.
		if (type == BuildingType.None) {
			UnityEngine.Object.FindObjectOfType<GuiReferences>().BuildingsPanel.Show(WarningPanelType.BuildBuilding);
			return new ActionResult(PhaseActionResult.Busy, ActionWarning.NoWarning);
		}

		// On refusal the rules' own result is returned; on acceptance the price they computed is
		// passed on to the tail end.
		if (!GameManager.Info.Manager.Rules.AllowedToPlaceBuilding(type, targetTile, currentPlayer, GameManager.Info.Manager.GameState, riverSite, slot, cranesUsed, out var result, out var price)) {
			return result;
		}

		// The fort's defence bonuses are set only once placement is allowed.
		if (type == BuildingType.Fort) {
			// Each neighbour the builder owns gains one Adjacency point; with three owned
			// neighbours out of six, three tiles go up by one.
			foreach (var adjacentTile in targetTile.Neighbours(GameManager.Info.Manager.GameState.GameTiles)) {
				if (adjacentTile.Owner == currentPlayer.ID) {
					adjacentTile.GetDefensiveness().Adjacency += 1;
				}
			}
			// The fort tile's Building defence is set to 1, not added to.
			targetTile.GetDefensiveness().Building = 1;
		}

		return PlaceBuildingTailEnd(tile, currentPlayer, type, riverSite, price);
	}

	/// <summary>
	/// Expects a price that AllowedToPlaceBuilding has already checked, so it does not check again
	/// before paying.
	/// </summary>
	internal ActionResult PlaceBuildingTailEnd(Tile targetTile, PlayerState currentPlayer, BuildingType type, HexDirections? riverSite, List<ResourcePriceInfo> price)
	{
		GameManager.Info.Manager.GameLogger.LogLine($"{currentPlayer.Name} placing {type.GetName()} on {targetTile}");

		// Failing to pay here throws, because the earlier check should have ruled that case out.
		if (!currentPlayer.Pay(price, false)) { throw new Exception("We should have been able to afford this!"); }

		// Applied in order: the tile visual, the player's building count, the rules' placement
		// effects, then the goldsmith line, using the same price.
		targetTile.PlaceBuilding(type, riverSite);
		currentPlayer.Buildings.Build(type);
		GameManager.Info.Manager.Rules.ResolveBuildingPlacement(currentPlayer, GameManager.Info.Manager.GameState, targetTile, type, BuildingType.None, ResourceType.None, ExchangeType.None);
		GameManager.Info.Manager.Rules.ResolveGoldsmithLine(GameManager.Info.Manager.GameState, currentPlayer, price);

		GameManager.Info.Manager.GameState.History.Add(new HistoryItem(currentPlayer.ID, $"{currentPlayer.Name} built {type.GetName()} on tile {targetTile}", DateTime.Now));
		return new ActionResult(PhaseActionResult.Success, ActionWarning.NoWarning);
	}

	public ActionResult UpgradeBuilding(ITile targetTile, PlayerState currentPlayer, HexDirections? riverSite, BuildingSlot? slot, int cranesUsed, BuildingType type = BuildingType.None)
    {
        if (type == BuildingType.None)
        {
            UnityEngine.Object.FindObjectOfType<GuiReferences>().BuildingsPanel.Show(WarningPanelType.BuildBuilding);
            return new ActionResult(PhaseActionResult.Busy, ActionWarning.NoWarning);
        }

		// Logged before the rules check, so refused upgrades are also logged.
		GameManager.Info.Manager.GameLogger.LogLine($"{currentPlayer.Name} tried upgrading to {type} on {targetTile} ");
		
		if (GameManager.Info.Manager.Rules
			.AllowedToUpgradeBuilding(type, targetTile, slot, currentPlayer, GameManager.Info.Manager.GameState, riverSite, cranesUsed, out var result, out var price)) {
			// The House slot sends the upgrade down the housing path; every other slot upgrades
			// the main building or a river-site building.
			return UpgradeBuildingTailEnd(targetTile as Tile, riverSite, currentPlayer, type, slot == BuildingSlot.House, cranesUsed, price);
		}

		return result;
    }

    internal ActionResult UpgradeBuildingTailEnd(Tile targetTile, HexDirections? riverSite, PlayerState currentPlayer, BuildingType type, bool updateHousing, int cranesUsed, List<ResourcePriceInfo> price)
	{
        var oldType = BuildingType.None;

        // The bool from Pay is not checked; the caller's rules check stands in for it.
        currentPlayer.Pay(price, false);
        GameManager.Info.Manager.Rules.ResolveGoldsmithLine(GameManager.Info.Manager.GameState, currentPlayer, price);

        if (updateHousing)
        {
            // The old housing type is read before PlaceHouse overwrites it, so both the upgrade
            // count and the history show the type that was replaced.
            oldType = targetTile.HousingType;
            currentPlayer.Buildings.Upgrade(targetTile.HousingType, type);
            GameManager.Info.Manager.Rules.UpgradeHousing(currentPlayer, GameManager.Info.Manager.GameState, type, oldType);
            targetTile.PlaceHouse(currentPlayer.ID, type);
        }
        else
        {
            // With no river site the tile's main building is replaced; with one, the building at
            // that site is read, and oldType stays None if the site is empty.
            if (!riverSite.HasValue)
                oldType = targetTile.BuildingType;
            else
            {
                var site = targetTile.RiverSiteBuilding(riverSite.Value);
                if (site != null)
                    oldType = site.Value;
            }
            // An empty river site passes None as the old type here.
            currentPlayer.Buildings.Upgrade(oldType, type);
            targetTile.PlaceBuilding(type, riverSite);
        }

		GameManager.Info.Manager.GameLogger.LogLine($"{currentPlayer.Name} upgraded to {type} on {targetTile} ");

		GameManager.Info.Manager.GameState.History.Add(new HistoryItem(currentPlayer.ID, $"{currentPlayer.Name} upgraded {oldType.GetName()} to {type.GetName()} on tile {targetTile}", DateTime.Now));
		// Credited to the game state's CurrentPlayer, not read from the currentPlayer parameter.
		GameManager.Info.Manager.GameState.RuleStateManager.UpgradeBuilding(GameManager.Info.Manager.GameState.CurrentPlayer);

		// Networked games send the tile name, player ID, type as an int, the converted river site,
		// the housing flag and the crane count.
		if (GameManager.Info.NetworkController.IsNetworked)
		{
			GameManager.SendNetworkTrigger("UpgradedBuilding", targetTile.name, currentPlayer.ID, (int)type, riverSite.Convert(), updateHousing, cranesUsed);
		}

        return new ActionResult(PhaseActionResult.Success, ActionWarning.NoWarning);
    }

	public ActionResult PassPhase(PlayerState player, Action<bool, int, PlayerState> advancePhaseHook, bool earlyExit, Action<EndTurnArgs> unityHook) {
		// History is written before GameManager passes the phase, and Success is always returned.
		GameManager.Info.Manager.GameState.History.Add(new HistoryItem(player.ID, $"{player.Name} passed the phase", DateTime.Now));
		_manager.PassPhase();

		return new ActionResult(PhaseActionResult.Success, ActionWarning.NoWarning);
	}

    public ActionResult Garrison(List<(ITile, int)> orders)
    {
        throw new NotSupportedException();
    }

    public IActionExecution Clone(IGameManager newManager, IRules newRules)
    {
        throw new NotSupportedException();
    }

    public ActionResult ExchangeInfluenceAndGold(PlayerState currentPlayer, int amount, bool isInfluence)
    {
        throw new NotSupportedException();
    }

    public ActionResult DowngradeBuilding(ITile targetTile, PlayerState currentPlayer, HexDirections? riverSite, BuildingSlot? slot, int cranesUsed, BuildingType type = BuildingType.None)
    {
        throw new NotSupportedException();
    }
}
