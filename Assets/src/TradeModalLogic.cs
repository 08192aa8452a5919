/*
 * Runs the trade modal, with a left column for the local or current player and a right column for
 * a selectable partner. Each row is a carousel of tradeable resources with an amount. Button
 * handlers edit rows, recompute the accept and commit state and re-run any AI evaluation, and in
 * networked games left-side edits go out through GameManager.SendNetworkTrigger. Network callbacks
 * land on static methods that only set static fields under _networkStateLock or _uiLock, and
 * Update applies those fields on the main thread. ResetTradeUi builds both player lists and clears
 * all rows, so it has to run before any row is added.
 */
using Assets.MainScene.UIActions;
using Microsoft.AspNetCore.SignalR.Client;
using Newtonsoft.Json;
using RulesLibrary.Contracts;
using RulesLibrary.Extensions;
using RulesLibrary.Implementations;
using RulesLibrary.Implementations.AI;
using RulesLibrary.Implementations.Base;
using RulesLibrary.Rules;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using TMPro;
using TransportTypes;
using TransportTypes.GameTypes;
using TransportTypes.Helpers;
using UnityEngine;
using UnityEngine.UI;

public class TradeModalLogic : TradeModalLogicBase
{
    /// <summary>
    /// Guards the static fields written by network callbacks: the agreement status, the partner
    /// accept state, queued resource updates and the delete and create flags. Update holds it while
    /// consuming all of them.
    /// </summary>
    private static readonly object _networkStateLock = new object();
    /// <summary>
    /// A separate lock for the two button-release flags, so ReleaseAddItemLock and
    /// ReleaseDeleteItemLock do not contend with the network state.
    /// </summary>
    private static readonly object _uiLock = new object();

    /// <summary>
    /// One carousel per left row, index-aligned with leftControls, so entry i drives the GameObject
    /// at leftControls[i]. RemoveItem keeps that alignment by shifting data upward instead of
    /// deleting a middle row.
    /// </summary>
    private List<CircleList<TradeItemEntry>> leftResourcesLists = new List<CircleList<TradeItemEntry>>();
    /// <summary>
    /// One list of row carousels per possible partner. The outer index follows
    /// rightPlayerTradeList.Index and matches rightControls, and ResetTradeUi rebuilds it from
    /// every player except MyPlayer.
    /// </summary>
    private List<List<CircleList<TradeItemEntry>>> rightResourcesLists = new List<List<CircleList<TradeItemEntry>>>();
    /// <summary>
    /// Set by ReleaseAddItemLock and consumed once by Update, which then recomputes whether the
    /// left add-row button is usable.
    /// </summary>
    private static bool addreleaseUiLock = false;
    /// <summary>
    /// Set by ReleaseDeleteItemLock; Update then re-enables every left delete button that
    /// DeleteHandler disabled.
    /// </summary>
    private static bool deletereleaseUiLock = false;
    private List<GameObject> leftControls = new List<GameObject>();
    private List<List<GameObject>> rightControls = new List<List<GameObject>>();
    private Vector3 rightStart = new Vector3(296, 125f, 0);
    private Vector3 leftStart = new Vector3(-243, 125f, 0);
    private Vector3 offset = new Vector3(0, -65, 0);
    private static ResourceType? _newResource = null;
    private static int? _deleteResource = null;
    private static int _amount = 0;
    /// <summary>
    /// Mirrors the two accept toggles, written through ToggleAction and UpdateHandshake.
    /// ResetCommitButtons shows the commit button only when both are true.
    /// </summary>
    private bool leftTradeAccepted = false;
    private bool rightTradeAccepted = false;
    /// <summary>
    /// Built over all players, with the index on the local player when networked or the current
    /// player otherwise. Its increment and decrement buttons are hidden, so it stays put.
    /// </summary>
    private CircleList<PlayerState> leftPlayerTradeList;
    /// <summary>
    /// Built over the players other than MyPlayer. Its Index selects which inner list of
    /// rightResourcesLists and rightControls is live.
    /// </summary>
    private CircleList<PlayerState> rightPlayerTradeList;

    // networked 

    private static Dictionary<ResourceType, NetworkCommand> _resourceUpdating = new Dictionary<ResourceType, NetworkCommand>();
    /// <summary>
    /// Raised by AdjustTradeResource whenever _resourceUpdating gains or changes an entry, telling
    /// Update to apply the queued partner changes.
    /// </summary>
    private static bool needToUpdateResources = false;
    /// <summary>
    /// Set by CreateTradeResource. Update answers it with CreateTradeResourceAcknowledged and
    /// clears it.
    /// </summary>
    private static bool weGotAnItemCreate = false;
    /// <summary>
    /// The partner's latest accept toggle from HandlePartnerChangingAcceptState, or null when no
    /// change is waiting.
    /// </summary>
    private static bool? currentPartnerStatus = null;

    /// <summary>
    /// Null means nothing is pending; true or false is the partner's answer to the final agreement
    /// step, which Update consumes.
    /// </summary>
    private static bool? partnerTradeAgreementStatus = null;
    /// <summary>
    /// Whether the local player has pressed the commit button to agree in a networked trade.
    /// SetNetworkAgreementUi and UndoAcceptAgreementUi write it, and FinishTrade reads it to decide
    /// between agreeing and withdrawing.
    /// </summary>
    private static bool weAgreedToTradeStatus = false;


    // Start is called before the first frame update
    void Start()
    {
        // Init returns at once when Manager is already set, so the later calls from SetupTradeUi,
        // ResetTradeUi and ShowWaitingResponse do not register listeners twice.
        Init();
    }

    /// <summary>
    /// Clears every piece of pending network state so a later trade does not replay stale updates.
    /// Rows and widgets are left alone, and GameManager.ResetTrade runs last.
    /// </summary>
    private void ResetTrade()
    {
        weAgreedToTradeStatus = false;
        currentPartnerStatus = null;
        needToUpdateResources = false;
        _resourceUpdating.Clear();
        _deleteResource = null;
        weGotAnItemCreate = false;
        partnerTradeAgreementStatus = null;
        GameManager.ResetTrade();
    }

    /// <summary>
    /// A row can be added when the player still holds a tradeable resource that no row on that side
    /// shows, and the row count is below the number of tradeable resources. For example, with 5
    /// tradeable resources, 2 rows and one more owned resource, it returns true. In networked play
    /// the right side is always false, because right rows there are created only from partner
    /// messages.
    /// </summary>
    private bool CanAddNewTradeRow(bool left)
    {
        if (!left && GameManager.Info.NetworkController.IsNetworked) return false;

        List<CircleList<TradeItemEntry>> correctList = left ? leftResourcesLists : rightResourcesLists[rightPlayerTradeList.Index];

        return GetRemainingResources(left, left ? GameManager.MyPlayer() : rightPlayerTradeList.Current()).Count > 0 && !(GameManager.Info.Manager.Rules.TradeableResources.Count == correctList.Count);
    }

    private void Update()
    {
        // Network callbacks only record what arrived, and the main thread applies it here. _networkStateLock is
        // held for the whole pass so no callback can change the shared flags halfway through.
        Monitor.Enter(_networkStateLock);
        try
        {

            // A partner answer is acted on only once this side has also agreed. Until
            // weAgreedToTradeStatus is true, the label is shown for a true answer and hidden for
            // false, and the value stays pending for a later frame.
            if (partnerTradeAgreementStatus.HasValue)
            {
                Manager.UiMap.TradePanel.WaitingAgreementLabel.SetActive(partnerTradeAgreementStatus.Value);
                Manager.UiMap.TradePanel.WaitingAgreementLabel.GetComponent<Text>().text = "Trade partner has agreed to the trade";
                if (weAgreedToTradeStatus)
                {
                  
                    Manager.UiMap.TradePanel.WaitingAgreementLabel.GetComponent<Text>().text = "Waiting for trade partner";
                    bool partnerStatus = partnerTradeAgreementStatus.Value;
                    partnerTradeAgreementStatus = null;
                    // Both sides agreed. ResetTrade and CancelTrade clear network state and close
                    // the modal, and SetNetworkAgreementUi(false) withdraws the agreement flag.
                    // The trade is then applied from the row data, which CancelTrade leaves in
                    // place. Only the player whose turn it is ends the action.
                    if (partnerStatus == true)
                    {
                        ResetTrade();
                        CancelTrade();
                        SetNetworkAgreementUi(false);
                        var left = leftPlayerTradeList.Current();
                        var right = rightPlayerTradeList.Current();
                        var leftTrade = leftResourcesLists.Select(x => new ResourcePriceInfo(x.Current().Resource, x.Current().Amount)).ToList();
                        var rightTrade = rightResourcesLists[rightPlayerTradeList.Index].Select(x => new ResourcePriceInfo(x.Current().Resource, x.Current().Amount)).ToList();

                        GameManager.Info.Manager.Rules.Trade(left, right, leftTrade, rightTrade);
                        // The history line joins "amount name" pairs and uses plural names when
                        // the amount is above 1. For example, leftTrade {2 X, 1 Y} and rightTrade
                        // {3 Z} give "L traded 2 Xs, 1 Y to R for 3 Zs".
                        GameManager.Info.Manager.GameState.History.Add(new HistoryItem($"{left.Name} traded {string.Join(", ", leftTrade.Select(x => string.Format("{0} {1}", x.amount, x.resource.GetName(x.amount > 1, true))).ToList())} to {right.Name} for {string.Join(", ", rightTrade.Select(x => string.Format("{0} {1}", x.amount, x.resource.GetName(x.amount > 1, true))).ToList())}"));

                        if (GameManager.IsItMyTurn())
                        {
                            Manager.EndAction();
                        }
                    }
                    else
                    {
                        // The partner declined, so the pending value is dropped, the local
                        // agreement is withdrawn over the network and the partner's accept toggle
                        // is forced off.
                        partnerTradeAgreementStatus = null;
                        SetNetworkAgreementUi(false);
                        ToggleAcceptTrade(false, false);
                    }
                }
            }

            // Applies the partner's accept toggle to the right-hand button. The field is cleared
            // first, so the same change is not applied again next frame.
            if (currentPartnerStatus.HasValue)
            {
                bool currentPartnerStatusCopy = currentPartnerStatus.Value;
                currentPartnerStatus = null;
                ToggleAcceptTrade(false, currentPartnerStatusCopy);

            }

            if (needToUpdateResources)
            {
                needToUpdateResources = false;

                // When this client is not part of the trade, the flag is still cleared but the
                // queue is left untouched.
                if (GameManager.AmIInvolvedInTrade())
                {
                    // Pending commands are applied oldest first by lastCommand. Entries already
                    // applied go into a fresh dictionary, and each processed entry is then added
                    // under its current type. An entry stored under an old resource key may now
                    // describe a different resource.
                    List<KeyValuePair<ResourceType, NetworkCommand>> toAdd = _resourceUpdating.Where(x => x.Value.needsUpdate).OrderBy(x => x.Value.lastCommand).ToList();
                    Dictionary<ResourceType, NetworkCommand> dictionary = _resourceUpdating.Where(x => !x.Value.needsUpdate).ToDictionary(x => x.Key, x => x.Value);
                    foreach (var pairToAdd in toAdd)
                    {
                        var oldResourceType = pairToAdd.Key;

                        if (_resourceUpdating[oldResourceType].needsUpdate)
                        {
                            var requestedAmount = _resourceUpdating[oldResourceType].amount;
                            var available = rightPlayerTradeList.Current().GetAmount(_resourceUpdating[oldResourceType].type);
                            // A command is applied only when the amount is at least 1 and no more
                            // than the right-hand player holds. An out-of-range command is still
                            // marked as done below, so it is dropped rather than retried.
                            if (requestedAmount >= 1 && requestedAmount <= available)
                            {
                                // Looks for an existing right row whose current resource is the
                                // command's key, which is the resource that row held before the
                                // change.
                                var index = rightResourcesLists[rightPlayerTradeList.Index].GetFirstIndex(x => x.Current().Resource == oldResourceType);

                                if (index > -1)
                                {
                                    CircleList<TradeItemEntry> list = rightResourcesLists[rightPlayerTradeList.Index][index];
                                    GameObject gameObject = rightControls[rightPlayerTradeList.Index][index];
                                    var row = new TradeItemRow().Init(gameObject);

                                    // Toggle gets a function that jumps the carousel straight to
                                    // the new resource instead of stepping. The by value of 0 is
                                    // ignored by that function. Toggle then refreshes the row and
                                    // the sibling carousels, and a right-side Toggle sends nothing
                                    // over the network.
                                    Toggle(row, list, false, (action, i) =>
                                    {
                                        var oldEntry = list.Current();

                                        list.CycleTo(y => y.Resource == _resourceUpdating[oldResourceType].type);
                                        action(list.Current(), oldEntry);
                                        return list.Current();

                                    }, 0);

                                    // After the jump the amount is set through a relative change.
                                    // For example, a requested 4 with the entry at 1 gives a
                                    // change of +3.
                                    var amount = _resourceUpdating[oldResourceType].amount - list.Current().Amount;
                                    AddRemoveHandler(row, list, false, amount);
                                }
                                else
                                {
                                    // No right row had that resource, so a new row is created
                                    // preset to it. Because a resource is passed, AddItem does not
                                    // broadcast another create.
                                    AddItem(false, _resourceUpdating[oldResourceType].type, _resourceUpdating[oldResourceType].amount);
                                }
                            }
                            _resourceUpdating[oldResourceType].needsUpdate = false;
                        }
                        if (!dictionary.ContainsKey(_resourceUpdating[oldResourceType].type))
                        {
                            dictionary.Add(_resourceUpdating[oldResourceType].type, _resourceUpdating[oldResourceType]);
                        }
                        else
                        {
                            dictionary[_resourceUpdating[oldResourceType].type] = _resourceUpdating[oldResourceType];
                        }
                    }
                    // Swapping in the rebuilt dictionary re-keys entries by the resource they now
                    // hold, so the next AdjustTradeResource for that row finds it under the new
                    // key.
                    _resourceUpdating = dictionary;
                }
            }

            if (_deleteResource.HasValue)
            {
                var id = _deleteResource.Value;
                // The acknowledgement goes out for every received delete, even when this client is
                // not involved or the index is outside the current right rows.
                GameManager.SendNetworkTrigger(nameof(GameManager.DeleteTradeResourceAcknowledged), true);
                _deleteResource = null;
                if (GameManager.AmIInvolvedInTrade() && id >= 0 && id < rightResourcesLists[rightPlayerTradeList.Index].Count)
                {
                    RemoveItem(false, id);
                }
            }

            if (weGotAnItemCreate)
            {
                weGotAnItemCreate = false;
                // Every received create is acknowledged here. The row itself appears through the
                // _resourceUpdating queue handled above.
                GameManager.SendNetworkTrigger(nameof(GameManager.CreateTradeResourceAcknowledged), true);
            }
        }
        catch (Exception e)
        {
            // Exceptions are logged to the in-game console instead of escaping, so the
            // Monitor.Exit below still runs.
            FindObjectOfType<InGameConsole>().LogException(e);

        }
        // The UI lock is separate from _networkStateLock, so releasing add or delete buttons does not wait on,
        // or block, the network state lock.
        Monitor.Exit(_networkStateLock);
        Monitor.Enter(_uiLock);
        try
        {
            // Re-enabling follows CanAddNewTradeRow, so the add button can stay disabled after
            // release if no further row is possible.
            if (addreleaseUiLock)
            {
                addreleaseUiLock = false;
                Manager.UiMap.TradePanel.LeftAddTradeRow.GetComponent<Button>().interactable = CanAddNewTradeRow(true);
            }
            if (deletereleaseUiLock)
            {
                deletereleaseUiLock = false;
                foreach (GameObject go in leftControls)
                {
                    go.transform.Find("Delete").GetComponent<Button>().interactable = true;
                }
            }
        }
        catch (Exception e)
        {
            FindObjectOfType<InGameConsole>().LogException(e);

        }
        Monitor.Exit(_uiLock);
    }

    /// <summary>
    /// Only records the partner's answer for Update. A later call before the next frame replaces an
    /// earlier one.
    /// </summary>
    public static void HandleTradeAgreement(bool? status)
    {
        Monitor.Enter(_networkStateLock);
        partnerTradeAgreementStatus = status;
        Monitor.Exit(_networkStateLock);
    }

    /// <summary>
    /// Stores the partner's accept toggle for Update to apply to the right-hand button. Only the
    /// latest value before the next frame survives.
    /// </summary>
    public static void HandlePartnerChangingAcceptState(bool accept, string userName)
    {
        Monitor.Enter(_networkStateLock);
        currentPartnerStatus = accept;

        Monitor.Exit(_networkStateLock);
    }

    /// <summary>
    /// The acknowledgement flag is set under the lock, which is then released before calling
    /// AdjustTradeResource. That method takes the same lock itself.
    /// </summary>
    public static void CreateTradeResource(ResourceType oldResource, ResourceType newResource, int newAmount, DateTime commandTime)
    {
        Monitor.Enter(_networkStateLock);
        weGotAnItemCreate = true;
        Monitor.Exit(_networkStateLock);
        // A create is queued exactly like an adjustment, so the new row appears when Update
        // processes _resourceUpdating.
        AdjustTradeResource(oldResource, newResource, newAmount, commandTime);
    }

    /// <summary>
    /// Only flags the release; Update changes the button on the main thread.
    /// </summary>
    public static void ReleaseAddItemLock()
    {
        Monitor.Enter(_uiLock);
        addreleaseUiLock = true;
        Monitor.Exit(_uiLock);
    }
    public static void ReleaseDeleteItemLock()
    {
        Monitor.Enter(_uiLock);
        deletereleaseUiLock = true;
        Monitor.Exit(_uiLock);
    }

    /// <summary>
    /// Queues a partner change keyed by the resource the row held before it. An existing key is
    /// overwritten only by a strictly newer commandTime, and it keeps its key while type takes the
    /// new resource. For example, key A at t1 then A→B at t2 &gt; t1 sets type B, but a late A→C
    /// stamped before t1 is ignored. An unknown key adds an entry keyed by newResource instead.
    /// Exceptions are swallowed so the lock is still released.
    /// </summary>
    public static void AdjustTradeResource(ResourceType oldResource, ResourceType newResource, int newAmount, DateTime commandTime)
    {
        Monitor.Enter(_networkStateLock);
        try
        {
            if (_resourceUpdating.ContainsKey(oldResource))
            {
                if (commandTime > _resourceUpdating[oldResource].lastCommand)
                {
                    needToUpdateResources = true;
                    _resourceUpdating[oldResource].type = newResource;
                    _resourceUpdating[oldResource].needsUpdate = true;
                    _resourceUpdating[oldResource].amount = newAmount;
                }
            }
            else
            {
                needToUpdateResources = true;
                _resourceUpdating.Add(newResource, new NetworkCommand(newResource, newAmount, commandTime, true));
            }
        }
        catch (Exception)
        {

        }

        Monitor.Exit(_networkStateLock);

    }

    /// <summary>
    /// Only the latest index is kept, so two deletes arriving before the next frame leave just the
    /// second.
    /// </summary>
    public static void DeleteTradeResource(int controlIndex)
    {
        Monitor.Enter(_networkStateLock);
        _deleteResource = controlIndex;
        Monitor.Exit(_networkStateLock);
    }

    /// <summary>
    /// Returns the tradeable resources the player holds at least one of, minus those currently
    /// shown by any row on that side, each paired with the held amount. Except also drops
    /// duplicates. An empty result means no new row can be offered.
    /// </summary>
    private List<(ResourceType type, int amount)> GetRemainingResources(bool left, PlayerState player)
    {
        List<CircleList<TradeItemEntry>> correctList = left ? leftResourcesLists : rightResourcesLists[rightPlayerTradeList.Index];
        return GameManager.Info.Manager.Rules.TradeableResources
                               .Where(x => player.GetAmount(x) >= 1)
                               .Except(correctList.Select(y => y.Current().Resource))
                               .Select(x => (type: x, player.GetAmount(x))).ToList();
    }

    /// <summary>
    /// Returns true when some left row has no right row with the same resource and amount, or when
    /// the row counts differ. For example, left {A:2} against right {A:2} is false, so commit stays
    /// disabled. Left {A:2} against right {A:2, B:1} is true by count.
    /// </summary>
    private bool AreLeftAndRightDifferent()
    {
        foreach (var leftResource in leftResourcesLists)
        {
            if (rightResourcesLists[rightPlayerTradeList.Index].Any(x => leftResource.Current().Resource == x.Current().Resource && leftResource.Current().Amount == x.Current().Amount) == false)
            {
                return true;
            }
        }
        return leftResourcesLists.Count != rightResourcesLists[rightPlayerTradeList.Index].Count;
    }

    /// <summary>
    /// Keeps each row's choices exclusive across its side. With newResource null, a row showing
    /// oldResource is being added, so oldResource is removed from every other row whose current
    /// entry differs. Otherwise a row moved from old to new, and CircleList.Replace gets a copy of
    /// old plus a predicate matching new in rows not showing it. That makes the freed resource
    /// selectable elsewhere.
    /// </summary>
    private void AdjustCarousels(bool left, TradeItemEntry oldResource, TradeItemEntry newResource)
    {
        var controls = left ? leftControls : rightControls[rightPlayerTradeList.Index];
        var correctList = left ? leftResourcesLists : rightResourcesLists[rightPlayerTradeList.Index];
        for (int i = 0; i < correctList.Count; i++)
        {
            // A per-iteration copy of i, so each predicate reads its own row.
            int h = i;
            if (newResource == null)
            {
                correctList[i].Remove(itemFromList => itemFromList.Resource == oldResource.Resource && correctList[h].Current().Resource != oldResource.Resource);
                // A row left with one option cannot cycle, so its arrows are hidden and the left
                // arrow disabled.
                if (correctList[i].Count == 1)
                {
                    var currentSelector = controls[i].transform.GetChild(0).transform;
                    var left1 = currentSelector.Find("ToggleLeft");
                    left1.GetComponent<Image>().color = Color.clear;
                    left1.GetComponent<Button>().interactable = false;
                    var right = currentSelector.Find("ToggleRight");
                    right.GetComponent<Image>().color = Color.clear;
                }
            }
            else
            {
                correctList[i].Replace(oldResource.Copy(), itemFromList => itemFromList.Resource == newResource.Resource && correctList[h].Current().Resource != newResource.Resource);
            }
        }
        // Any change in row contents can make the sides identical or different again, so commit
        // interactability is recomputed here.
        Manager.UiMap.TradePanel.CommitTrade.GetComponent<Button>().interactable = AreLeftAndRightDifferent();
    }

    /// <summary>
    /// Runs its setup once, when Manager is still null, finding the GameManager and wiring the
    /// panel buttons. In networked play the right accept button's disabled colours copy its normal
    /// colours, so the partner's accept state stays readable while that button is not interactable.
    /// </summary>
    private void Init()
    {
        if (Manager == null)
        {
            Manager = FindObjectOfType<GameManager>();

            if (GameManager.Info.NetworkController.IsNetworked)
            {
                var rightAcceptToggle = Manager.UiMap.TradePanel.RightAccept.GetComponent<TogglableButton>();
                rightAcceptToggle.DefaultColours.disabledColor = rightAcceptToggle.DefaultColours.normalColor;
                rightAcceptToggle.ToggledColours.disabledColor = rightAcceptToggle.ToggledColours.normalColor;
            }

            Manager.UiMap.TradePanel.LeftPlayerDecrement.SetActive(false);
            Manager.UiMap.TradePanel.LeftPlayerIncrement.SetActive(false);

            Manager.UiMap.TradePanel.RightPlayerDecrement.GetComponent<Button>().onClick.AddListener(() => TogglePlayer(false, true));
            Manager.UiMap.TradePanel.RightPlayerIncrement.GetComponent<Button>().onClick.AddListener(() => TogglePlayer(false, false));
            Manager.UiMap.TradePanel.RightAccept.GetComponent<Button>().onClick.AddListener(() => ToggleAcceptTrade(false));
            Manager.UiMap.TradePanel.LeftAccept.GetComponent<Button>().onClick.AddListener(() => ToggleAcceptTrade(true));

            Manager.UiMap.TradePanel.LeftAddTradeRow.GetComponent<Button>().interactable = CanAddNewTradeRow(true);
            // After each add the button re-checks CanAddNewTradeRow, disabling itself once no
            // resource is left or every tradeable resource has a row.
            Manager.UiMap.TradePanel.LeftAddTradeRow.GetComponent<Button>().onClick.AddListener(() => { AddItem(true); Manager.UiMap.TradePanel.LeftAddTradeRow.GetComponent<Button>().interactable = CanAddNewTradeRow(true); });
            Manager.UiMap.TradePanel.RightAddTradeRow.GetComponent<Button>().onClick.AddListener(() => { AddItem(false); Manager.UiMap.TradePanel.RightAddTradeRow.GetComponent<Button>().interactable = CanAddNewTradeRow(false); });

            Manager.UiMap.TradePanel.WarningLabel.SetActive(false);
            Manager.UiMap.TradePanel.WaitingAgreementLabel.SetActive(false);


        }
    }

    /// <summary>
    /// A side controlled by AI can never be accepted by hand; UpdateAnalysisForAi drives its toggle
    /// instead. Offline, a human side is acceptable when no row's amount exceeds its MaxAmount.
    /// Networked, only the left side is acceptable locally. The button's interactable state is set
    /// and also returned.
    /// </summary>
    private bool VerifyIfCanAccept(bool left)
    {
        var canAccept = false;
        var acceptButton = left ? Manager.UiMap.TradePanel.LeftAccept : Manager.UiMap.TradePanel.RightAccept;

        bool AI = left ? leftPlayerTradeList.Current().AI != null : rightPlayerTradeList.Current().AI != null;
        if (!AI)
        {
            if (!GameManager.Info.NetworkController.IsNetworked)
            {
                var correctList = left ? leftResourcesLists : rightResourcesLists[rightPlayerTradeList.Index];
                bool anyOverMax = false;
                foreach (var item in correctList)
                {
                    var entry = item.Current();
                    if (entry.Amount > entry.MaxAmount)
                    {
                        anyOverMax = true;
                        break;
                    }
                }
                canAccept = !anyOverMax;
            }
            else
            {
                canAccept = left;
            }
        }
        acceptButton.GetComponent<Button>().interactable = canAccept;
        return canAccept;
    }

    /// <summary>
    /// func is a carousel move (Increment, Decrement, or the jump built in Update) that receives a
    /// refresh callback and returns the new current entry. The current entry is read before the
    /// move, so AdjustCarousels can swap old for new in sibling rows. A networked left change is
    /// broadcast with both resources, and the VerifyIfCanAccept call always refreshes the accept
    /// button, even offline.
    /// </summary>
    private void Toggle(TradeItemRow components, CircleList<TradeItemEntry> newList, bool left, Func<Action<TradeItemEntry, TradeItemEntry>, int, TradeItemEntry> func, int by)
    {
        var entry = newList.Current();
        var newEntry = func(
        (x, y) =>
        {
            UpdateAnalysisForAi();
            components.Name.text = x.Resource.GetName(x.Amount > 1, true);
            components.Count.text = x.Amount.ToString();
            // Amounts are kept within 1..MaxAmount only through button interactability. For
            // example, with MaxAmount 3 and an amount of 3, the add button is disabled.
            components.Add.interactable = x.Amount < x.MaxAmount;
            components.Remove.interactable = x.Amount > 1;
        }, by);

        AdjustCarousels(left, entry, newEntry);

        if ((VerifyIfCanAccept(left)) && left && GameManager.Info.NetworkController.IsNetworked)
        {
            // DateTime.Now becomes the commandTime that AdjustTradeResource compares on receipt to
            // discard older messages.
            GameManager.SendNetworkTrigger(nameof(AdjustTradeResource), entry.Resource, newEntry.Resource, newEntry.Amount, DateTime.Now);
        }
    }

    /// <summary>
    /// Applies a relative change to the current entry. The bounds come only from the add and remove
    /// buttons' interactability. A networked left change sends the same resource as old and new, so
    /// the receiver updates only the amount.
    /// </summary>
    private void AddRemoveHandler(TradeItemRow components, CircleList<TradeItemEntry> newList, bool left, int change)
    {
        var newEntry = newList.Current();
        newEntry.Amount += change;
        UpdateAnalysisForAi();
        components.Add.interactable = newEntry.Amount < newEntry.MaxAmount;
        components.Remove.interactable = newEntry.Amount > 1;
        components.Count.text = newEntry.Amount.ToString();
        if (left && GameManager.Info.NetworkController.IsNetworked)
        {
            GameManager.SendNetworkTrigger(nameof(AdjustTradeResource), newEntry.Resource, newEntry.Resource, newEntry.Amount, DateTime.Now);
        }
        VerifyIfCanAccept(left);
    }

    /// <summary>
    /// For a networked left delete, all left delete buttons stay disabled until the release flag
    /// reaches Update, so only one delete index is in flight at a time. The index sent matches the
    /// row position, which RemoveItem keeps stable.
    /// </summary>
    private void DeleteHandler(bool left, int index)
    {
        RemoveItem(left, index);
        UpdateAnalysisForAi();
        if (left && GameManager.Info.NetworkController.IsNetworked)
        {
            Manager.UiMap.TradePanel.LeftAddTradeRow.GetComponent<Button>().interactable = CanAddNewTradeRow(left);
            foreach (var control in leftControls)
            {
                control.transform.Find("Delete").GetComponent<Button>().interactable = false;
            }
            GameManager.SendNetworkTrigger(nameof(GameManager.DeleteTradeResource), index);
        }
    }

    /// <summary>
    /// Each null group is left unchanged. Hidden controls are drawn with Color.clear as well as
    /// made non-interactive. circleList is read only when canIncrement has a value, which is why
    /// the callers that pass only canCycle pass a null list.
    /// </summary>
    private void SetTradeRowInteractibility(CircleList<TradeItemEntry> circleList, TradeItemRow components, bool? canCycle, bool? canDelete, bool? canIncrement)
    {
        if (canCycle.HasValue)
        {
            components.Left.interactable = canCycle.Value;
            components.Left.gameObject.GetComponent<Image>().color = canCycle.Value ? Color.white : Color.clear;
            components.Right.interactable = canCycle.Value;
            components.Right.gameObject.GetComponent<Image>().color = canCycle.Value ? Color.white : Color.clear;
        }
        if (canDelete.HasValue)
        {
            components.Delete.interactable = canDelete.Value;
            components.Delete.gameObject.GetComponent<Image>().color = canDelete.Value ? Color.white : Color.clear;

            components.Delete.GetComponentInChildren<Button>().enabled = canDelete.Value;
        }
        if (canIncrement.HasValue)
        {
            // Even when editing is allowed, add and remove stay bounded by the current amount
            // against 1 and MaxAmount.
            components.Add.interactable = canIncrement.Value && circleList.Current().Amount < circleList.Current().MaxAmount;
            components.Add.gameObject.GetComponent<Image>().color = canIncrement.Value ? Color.white : Color.clear;
            components.Add.GetComponentInChildren<Button>().enabled = canIncrement.Value;
            components.Remove.interactable = canIncrement.Value && circleList.Current().Amount > 1;
            components.Remove.gameObject.GetComponent<Image>().color = canIncrement.Value ? Color.white : Color.clear;
            components.Remove.GetComponentInChildren<Button>().enabled = canIncrement.Value;
        }
    }
    /// <summary>
    /// Builds a row from the resources that side has left. With no resource given, it starts on the
    /// first remaining resource with amount 1. With a resource and amount, that entry starts at the
    /// amount and the others at 1. It needs rightPlayerTradeList and leftPlayerTradeList from
    /// ResetTradeUi.
    /// </summary>
    public void AddItem(bool left, ResourceType? resource = null, int? amount = null)
    {
        var controls = left ? leftControls : rightControls[rightPlayerTradeList.Index];
        var correctList = left ? leftResourcesLists : rightResourcesLists[rightPlayerTradeList.Index];
        GameObject go;
        Vector3 startPositon = left ? leftStart : rightStart;
        PlayerState correctPlayer = left ? leftPlayerTradeList.Current() : rightPlayerTradeList.Current();
        var items = GetRemainingResources(left, correctPlayer).Select(x => 
        new TradeItemEntry()
        {
            Amount = resource.HasValue && amount.HasValue && resource == x.type ? amount.Value : 1,
            MaxAmount = correctPlayer.GetAmount(x.type),
            Resource = x.type
        }).ToList();

        var index = resource.HasValue ? items.FindIndex(entry => entry.Resource == resource) : 0;


        // An outer container stretched across the column holds the item prefab. RemoveItem
        // destroys the container through the item's parent.
        go = Instantiate(Resources.Load("Prefabs/TradeItemContainingRow")) as GameObject;
        go.transform.SetParent((left ? Manager.UiMap.TradePanel.LeftTradeColumn : Manager.UiMap.TradePanel.RightTradeColumn).transform);
        go.transform.localScale = Vector3.one;

        var outerRectTransform = go.GetComponent<RectTransform>();
        outerRectTransform.anchorMin = new Vector2(0, 1);
        outerRectTransform.anchorMax = new Vector2(1, 1);
        outerRectTransform.SetLeft(0);
        outerRectTransform.SetRight(0);

        GameObject go2 = Instantiate(Resources.Load("Prefabs/LeftTradeItem")) as GameObject;
        go2.transform.SetParent(go.transform);
        go2.transform.localRotation = Quaternion.identity;
        go2.transform.localScale = Vector3.one;

        TradeItemRow rowComponents = new TradeItemRow().Init(go2);

        // With only one remaining resource, the new row's arrows are hidden straight away.
        if (items.Count == 1)
        {
            SetTradeRowInteractibility(null, rowComponents, false, null, null);
        }


        CircleList<TradeItemEntry> newList = new CircleList<TradeItemEntry>(items, index);
        // AdjustCarousels runs before correctList.Add, so it prunes the new resource from existing
        // rows without touching the new row's own list.
        AdjustCarousels(left, newList.Current(), null);
        correctList.Add(newList);

        var tmp = newList.Current();
        // An example name is "Left_X_3" for the third left row showing resource X.
        go2.name = $"{(left ? "Left" : "Right")}_{tmp.Resource.GetName(false, true)}_{correctList.Count}";

        rowComponents.Add.interactable = tmp.Amount < tmp.MaxAmount;
        rowComponents.Remove.interactable = tmp.Amount > 1;

        rowComponents.Name.text = tmp.Resource.GetName(false, true);
        rowComponents.Count.text = tmp.Amount.ToString();
        VerifyIfCanAccept(left);
        UpdateAnalysisForAi();
        // Only rows created locally are broadcast; rows built from partner messages pass a
        // resource and are skipped.
        if (resource == null && GameManager.Info.NetworkController.IsNetworked)
        {
            GameManager.SendNetworkTrigger(nameof(CreateTradeResource), tmp.Resource, tmp.Resource, tmp.Amount, DateTime.Now);
        }
        // In networked play, right rows are display-only and are driven by partner messages.
        if (!left && GameManager.Info.NetworkController.IsNetworked)
        {
            rowComponents.Add.gameObject.SetActive(false);
            rowComponents.Remove.gameObject.SetActive(false);
            rowComponents.Left.gameObject.SetActive(false);
            rowComponents.Right.gameObject.SetActive(false);
            rowComponents.Delete.gameObject.SetActive(false);
        }
        else
        {
            rowComponents.Left.onClick.AddListener(() => { Toggle(rowComponents, newList, left, newList.Decrement, -1); });
            rowComponents.Right.GetComponent<Button>().onClick.AddListener(() => { Toggle(rowComponents, newList, left, newList.Increment, 1); });
            rowComponents.Add.onClick.AddListener(() => { AddRemoveHandler(rowComponents, newList, left, 1); });
            rowComponents.Remove.onClick.AddListener(() => { AddRemoveHandler(rowComponents, newList, left, -1); });
            // The index is captured at creation. Because RemoveItem always destroys the last
            // GameObject and shifts data upward, the delete button at position i still refers to
            // row i.
            var currentIndex = correctList.Count - 1;
            rowComponents.Delete.GetComponent<Button>().onClick.AddListener(() => { DeleteHandler(left, currentIndex); });
        }


        controls.Add(go2);
    }

    /// <summary>
    /// Logs each row's data beside the text its widgets show, on both sides, for comparing model
    /// and UI.
    /// </summary>
    public void TestButton()
    {

        for (int i = 0; i < leftResourcesLists.Count; i++)
        {
            var listItem = leftResourcesLists[i].Current();
            Debug.Log($"{i}:{listItem.Resource} at {listItem.Amount}");

            GameObject go = leftControls[i];
            Debug.Log($"{i}UI: {go.transform.Find("ResourceName").GetComponent<TextMeshProUGUI>().text}" + $" at {go.transform.Find("Count").GetComponent<TextMeshProUGUI>().text} ");
        }

        for (int i = 0; i < rightResourcesLists[rightPlayerTradeList.Index].Count; i++)
        {
            var listItem = rightResourcesLists[rightPlayerTradeList.Index][i].Current();
            Debug.Log($"{i}:{listItem.Resource} at {listItem.Amount}");

            GameObject go = rightControls[rightPlayerTradeList.Index][i];
            Debug.Log($"{i}UI: {go.transform.Find("ResourceName").GetComponent<TextMeshProUGUI>().text}" + $" at {go.transform.Find("Count").GetComponent<TextMeshProUGUI>().text} ");
        }
    }
    /// <summary>
    /// Shifts the data and labels of every row after index up by one, then drops the last list and
    /// destroys the last control's container, so surviving controls keep their listeners and
    /// positions. The removed entry's copy is added back as an option to every remaining row, which
    /// regain arrows when they have more than one option. For example, removing row 0 from [A,B,C]
    /// leaves controls showing B and C, and both can select A again.
    /// </summary>
    public void RemoveItem(bool left, int index)
    {
        var correctList = left ? leftResourcesLists : rightResourcesLists[rightPlayerTradeList.Index];
        var controls = left ? leftControls : rightControls[rightPlayerTradeList.Index];
        var itemToMove = correctList[index].Current().Copy();
        for (int i = index + 1; i <= correctList.Count - 1; i++)
        {
            var trade = correctList[i].Current();
            controls[i - 1].transform.Find("Column/ResourceName").GetComponent<TextMeshProUGUI>().text = trade.Resource.GetName(false, true);
            controls[i - 1].transform.Find("Column/Count").GetComponent<TextMeshProUGUI>().text = trade.Amount.ToString();
            correctList[i - 1].UpdateList(correctList[i].Items);
            correctList[i - 1].Index = correctList[i].Index;
        }
        correctList.RemoveAt(correctList.Count - 1);

        for (int i = 0; i < correctList.Count; i++)
        {
            correctList[i].Add(itemToMove);
            if (correctList[i].Count > 1) SetTradeRowInteractibility(null, new TradeItemRow().Init(controls[i]), true, null, null);
        }

        Destroy(controls[controls.Count - 1].transform.parent.gameObject);
        controls.RemoveAt(controls.Count - 1);
        var addButton = left ? Manager.UiMap.TradePanel.LeftAddTradeRow : Manager.UiMap.TradePanel.RightAddTradeRow;
        // The add button becomes usable again whenever fewer rows exist than tradeable resources.
        addButton.GetComponent<Button>().interactable = !(GameManager.Info.Manager.Rules.TradeableResources.Count == correctList.Count);
    }

    /// <summary>
    /// A null newState lets the TogglableButton choose the new state from its current one. A value
    /// is passed through as the state to set. Either way, ToggleAction's callback runs with the
    /// result and the AI analysis is refreshed.
    /// </summary>
    public void ToggleAcceptTrade(bool left, bool? newState = null)
    {
        var button = left ? Manager.UiMap.TradePanel.LeftAccept : Manager.UiMap.TradePanel.RightAccept;

        var toggleable = button.GetComponent<TogglableButton>();

        toggleable.Toggle(ToggleAction(left, newState), newState);
        UpdateAnalysisForAi();
    }

    /// <summary>
    /// The callback records the state and refreshes the commit buttons. On the left side, or on
    /// either side offline, rows are locked while accepted. Only a click on the left (newState
    /// null) in networked play is broadcast through NetworkTradeAcceptDeal, so forced toggles are
    /// not echoed back.
    /// </summary>
    private Action<bool> ToggleAction(bool left, bool? newState)
    {
        return state =>
        {
            if (left)
            {
                leftTradeAccepted = state;
            }
            else
            {
                rightTradeAccepted = state;
            }

            ResetCommitButtons();

            if (left || GameManager.Info.NetworkController.IsNetworked == false)
            {
                var AI = left ? leftPlayerTradeList.Current().AI != null : rightPlayerTradeList.Current().AI != null;

                var otherAccept = (left ? Manager.UiMap.TradePanel.RightAccept.GetComponent<TogglableButton>() : Manager.UiMap.TradePanel.LeftAccept.GetComponent<TogglableButton>()).Toggled;

                // An AI side stays editable while the other side has not accepted. For example, an
                // AI accepting while the human has not leaves the AI rows editable, and once the
                // human accepts they lock.
                var editable = state == false || (AI && otherAccept == false);
                var addButton = left ? Manager.UiMap.TradePanel.LeftAddTradeRow : Manager.UiMap.TradePanel.RightAddTradeRow;
                addButton.SetActive(editable);

                var controls = left ? leftControls : rightControls[rightPlayerTradeList.Index];
                var correctList = left ? leftResourcesLists : rightResourcesLists[rightPlayerTradeList.Index];
                for (int x = 0; x < controls.Count; x++)
                {
                    SetTradeRowInteractibility(correctList[x], new TradeItemRow().Init(controls[x]), editable, editable, editable);
                }
            }
            if (GameManager.Info.NetworkController.IsNetworked)
            {
                if (left && newState == null)
                {
                    if (state == true)
                    {
                        Manager.UiMap.TradePanel.WarningLabel.SetActive(false);
                    }
                    GameManager.SendNetworkTrigger(nameof(GameManager.NetworkTradeAcceptDeal), state, Account.UserName);
                }
            }
        };
    }

    /// <summary>
    /// Commit shows only when both sides have accepted, and it is interactable only if the sides
    /// also differ. Cancel shows otherwise, and both status labels are hidden.
    /// </summary>
    private void ResetCommitButtons()
    {
        var newState = leftTradeAccepted && rightTradeAccepted;
        Manager.UiMap.TradePanel.CommitTrade.SetActive(newState);
        Manager.UiMap.TradePanel.CommitTrade.GetComponent<Button>().interactable = newState && AreLeftAndRightDifferent();
        Manager.UiMap.TradePanel.CancelTrade.SetActive(!newState);
        Manager.UiMap.TradePanel.WarningLabel.SetActive(false);
        Manager.UiMap.TradePanel.WaitingAgreementLabel.SetActive(false);
    }

    /// <summary>
    /// Records and broadcasts the local agreement. While agreed, the commit button reads "Cancel",
    /// so a second press reaches UndoAcceptAgreementUi through FinishTrade.
    /// </summary>
    private void SetNetworkAgreementUi(bool agree)
    {
        weAgreedToTradeStatus = agree;
        GameManager.SendNetworkTrigger(nameof(GameManager.AgreedToTrade), agree);

        Manager.UiMap.TradePanel.WaitingAgreementLabel.SetActive(agree);
        Manager.UiMap.TradePanel.WaitingAgreementLabel.GetComponent<Text>().text = "Waiting for trade partner to agree";
        Manager.UiMap.TradePanel.CommitTrade.GetComponentInChildren<Text>().text = agree ? "Cancel" : "Trade";
    }

    /// <summary>
    /// Broadcasts a null agreement and then flips the left accept toggle with a null state. That
    /// path also broadcasts the accept change and unlocks the left rows.
    /// </summary>
    private void UndoAcceptAgreementUi()
    {
        weAgreedToTradeStatus = false;
        Manager.UiMap.TradePanel.WaitingAgreementLabel.SetActive(false);
        Manager.UiMap.TradePanel.WaitingAgreementLabel.GetComponent<Text>().text = "Waiting for trade partner to agree";
        GameManager.SendNetworkTrigger(nameof(GameManager.AgreedToTrade), null);
        Manager.UiMap.TradePanel.CommitTrade.GetComponentInChildren<Text>().text = "Trade";
        ToggleAcceptTrade(true);
    }

    /// <summary>
    /// Networked commit is a two-step handshake. The first press agrees, a second withdraws, and
    /// Update performs the trade once the partner also agrees. Offline, the modal closes and the
    /// trade applies immediately, with zero amounts left out of the history line.
    /// </summary>
    public void FinishTrade(bool commitTrade)
    {
        if (GameManager.Info.NetworkController.IsNetworked)
        {
            if (commitTrade)
            {
                if (weAgreedToTradeStatus)
                {
                    UndoAcceptAgreementUi();
                }
                else
                {
                    SetNetworkAgreementUi(true);
                }
            }
            else
            {
                // A networked cancel notifies the partner only when GameManager.ValidTradePartner
                // is true.
                CancelTrade(GameManager.ValidTradePartner());
            }
        }
        else
        {
            CancelTrade();
            if (commitTrade)
            {


                var left = leftResourcesLists.Select(x => new ResourcePriceInfo(x.Current().Resource, x.Current().Amount)).ToList();
                var right = rightResourcesLists[rightPlayerTradeList.Index].Select(x => new ResourcePriceInfo(x.Current().Resource, x.Current().Amount)).ToList();
                GameManager.Info.Manager.Rules.Trade(leftPlayerTradeList.Current(), rightPlayerTradeList.Current(), left, right);
                GameManager.Info.Manager.GameState.History.Add(new HistoryItem(leftPlayerTradeList.Current().ID, $"{leftPlayerTradeList.Current().Name} traded {string.Join(", ", left.Where(y => y.amount > 0).Select(x => string.Format("{0} {1}", x.amount, x.resource.GetName(false, true))).ToList())} to {rightPlayerTradeList.Current().Name} for {string.Join(", ", right.Where(y => y.amount > 0).Select(x => string.Format("{0} {1}", x.amount, x.resource.GetName(false, true))).ToList())}", DateTime.Now));
                Manager.EndAction();
            }

        }
    }

    /// <summary>
    /// Leaves only the cancel button usable, shows the partner-cancelled warning and clears the
    /// pending network state.
    /// </summary>
    public void NetworkCancelTrade()
    {
        foreach (Button button in Manager.UiMap.TradePanel.Panel.GetComponentsInChildren<Button>())
        {
            button.interactable = false;
        }
        Manager.UiMap.TradePanel.CancelTrade.GetComponent<Button>().interactable = true;
        Manager.UiMap.TradePanel.WarningLabel.SetActive(true);
        Manager.UiMap.TradePanel.WarningLabel.GetComponent<Text>().text = "Partner has cancelled trade";
        ResetTrade();
    }

    /// <summary>
    /// Hides the modal and the phase-3 actions but leaves the row data, which Update reads right
    /// after calling it. Network state is cleared only in networked play.
    /// </summary>
    private void CancelTrade(bool networkCancelInitiate = false)
    {
        Manager.UiMap.TradeModal.SetActive(false);
        CancelPhase3Action();
        if (networkCancelInitiate)
        {
            GameManager.CancelNetworkTrade();
        }
        if (GameManager.Info.NetworkController.IsNetworked)
        {
            ResetTrade();
        }

    }

    /// <summary>
    /// Moves the chosen side's player carousel by one, updates its name label and rebuilds the
    /// whole trade UI at the new index, discarding all rows.
    /// </summary>
    public void TogglePlayer(bool player1, bool decrement)
    {
        var toUpdate = player1 ? Manager.UiMap.TradePanel.LeftPlayerName : Manager.UiMap.TradePanel.RightPlayerName;


        var otherPlayer = player1 ? leftPlayerTradeList : rightPlayerTradeList;

        otherPlayer.Increment((x, y) => { toUpdate.GetComponent<TextMeshProUGUI>().text = x.Name; }, decrement ? -1 : 1);

        ResetTradeUi(otherPlayer.Index);
    }

    /// <summary>
    /// Old player buttons are destroyed first, so repeat calls do not stack duplicates. Buttons are
    /// placed downward from (6,110), each step being the button height plus 10.
    /// </summary>
    private void SetupNetworkSelector()
    {
        foreach (Transform child in Manager.UiMap.NetworkTradeMap.NetworkSelectorPanel.transform)
        {
            if (child.gameObject.name.StartsWith("TradePlayerButton"))
            {
                Destroy(child.gameObject);
            }
        }

        Vector2 offset = new Vector2(6, 110);
        Vector2 padding = new Vector2(0, 10);
        for (int i = 0; i < GameManager.Info.Manager.GameState.Players.Count; i++)
        {
            if (GameManager.Info.Manager.GameState.Players[i].ID != GameManager.Info.Manager.GameState.CurrentPlayer.ID)
            {

                GameObject go = (GameObject)Instantiate(Resources.Load("Prefabs/TradePlayerButton"));
                go.name = $"TradePlayerButton_{i}";
                go.transform.SetParent(Manager.UiMap.NetworkTradeMap.NetworkSelectorPanel.transform);
                go.transform.localRotation = Quaternion.identity;
                go.transform.localPosition = offset;
                go.GetComponentInChildren<Text>().text = GameManager.Info.Manager.GameState.Players[i].Name;
                go.GetComponent<TradePlayerPrefab>().MyPlayer = GameManager.Info.Manager.GameState.Players[i];
                // A copy of i, so each button's listener targets its own player.
                var index = i;
                go.GetComponent<Button>().onClick.AddListener(() => SendTradeRequest(GameManager.Info.Manager.GameState.Players[index]));
                offset -= padding;
                offset.y -= go.GetComponent<RectTransform>().GetHeight();
                go.transform.localScale = Vector3.one;
            }

        }
    }

    /// <summary>
    /// Registers a new trade id with GameManager and shows the waiting panel with this client as
    /// host.
    /// </summary>
    private void SendTradeRequest(PlayerState targetPlayer)
    {
        //means host is requesting trade
        var tradeId = Guid.NewGuid();
        GameManager.SetNetworkTrade(targetPlayer.ID, tradeId, DateTime.Now);
        ShowWaitingResponse(GameManager.Info.Manager.GameState.CurrentPlayer.Name, targetPlayer.Name, Account.UserName, tradeId);
    }

    /// <summary>
    /// Networked games first show the player selector and hide the trade panel, while offline games
    /// go straight to the trade panel. Both paths rebuild the rows.
    /// </summary>
    public void SetupTradeUi()
    {
        Init();
        Manager.UiMap.TradeModal.SetActive(true);


        Manager.UiMap.NetworkTradeMap.Panel.SetActive(GameManager.Info.NetworkController.IsNetworked);
        Manager.UiMap.TradePanel.Panel.SetActive(!GameManager.Info.NetworkController.IsNetworked);
        if (GameManager.Info.NetworkController.IsNetworked)
        {
            Manager.UiMap.NetworkTradeMap.NetworkSelectorPanel.SetActive(true);
            Manager.UiMap.NetworkTradeMap.RequestPanel.SetActive(false);
            SetupNetworkSelector();
        }

        ResetTradeUi();

    }

    /// <summary>
    /// A null target means the partner is the current player, which is the case when
    /// AcceptNetworkTrade opens the panel. The right accept button and add button are locked
    /// because that side is driven by the partner.
    /// </summary>
    internal void InitNetworkTradePanel(Guid? tradeTarget)
    {
        Manager.UiMap.NetworkTradeMap.Panel.SetActive(false);
        Manager.UiMap.TradePanel.Panel.SetActive(true);
        Manager.UiMap.TradePanel.RightAccept.GetComponent<Button>().interactable = false;
        Manager.UiMap.TradePanel.RightAddTradeRow.SetActive(false);

        var tradee = tradeTarget.HasValue ? GameManager.Info.Manager.GameState.Players.First(x => x.ID == tradeTarget.Value) : GameManager.Info.Manager.GameState.CurrentPlayer;

        Manager.UiMap.TradePanel.RightPlayerName.GetComponent<TextMeshProUGUI>().text = tradee.Name;
        Manager.UiMap.TradePanel.LeftPlayerName.GetComponent<TextMeshProUGUI>().text = "You";


        ResetTradeUi();
        Manager.UiMap.TradePanel.LeftPlayerDecrement.SetActive(false);
        Manager.UiMap.TradePanel.LeftPlayerIncrement.SetActive(false);
        Manager.UiMap.TradePanel.RightPlayerIncrement.SetActive(false);
        Manager.UiMap.TradePanel.RightPlayerDecrement.SetActive(false);
    }

    /// <summary>
    /// Only updates the request panel text for a client watching someone else's trade.
    /// </summary>
    internal void HandleAcceptForObserver(Guid? tradeTarget)
    {
        Manager.UiMap.NetworkTradeMap.RequestInfoText.GetComponent<Text>().text = "Trade accepted";
        Manager.UiMap.NetworkTradeMap.RequestInfoStatus.GetComponent<Text>().text = string.Empty;

    }
    /// <summary>
    /// For the host, the cancel button becomes "Back" and now only closes the phase-3 actions. For
    /// the target, the accept button is hidden.
    /// </summary>
    public void HandleDeclineByTarget(bool host, Guid? tradeTarget)
    {
        Manager.UiMap.NetworkTradeMap.RequestInfoText.GetComponent<Text>().text = "Trade declined";
        Manager.UiMap.NetworkTradeMap.RequestInfoStatus.GetComponent<Text>().text = string.Empty;
        if (host)
        {
            Manager.UiMap.NetworkTradeMap.TradeCancelButton.GetComponentInChildren<Text>().text = "Back";
            var button = Manager.UiMap.NetworkTradeMap.TradeCancelButton.GetComponentInChildren<Button>();
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(CancelPhase3Action);
        }
        else
        {
            Manager.UiMap.NetworkTradeMap.RespondeeTradeAcceptButton.SetActive(false);
            Manager.UiMap.NetworkTradeMap.TradeCancelButton.GetComponentInChildren<Text>().text = "Close";
        }
    }

    /// <summary>
    /// Mirrors the partner's accept state on the right button and in rightTradeAccepted, then
    /// recomputes which commit buttons show.
    /// </summary>
    public void UpdateHandshake(bool value)
    {

        ToggleAcceptTrade(false, value);
        if (value == true)
        {
            Manager.UiMap.TradePanel.WarningLabel.SetActive(false);
        }
        rightTradeAccepted = value;
        ResetCommitButtons();
    }

    /// <summary>
    /// Accepts the pending request and opens the trade panel against the current player.
    /// </summary>
    public void AcceptNetworkTrade()
    {
        GameManager.RespondToNetworkTrade(true);
        InitNetworkTradePanel(null);

    }

    /// <summary>
    /// The host's cancel and the partner's decline both send TradeRequestResponse with false before
    /// closing the phase-3 actions.
    /// </summary>
    public void TradeHostCancelNetworkTrade(Guid tradeId)
    {
        GameManager.SendNetworkTrigger(nameof(GameManager.TradeRequestResponse), tradeId, false, DateTime.Now);
        CancelPhase3Action();
    }

    public void TradePartnerCancelNetworkTrade(Guid tradeId)
    {
        GameManager.SendNetworkTrigger(nameof(GameManager.TradeRequestResponse), tradeId, false, DateTime.Now);
        CancelPhase3Action();
    }

    /// <summary>
    /// Sends an acceptance for the trade id and closes the phase-3 actions.
    /// </summary>
    public void TradePartnerAcceptNetworkTrade(Guid tradeId)
    {

        GameManager.SendNetworkTrigger(nameof(GameManager.TradeRequestResponse), tradeId, true, DateTime.Now);
        CancelPhase3Action();
    }

    /// <summary>
    /// Only the action is activated; the container argument is not read.
    /// </summary>
    private void EnablePhase3SubActions(GameObject container, ActionName action)
    {
        ActionManager.Activate(action);
    }

    /// <summary>
    /// Picks one of three roles by comparing this client's account name with the host and target
    /// names: host, target, or observer. The cancel button's listeners are cleared before one
    /// role-specific handler is added. Exceptions are written to the debug log instead of escaping.
    /// </summary>
    internal void ShowWaitingResponse(string hostAccount, string targetAccount, string account, Guid tradeId)
    {
        try
        {
            Init();
            var host = account == hostAccount;
            var target = account == targetAccount;
            Manager.UiMap.Phase3SubActions.SetActive(true);
            EnablePhase3SubActions(Manager.UiMap.Phase3SubActions, ActionName.Trade);

            Manager.UiMap.TradePanel.Panel.SetActive(false);

            Manager.UiMap.NetworkTradeMap.NetworkSelectorPanel.SetActive(false);
            Manager.UiMap.NetworkTradeMap.Panel.SetActive(true);
            Manager.UiMap.NetworkTradeMap.RequestPanel.SetActive(true);
            Manager.UiMap.NetworkTradeMap.RespondeeTradeAcceptButton.SetActive(target);
            Manager.UiMap.NetworkTradeMap.RequestInfoStatus.SetActive(!target);


            Manager.UiMap.NetworkTradeMap.TradeCancelButton.GetComponentInChildren<Button>().onClick.RemoveAllListeners();
            if (host)
            {

                Manager.UiMap.NetworkTradeMap.TradeCancelButton.GetComponentInChildren<Text>().text = "Cancel";
                Manager.UiMap.NetworkTradeMap.TradeCancelButton.GetComponentInChildren<Button>().onClick.AddListener(() => TradeHostCancelNetworkTrade(tradeId));
                Manager.UiMap.NetworkTradeMap.RequestInfoText.GetComponent<Text>().text = $"Trade with {targetAccount}";
                Manager.UiMap.NetworkTradeMap.RequestInfoStatus.GetComponent<Text>().text = $"Waiting";
            }
            else if (target)
            {
                Manager.UiMap.NetworkTradeMap.TradeCancelButton.GetComponentInChildren<Text>().text = "Decline";
                Manager.UiMap.NetworkTradeMap.TradeCancelButton.GetComponentInChildren<Button>().onClick.AddListener(() => TradePartnerCancelNetworkTrade(tradeId));
                Manager.UiMap.NetworkTradeMap.RequestInfoText.GetComponent<Text>().text = $"Trade from {hostAccount}";
            }
            else
            {

                Manager.UiMap.NetworkTradeMap.TradeCancelButton.GetComponentInChildren<Text>().text = "Ignore";
                Manager.UiMap.NetworkTradeMap.TradeCancelButton.GetComponentInChildren<Button>().onClick.AddListener(() => Manager.UiMap.Phase3SubActions.SetActive(false));
                Manager.UiMap.NetworkTradeMap.RequestInfoText.GetComponent<Text>().text = $"Trade from {hostAccount}";
                Manager.UiMap.NetworkTradeMap.RequestInfoStatus.GetComponent<Text>().text = $"to {targetAccount}";
            }
        }
        catch (Exception ex)
        {
            UnityEngine.Debug.Log(ex.Message);
            UnityEngine.Debug.Log(ex.StackTrace);
        }
    }

    /// <summary>
    /// Rebuilds everything: the player carousels, empty row lists for every other player, destroyed
    /// row objects, add-button states, names, accept toggles forced off, and the AI status labels.
    /// indexToGo selects the partner directly, and otherwise a networked game uses the registered
    /// trade partner.
    /// </summary>
    public void ResetTradeUi(int? indexToGo = null)
    {
        Init();
        partnerTradeAgreementStatus = null;
        ResetCommitButtons();


        var playerIndex = GameManager.Info.NetworkController.IsNetworked ? GameManager.MyPlayerIndex() : GameManager.Info.Manager.GameState.CurrentPlayerIndex;

        leftPlayerTradeList = new CircleList<PlayerState>(GameManager.Info.Manager.GameState.Players, playerIndex);

        rightResourcesLists.Clear();
        leftResourcesLists.Clear();
        foreach (var goList in rightControls)
        {
            foreach (var go in goList)
                Destroy(go);
        }
        foreach (var go in leftControls)
        {
            Destroy(go);
        }
        leftControls.Clear();
        rightControls.Clear();
        var otherPlayer = GameManager.Info.Manager.GameState.Players.Where(x => x.ID != GameManager.MyPlayer().ID).ToList();
        foreach (var player in otherPlayer)
        {
            rightControls.Add(new List<GameObject>());
            rightResourcesLists.Add(new List<CircleList<TradeItemEntry>>());

        }
        int chosenPlayer = 0;
        if (!indexToGo.HasValue)
        {
            var player = GameManager.GetTradePartner();
            // The partner is looked up among the non-local players. Offline, or when
            // GameManager.GetTradePartner returns null, the first other player is used.
            chosenPlayer = GameManager.Info.NetworkController.IsNetworked && player != null ? otherPlayer.GetFirstIndex(x => x.ID == player.ID) : 0;
        }
        else
        {
            chosenPlayer = indexToGo.Value;
        }

        rightPlayerTradeList = new CircleList<PlayerState>(otherPlayer, chosenPlayer);

        Manager.UiMap.TradePanel.RightAddTradeRow.GetComponent<Button>().interactable = GameManager.Info.Manager.Rules.TradeableResources.Any(x => rightPlayerTradeList.Current().GetAmount(x) >= 1);

        Manager.UiMap.TradePanel.LeftAddTradeRow.GetComponent<Button>().interactable = GameManager.Info.Manager.Rules.TradeableResources.Any(x => leftPlayerTradeList.Current().GetAmount(x) >= 1);
        Manager.UiMap.TradePanel.LeftPlayerName.GetComponent<TextMeshProUGUI>().text = leftPlayerTradeList.Current().Name;
        Manager.UiMap.TradePanel.RightPlayerName.GetComponent<TextMeshProUGUI>().text = rightPlayerTradeList.Current().Name;

        Manager.UiMap.TradePanel.RightPlayerDecrement.SetActive(rightPlayerTradeList.Count > 1);
        Manager.UiMap.TradePanel.RightPlayerIncrement.SetActive(rightPlayerTradeList.Count > 1);
        // Both accepts are forced off before the accept buttons are re-checked, so a previous
        // trade's acceptance does not carry over.
        ToggleAcceptTrade(true, false);
        ToggleAcceptTrade(false, false);
        VerifyIfCanAccept(true);
        VerifyIfCanAccept(false);

        SetAiMenu(true);
        SetAiMenu(false);
    }

    /// <summary>
    /// The status label is visible only for an AI side, and its text resets to the given value,
    /// empty by default.
    /// </summary>
    private void SetAiMenu(bool left, string text = "")
    {
        var AI = left ? leftPlayerTradeList.Current().AI != null : rightPlayerTradeList.Current().AI != null;
        var tw = left ? Manager.UiMap.TradePanel.LeftAiTradeStatus : Manager.UiMap.TradePanel.RightAiTradeStatus;
        tw.SetActive(AI);
        tw.GetComponent<TextMeshProUGUI>().text = text;
    }

    /// <summary>
    /// Does nothing unless exactly one side is AI, and throws NotSupportedException when both are.
    /// The AI evaluates the current rows from its own view: fromPartner is the other side's rows
    /// and toPartner its own. Its verdict sets the status text and forces its accept toggle.
    /// </summary>
    private void UpdateAnalysisForAi()
    {

        var leftAi = leftPlayerTradeList.Current().AI;
        var rightAi = rightPlayerTradeList.Current().AI;

        if (leftAi == null && rightAi == null) return;
        if (leftAi != null && rightAi != null) throw new NotSupportedException("We currently don't support AIs trading, so this should never happen");

        var text = leftAi != null ? Manager.UiMap.TradePanel.LeftAiTradeStatus : Manager.UiMap.TradePanel.RightAiTradeStatus;

        var leftResources = leftResourcesLists.Select(x => (x.Current().Resource, x.Current().Amount)).ToList();
        var rightResources = rightResourcesLists[rightPlayerTradeList.Index].Select(x => (x.Current().Resource, x.Current().Amount)).ToList();

        var evaluate = new Func<IBaseAI, bool, PlayerState, List<(ResourceType resource, int amount)>, List<(ResourceType resource, int amount)>, GameObject, GameObject, bool>((ai, left, partner, fromPartner, toPartner, status, toggle) =>
        {
            if (ai == null) return false;

            var acceptsTrade = ai.EvaluateTrade(partner, fromPartner, toPartner);
            if (acceptsTrade)
            {
                status.SetActive(true);
                status.GetComponent<TextMeshProUGUI>().text = "AI accepts trade";
            }
            else
            {
                status.GetComponent<TextMeshProUGUI>().text = "AI rejects trade";
            }

            toggle.GetComponent<TogglableButton>().Toggle(ToggleAction(left, acceptsTrade), acceptsTrade);

            return acceptsTrade;
        });

        // Both calls share the AI status label; the call whose AI is null returns false at once.
        evaluate(leftAi, true, rightPlayerTradeList.Current(), rightResources, leftResources, text, Manager.UiMap.TradePanel.LeftAccept);
        evaluate(rightAi, false, leftPlayerTradeList.Current(), leftResources, rightResources, text, Manager.UiMap.TradePanel.RightAccept);

    }

}
