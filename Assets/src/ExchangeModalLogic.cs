/*
 * Drives a three-page exchange modal: page 0 builds ad-hoc market rows priced through
 * Rules.GetMarketConversion, the trade page edits a fixed set of rows against the selected rival's
 * trader, and the raid page shows the selected rival's favour, rewards and campaign standings.
 * Button handlers change row amounts, recompute prices and store whether the visible page may
 * finish in _zeroPageStage or _twoPageStage; Update then copies the matching flag onto the Finish
 * button every frame. Accept applies the trade for the active page, records the exchange with the
 * rule state manager and rebuilds the trade rows with the modal left open. Show must run first,
 * because it finds the GameManager that every other member reads through _manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.MainScene.UIActions;
using HexGridStandard;
using TransportTypes;
using TransportTypes.GameTypes;
using RulesLibrary;
using RulesLibrary.Implementations;
using RulesLibrary.Rules;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using TransportTypes.Helpers;

public class ExchangeModalLogic : MonoBehaviour
{
    /// <summary>
    /// One entry per fixed trade-page row. The sign of Amount sets the direction: positive sells to
    /// the trader and negative buys from it. The list is emptied and refilled each time
    /// SetupBankItems runs.
    /// </summary>
    private readonly List<ExchangeItemEntry> _bankResourcesList = new List<ExchangeItemEntry>();
    /// <summary>
    /// One single-entry CircleList per row made by AddItem on page 0; Accept and AddRemoveHandler
    /// read each list's Current() entry.
    /// </summary>
    private readonly List<CircleList<ExchangeItemEntry>> _resourcesList = new List<CircleList<ExchangeItemEntry>>();
    /// <summary>
    /// Row objects spawned by AddItem; the count sets where the next row is placed.
    /// </summary>
    private readonly List<GameObject> _resourceControls = new List<GameObject>();
    /// <summary>
    /// Local position of the first AddItem row. Each later row moves down by _offset, so the third
    /// row (count 2) sits at y = 125 + 2 × -65 = -5.
    /// </summary>
    private readonly UnityEngine.Vector3 _start = new UnityEngine.Vector3(-178, 125, 0);
    private readonly UnityEngine.Vector3 _offset = new UnityEngine.Vector3(0, -65, 0);
    private GameManager _manager;
    /// <summary>
    /// Index into City.Rivals for the trade page, wrapped by AdjustCityIndex and kept separate from
    /// the raid page's index.
    /// </summary>
    private int _currentTradeRivalIndex = 0;
    /// <summary>
    /// Index into City.Rivals for the raid page; SetupCityInfoPage reads it.
    /// </summary>
    private int _currentCityRivalIndex = 0;
    /// <summary>
    /// True when every page-0 row is valid and the player's ducats stay at zero or above after all
    /// row changes. AddRemoveHandler sets it.
    /// </summary>
    private bool _zeroPageStage;
    /// <summary>
    /// True when SecondPageCanTrade accepts the current trade-page rows.
    /// </summary>
    private bool _twoPageStage;

    /// <summary>
    /// Static flags that Show resets to false each time the modal opens.
    /// </summary>
    public static bool Upgrading = false;
    public static bool UpgradingPrestige = false;
    /// <summary>
    /// Guards Show so the page-arrow listeners are attached only once across repeated openings.
    /// </summary>
    private bool BoundEvents = false;

    /// <summary>
    /// Destroys the page-0 rows, empties the row lists and hides the modal.
    /// </summary>
    public void Cancel()
    {
        Clear();
    }

    /// <summary>
    /// Colour given to the reward title and text when the city qualifies for rewards; negative is
    /// used when favour is below the requirement.
    /// </summary>
    Color positive = new Color(0.08235294f, 0.4627451f, 0.0f, 1);
    Color negative = new Color(0.70980394f, 0.015686275f, 0.0f, 1);

    /// <summary>
    /// Re-applied every frame, so Finish is never clickable on the raid page, and otherwise follows
    /// the stage flag of whichever page is visible.
    /// </summary>
    private void Update()
    {
        if (_manager == null) return;
        if (_manager.UiMap.ExchangeModal.RaidPage.activeInHierarchy)
        {
            _manager.UiMap.ExchangeModal.FinishButton.GetComponent<Button>().interactable = false;
        }
        else if (_manager.UiMap.ExchangeModal.TradePage.activeInHierarchy)
        {
            _manager.UiMap.ExchangeModal.FinishButton.GetComponent<Button>().interactable = _twoPageStage;
        }
        else
        {
            _manager.UiMap.ExchangeModal.FinishButton.GetComponent<Button>().interactable = _zeroPageStage;
        }
    }

    /// <summary>
    /// Removes only children whose name starts with "Exchange", which are the rows named by
    /// AddItem, and drops all list state. With closeMenu false the modal stays open and the trade
    /// rows are rebuilt at zero instead.
    /// </summary>
    private void Clear(bool closeMenu = true)
    {
        foreach (Transform child in _manager.UiMap.ExchangeModal.ExchangeColumn.transform)
            if (child.gameObject.name.StartsWith("Exchange"))
                Destroy(child.gameObject);

        _resourceControls.Clear();
        _resourcesList.Clear();
        _bankResourcesList.Clear();

        if (closeMenu)
            _manager.UiMap.ExchangeModal.Container.SetActive(false);
        else
            SetupBankItems();
    }

    /// <summary>
    /// Rival currently selected on the trade page; the trader lookups and Accept all use it.
    /// </summary>
    Rival TradeRival() => GameManager.Info.Manager.GameState.City.Rivals[_currentTradeRivalIndex];

    /// <summary>
    /// The arrows step the trade or raid index depending on the visible page, then redraw only that
    /// page. On page 0 nothing happens.
    /// </summary>
    public void AdjustCity(int increment)
    {
        if (_manager.UiMap.ExchangeModal.TradePage.activeInHierarchy)
        {
            AdjustCityIndex(increment, ref _currentTradeRivalIndex);
            SetupBankItems();
        }
        else if (_manager.UiMap.ExchangeModal.RaidPage.activeInHierarchy)
        {

            AdjustCityIndex(increment, ref _currentCityRivalIndex);
            SetupCityInfoPage();
        }
    }

    /// <summary>
    /// Wraps the index around the rival list. With 3 rivals, 2 + 1 gives 3 and wraps to 0, and 0 -
    /// 1 gives -1 and wraps to 2.
    /// </summary>
    private void AdjustCityIndex(int increment, ref int index)
    {
        index += increment;

        if (index < 0)
        {
            index = GameManager.Info.Manager.GameState.City.Rivals.Count - 1;
        }
        else if (index >= GameManager.Info.Manager.GameState.City.Rivals.Count)
        {
            index = 0;
        }
    }

    /// <summary>
    /// Completes the exchange shown on the active page, then rebuilds the trade rows so the modal
    /// can be reused in the same turn.
    /// </summary>
    public void Accept()
    {
        // Callback handed to the rule and trader exchange calls. When networked it sends the
        // exchanged resources as JSON with the other arguments it receives; offline it does
        // nothing.
        Action<Guid, bool, List<ExchangeResourceInfo>, string> action = (g, s, d, n) =>
        {
            if (GameManager.Info.NetworkController.IsNetworked)
            {
                GameManager.SendNetworkTrigger("ExchangeResources", g, Newtonsoft.Json.JsonConvert.SerializeObject(d), s, n);
            }
        };
        // Page 0 is the case where neither the raid page nor the trade page is active.
        if (!_manager.UiMap.ExchangeModal.RaidPage.activeInHierarchy && !_manager.UiMap.ExchangeModal.TradePage.activeInHierarchy)
        {
            // Only rows with a non-zero amount are passed on, as (resource, amount) pairs.
            GameManager.Info.Manager.Rules.ExchangeResources(_resourcesList.Where(x => x.Current().Amount != 0).Select(x => (x.Current().Resource, x.Current().Amount)), GameManager.Info.Manager.GameState.CurrentPlayer, action, GameManager.Info.Manager.GameState);
        }
        else if (_manager.UiMap.ExchangeModal.TradePage.activeInHierarchy)
        {
            // The rival is read once, so the trader lookup and the rival argument always refer to
            // the same city.
            var trader = TradeRival();

            GameManager.Info.Manager.GameState.City.RivalTraders[trader].Exchange(
                _bankResourcesList.Where(x => x.Amount != 0).Select(x => (x.Resource, x.Amount)).ToList(),
                GameManager.Info.Manager.GameState.CurrentPlayer, 
                GameManager.Info.Manager.GameState, action, trader, false, false);
        }

        // These steps run after either exchange: the player's exchange is recorded, then pass
        // buttons and available actions are refreshed before the rows are reset.
        GameManager.Info.Manager.GameState.RuleStateManager.MakeExchange(GameManager.Info.Manager.GameState.CurrentPlayer);
        _manager.CheckPassButtons();
        ActionManager.RefreshActions();
        Clear(false);
    }

    /// <summary>
    /// Opens the modal with no building, tile, player or price context.
    /// </summary>
    public void Initiate()
    {
        Show(buildingType: BuildingType.None, currentTile: null, currentPlayer: null, price: null);
    }

    /// <summary>
    /// Add stays enabled up to MaxAmount and Remove while the amount is above zero. The row's
    /// ducats, prestige, influence and validity are recomputed from GetMarketConversion and written
    /// back into the entry, which AddRemoveHandler later totals. Invalid rows turn red.
    /// </summary>
    private void UpdateRow(ExchangeItemRow rowComponents, ExchangeItemEntry c, PlayerState player, ExchangeType tradeType)
    {
        rowComponents.Add.interactable = c.Amount < c.MaxAmount;
        rowComponents.Remove.interactable = c.Amount > 0;

        var (valid, ducats, Prestige, Influence, ConversionCost, PrestigeConversionCost) =
            GameManager.Info.Manager.Rules.GetMarketConversion(c.Resource, c.Amount, player, tradeType);

        c.Ducats = ducats;
        c.Prestige = Prestige;
        c.Influence = Influence;
        c.Valid = valid;

        var colour = new Color(50f/255, 50f/255, 50f/255);

        rowComponents.Name.color = valid ? colour : Color.red;
        rowComponents.Count.color = valid ? colour : Color.red;
        rowComponents.DucatAmt.color = valid ? colour : Color.red;
        rowComponents.PrestigeAmt.color = valid ? colour : Color.red;
        rowComponents.DucatLabel.color = valid ? colour : Color.red;
        rowComponents.PrestigeLabel.color = valid ? colour : Color.red;
        rowComponents.TradeLabel.color = valid ? colour : Color.red;

        // The resource name is plural for any amount other than 1, including 0.
        rowComponents.Name.text = ResourceTypeHelper.GetName(c.Resource, c.Amount != 1);
        rowComponents.Count.text = c.Amount.ToString();
        rowComponents.DucatAmt.text = c.Ducats.ToString();
        rowComponents.PrestigeAmt.text = c.Prestige.ToString();
        rowComponents.Transaction.text = "";
    }

    /// <summary>
    /// Builds a zero-amount entry priced by GetMarketConversion. A sell entry is capped at what the
    /// player currently holds; a buy entry has no practical cap.
    /// </summary>
    private ExchangeItemEntry GetConversionEntry(PlayerState player, ResourceType resource, ExchangeType tradeType)
    {
        var entry = new ExchangeItemEntry { Amount = 0, Resource = resource };

        var (valid, ducats, Prestige, Influence, ConversionCost, PrestigeConversionCost) = GameManager.Info.Manager.Rules.GetMarketConversion(resource, entry.Amount, player, tradeType);

        entry.MaxAmount = tradeType == ExchangeType.Sell ? player.GetAmount(resource) : int.MaxValue;
        entry.Ducats = ducats;
        entry.Valid = valid;
        entry.Influence = Influence;
        entry.Prestige = Prestige;

        return entry;
    }

    /// <summary>
    /// Spawns a row prefab under ExchangeColumn and wraps its entry in a one-item CircleList. The
    /// Add and Remove buttons then set the amount to one above or below the current value.
    /// </summary>
    public void AddItem(ResourceType resource, ExchangeType tradeType)
    {
        var conversionEntry = GetConversionEntry(GameManager.Info.Manager.GameState.CurrentPlayer, resource, tradeType);

        var t = Instantiate(Resources.Load("Prefabs/ExchangeItem"), _manager.UiMap.ExchangeModal.ExchangeColumn.transform) as GameObject;
        // Rows are placed by count, so clearing _resourceControls restarts placement at _start.
        t.transform.localPosition = _start + (_resourceControls.Count * _offset);
        t.transform.localRotation = Quaternion.identity;
        t.transform.localScale = UnityEngine.Vector3.one;

        var rectTransform = t.GetComponent<RectTransform>();

        // Anchoring both x ends to the top edge stretches the row across the column width.
        rectTransform.anchorMin = new Vector2(0f, 1f);
        rectTransform.anchorMax = new Vector2(1f, 1f);
        rectTransform.SetLeft(0);
        rectTransform.SetRight(0);

        var rowComponents = new ExchangeItemRow(resource).Init(t);

        var newList = new CircleList<ExchangeItemEntry>(new List<ExchangeItemEntry> { conversionEntry }, 0, true);
        _resourcesList.Add(newList);
        var current = newList.Current();

        // The "Exchange" prefix is what Clear matches when it removes these rows.
        t.name = $"Exchange_{_resourcesList.Count}";
        rowComponents.TradeLabel.text = tradeType == ExchangeType.Sell ? "Sell" : "Buy";
        UpdateRow(rowComponents, current, GameManager.Info.Manager.GameState.CurrentPlayer, tradeType);

        // current is the same object that newList.Current() returns, so current.Amount reflects
        // the last change made by AddRemoveHandler.
        rowComponents.Add.onClick.AddListener(() =>
        {
            AddRemoveHandler(rowComponents, newList, current.Amount + 1, GameManager.Info.Manager.GameState.CurrentPlayer, tradeType);
        });
        rowComponents.Remove.onClick.AddListener(() =>
        {
            AddRemoveHandler(rowComponents, newList, current.Amount - 1, GameManager.Info.Manager.GameState.CurrentPlayer, tradeType);
        });

        t.SetActive(true);
        _resourceControls.Add(t);
    }

    /// <summary>
    /// Binds one prebuilt trade-page row, found by object name, to a new zero-amount entry. The
    /// left button adds 1, toward selling; the right button subtracts 1, toward buying.
    /// </summary>
    private void SetupBankSellRow(string name, ResourceType resource, bool allowedToTrade)
    {
        var t = _manager.UiMap.ExchangeModal.TradePage.FindDescendant(name);

        var left = t.FindDescendant("ToggleLeft").GetComponent<Button>();
        var right = t.FindDescendant("ToggleRight").GetComponent<Button>();
        var resourceAmount = t.FindDescendant("Count").GetComponent<TextMeshProUGUI>();
        var ducatAmount = t.FindDescendant("DucatAmount").GetComponent<TextMeshProUGUI>();
        var sellLabel = t.FindDescendant("BuySellLabel").GetComponent<TextMeshProUGUI>();
        var resourceName = t.FindDescendant("ResourceName").GetComponent<TextMeshProUGUI>();

        var exchangeItem = new ExchangeItemEntry { Resource = resource, Amount = 0 };
        // The entry is appended to _bankResourcesList before any handler runs, so the page totals
        // include this row.
        _bankResourcesList.Add(exchangeItem);

        // Here the name is plural only when the magnitude is above 1, so 0 shows the singular
        // form.
        resourceName.text = ResourceTypeHelper.GetName(resource, Math.Abs(exchangeItem.Amount) > 1);

        sellLabel.text = exchangeItem.Amount > 0 ? "Sell" : "Buy";
        resourceAmount.text = Math.Abs(exchangeItem.Amount).ToString();
        ducatAmount.text = Math.Abs(exchangeItem.Ducats).ToString();

        var trader = TradeRival();
        var bank = GameManager.Info.Manager.GameState.City.RivalTraders[trader];
        var currPlayer = GameManager.Info.Manager.GameState.CurrentPlayer;

        // Left needs the trader's consent for Amount + 1, plus either enough held by the player
        // for one more sold unit or a current buy that is only being reduced. The first render
        // also requires allowedToTrade.
        left.interactable = allowedToTrade && bank.CanTradeResource(exchangeItem.Resource, exchangeItem.Amount + 1, currPlayer, GameManager.Info.Manager.GameState, trader, out _) &&
                            (Math.Abs(exchangeItem.Amount) + 1 <= currPlayer.GetAmount(exchangeItem.Resource) || exchangeItem.Amount < 0);
        // Right mirrors this on the trader's side: the trader must hold one more unit than the
        // current magnitude, unless the row is currently a sale being reduced.
        right.interactable = allowedToTrade && bank.CanTradeResource(exchangeItem.Resource, exchangeItem.Amount - 1, currPlayer, GameManager.Info.Manager.GameState, trader, out _) &&
                             (Math.Abs(exchangeItem.Amount) + 1 <= bank.GetAmount(exchangeItem.Resource) || exchangeItem.Amount > 0);

        // Applies a step of +1 or -1, reprices the row through GetRate, refreshes both buttons
        // from the new amount, then updates the page total and _twoPageStage.
        Action<ExchangeItemEntry, int> addRemoveHandler = (entry, change) =>
        {
            entry.Amount += change;

            if (exchangeItem.Resource == ResourceType.Crane)
            {
                var allowed = GameManager.Info.Manager.Rules.CanBuildCranes(Math.Abs(entry.Amount), currPlayer, GameManager.Info.Manager.GameState, out _);
                Debug.Log($"Building {entry.Amount} cranes, and we're allowed? {allowed}");
            }

            sellLabel.text = entry.Amount > 0 ? "Sell" : "Buy";
            resourceAmount.text = Math.Abs(entry.Amount).ToString();

            var p = GameManager.Info.Manager.GameState.CurrentPlayer;
            // GetRate receives the signed Amount, and the display shows only its magnitude. The
            // sign of Ducats is kept because the page total below uses it to choose "Pay" or
            // "Get".
            entry.Ducats = bank.GetRate(entry.Resource, p, GameManager.Info.Manager.GameState, entry.Amount);
            ducatAmount.text = Math.Abs(entry.Ducats).ToString();

            // Recomputed with the same tests as the first render, now using the updated amount.
            left.interactable = bank.CanTradeResource(entry.Resource, entry.Amount + 1, currPlayer, GameManager.Info.Manager.GameState, trader, out _) &&
                                (Math.Abs(entry.Amount) + 1 <= GameManager.Info.Manager.GameState.CurrentPlayer.GetAmount(entry.Resource) || entry.Amount < 0);
            right.interactable = bank.CanTradeResource(entry.Resource, entry.Amount - 1, currPlayer, GameManager.Info.Manager.GameState, trader, out _) &&
                                 (Math.Abs(entry.Amount) + 1 <= bank.GetAmount(entry.Resource) || entry.Amount > 0);
            
            var totalText = _manager.UiMap.ExchangeModal.TradePage.FindDescendant("Total").GetComponent<TextMeshProUGUI>();
            // Sum of the signed row ducats: a positive sum is shown as "Pay" and a negative one as
            // "Get". For example, rows of +4 and -7 give "Get 3".
            var total =  _bankResourcesList.Sum(x => x.Ducats);
            var hasExchanges = _bankResourcesList.Any(x => x.Amount != 0);
            // The total label is hidden while every row is at zero.
            totalText.gameObject.SetActive(hasExchanges);
            totalText.text = $"Total: {(total>0?"Pay":"Get")} {Math.Abs(total)}";
            _twoPageStage = SecondPageCanTrade();
        };

        // The scene rows persist while SetupBankItems runs again on every page, rival or accept
        // change. Clearing the listeners stops old entries' handlers from also firing on a click.
        left.onClick.RemoveAllListeners();
        left.onClick.AddListener(() => { addRemoveHandler(exchangeItem, 1); });

        right.onClick.RemoveAllListeners();
        right.onClick.AddListener(() => { addRemoveHandler(exchangeItem, -1); });
    }

    /// <summary>
    /// The trade page can finish only if some row is non-zero, the player holds every sold amount,
    /// the trader holds every bought amount, and the side that pays has the ducats. For example, a
    /// total of -12 needs the trader to hold at least 12 ducats, while +12 needs the player to hold
    /// 12.
    /// </summary>
    private bool SecondPageCanTrade()
    {
        var bank = GameManager.Info.Manager.GameState.City.RivalTraders[TradeRival()];
        var total =  _bankResourcesList.Sum(x => x.Ducats);
        var hasExchanges = _bankResourcesList.Any(x => x.Amount != 0);
        var playerHoldsSoldResources = !_bankResourcesList.Where(x => x.Amount > 0).Any(x => GameManager.Info.Manager.GameState.CurrentPlayer.GetAmount(x.Resource) < x.Amount);
        var traderHoldsBoughtResources = !_bankResourcesList.Where(x => x.Amount < 0).Any(x => bank.GetAmount(x.Resource) < Math.Abs(x.Amount));
        var enoughDucats = total < 0 ? (bank.Ducats >= Math.Abs(total)) : (GameManager.Info.Manager.GameState.CurrentPlayer.GetAmount(ResourceType.Ducat) >= total);
        
        return hasExchanges && enoughDucats && playerHoldsSoldResources && traderHoldsBoughtResources;
    }

    /// <summary>
    /// Shows the trade rival's name in the shared city-name field that the raid page also writes.
    /// </summary>
    private void SetupTradeRival()
    {
        _manager.UiMap.ExchangeModal.CityName.GetComponent<TextMeshProUGUI>().text = TradeRival().Name;
    }

    /// <summary>
    /// Rebuilds every trade-page entry for the selected rival. AllowedToTrade gates the initial
    /// buttons of every row except the crane row, which is passed true. SetupBankInfo then
    /// refreshes the trader column and resets the total and stage flag.
    /// </summary>
    private void SetupBankItems()
    {
        _bankResourcesList.Clear();

        SetupTradeRival();
        var allowedToTrade = GameManager.Info.Manager.Rules.AllowedToTrade(TradeRival(), GameManager.Info.Manager.GameState.CurrentPlayer, GameManager.Info.Manager.GameState);
        SetupBankSellRow("Resource Exchange", ResourceType.Iron, allowedToTrade);
        SetupBankSellRow("Resource Exchange (1)", ResourceType.Wheat, allowedToTrade);
        SetupBankSellRow("Resource Exchange (2)", ResourceType.Sheep, allowedToTrade);
        SetupBankSellRow("Resource Exchange (3)", ResourceType.Timber, allowedToTrade);
        SetupBankSellRow("Resource Exchange (4)", ResourceType.Stone, allowedToTrade);
        SetupBankSellRow("Resource Exchange (5)", ResourceType.Salt, allowedToTrade);
        SetupBankSellRow("Resource Exchange (6)", ResourceType.Cloth, allowedToTrade);
        SetupBankSellRow("Resource Exchange (7)", ResourceType.Ore, allowedToTrade);
        SetupBankSellRow("Resource Exchange (8)", ResourceType.Horses, allowedToTrade);
        SetupBankSellRow("Resource Exchange (11)", ResourceType.Crane, true); 

        SetupBankSellRow("Resource Exchange (10)", ResourceType.Gem, allowedToTrade); 

        // Runs after the rows are rebuilt, so every amount is zero: the total stays hidden and
        // _twoPageStage is false.
        SetupBankInfo();
    }

    /// <summary>
    /// Fills the raid page from the rule text for the selected rival: favour conditions and status,
    /// up to 3 reward conditions, rewards, campaign contributions and raid rewards. The panel is
    /// then marked for resizing.
    /// </summary>
    private void SetupCityInfoPage()
    {
        var rules = GameManager.Info.Manager.Rules;
        var gameState = GameManager.Info.Manager.GameState;
        var rival = gameState.City.Rivals[_currentCityRivalIndex];

        var rivalRules = GameManager.Info.Manager.Rules.RuleText.GetCityInfo(rival, rules, gameState);
        _manager.UiMap.ExchangeModal.CityName.GetComponent<TextMeshProUGUI>().text = rival.Name;
        _manager.UiMap.ExchangeModal.FavourRequirements.GetComponent<TextMeshProUGUI>().text = string.Join("; ", rivalRules.FavourConditions);

        var currentFavour = GameManager.Info.Manager.GameState.City.GetFavour(rival);
        _manager.UiMap.ExchangeModal.FavourStatus.GetComponent<TextMeshProUGUI>().text =
            $"Current Favour: {currentFavour}(Min:{rules.MinFavour(rival, gameState)}, Max:{rules.MaxFavour(rival, gameState)}). Favour Lost from Pillage: {5}. {(currentFavour > 0 ? "Can trade" : "Can't trade")}";

        // There are three fixed condition slots. Slots beyond the rival's condition count are
        // hidden, and each shown toggle reflects whether condition i is satisfied.
        for (var i = 0; i < 3; i++)
        {
            var condition = _manager.UiMap.ExchangeModal.RewardConditions[i];

            if (i < rivalRules.RewardConditions.Count)
            {
                condition.Container.SetActive(true);
                condition.Text.GetComponent<TextMeshProUGUI>().text = rivalRules.RewardConditions[i];
                condition.Toggle.GetComponent<Toggle>().isOn = rules.SatisfiesCondition(rival, i, gameState);
            }
            else
            {
                condition.Container.SetActive(false);
            }
        }

        _manager.UiMap.ExchangeModal.Rewards.GetComponent<TextMeshProUGUI>().text = string.Join(Environment.NewLine, rivalRules.Rewards);

        _manager.UiMap.ExchangeModal.NeutralCampaignContribution.Container.SetActive(true);
        _manager.UiMap.ExchangeModal.NeutralCampaignContribution.Text.GetComponent<TextMeshProUGUI>().text = gameState.City.GetNeutralCampaignValue(rival).ToString();

        // There are five fixed player slots; slots past NumberOfPlayers are hidden.
        for (var i = 0; i < 5; i++)
        {
            var player = _manager.UiMap.ExchangeModal.PlayerCampaignContributions[i];
            if (i < gameState.NumberOfPlayers)
            {
                player.Container.SetActive(true);
                // The background takes the player's colour, which requires the entry to be a
                // Player.
                player.Background.GetComponent<Image>().color = (gameState.Players[i] as Player).colour;
                player.Text.GetComponent<TextMeshProUGUI>().text = gameState.City.GetPlayerCampaignValue(rival, gameState.Players[i].ID).ToString();
            }
            else
            {
                player.Container.SetActive(false);
            }
        }
        // Qualifying for rewards takes priority for the colour. Otherwise the text is negative
        // when the required favour exceeds the current favour, and black when neither applies.
        var qualifyForCityRewards = gameState.RuleStateManager.DoesCityQualifyForRewards(rival.Name);

        var lowFavour = GameManager.Info.Manager.Rules.FavourRequiredForRewards(rival, gameState) > gameState.City.GetFavour(rival);

        var colourCode = qualifyForCityRewards ? positive : lowFavour ? negative : Color.black;

        _manager.UiMap.ExchangeModal.CityRewardTitle.GetComponent<TextMeshProUGUI>().color = colourCode;
        _manager.UiMap.ExchangeModal.Rewards.GetComponent<TextMeshProUGUI>().color = colourCode;

        _manager.UiMap.ExchangeModal.CityStrength.GetComponent<TextMeshProUGUI>().text = rivalRules.Strength;
        _manager.UiMap.ExchangeModal.RaidRewards.GetComponent<TextMeshProUGUI>().text = string.Join(Environment.NewLine, rivalRules.RaidRewards);

        _manager.UiMap.ExchangeModal.Panel.GetComponent<ResizeController>().SetDirty();
    }

    /// <summary>
    /// The trader's Ducat label shows the trader's ducat balance. Every other resource label shows
    /// two lines, each pairing a turn transaction figure with its limit, using the tuples' Item2
    /// then Item1.
    /// </summary>
    private void SetupBankInfo()
    {
        var bank = GameManager.Info.Manager.GameState.City.RivalTraders[TradeRival()];
        var labels = _manager.UiMap.ExchangeModal.TradePage.FindDescendant("BankColumn").GetComponentsInChildren<ResourceLabelControl>(true);
        foreach (var b in labels)
        {
            if (b.myType == ResourceType.Ducat)
            {
                b.TextUpdate(bank.GetAmount(ResourceType.Ducat).ToString());
            }
            else
            {
                var abs = bank.GetAbsoluteTurnTranscation(b.myType);
                var limit = bank.GetTurnPurchasingLimits(b.myType, GameManager.Info.Manager.GameState.CurrentPlayer,
                    GameManager.Info.Manager.GameState, TradeRival());
                b.TextUpdate($"=>{abs.Item2}/{limit.Item2}{Environment.NewLine}<={abs.Item1}/{limit.Item1}");
            }
        }

        // Hides the total label and re-evaluates whether the trade page may finish.
        var hasExchanges = _bankResourcesList.Any(x => x.Amount != 0);
        _manager.UiMap.ExchangeModal.TradePage.FindDescendant("Total").GetComponent<TextMeshProUGUI>().gameObject.SetActive(hasExchanges); 
        _twoPageStage = SecondPageCanTrade();
    }

    /// <summary>
    /// Sets a page-0 row to a new amount and reprices it. It then walks every row, adding each
    /// row's ducat change to the player's current ducats. It stops early at the first invalid row.
    /// </summary>
    private void AddRemoveHandler(ExchangeItemRow components, CircleList<ExchangeItemEntry> newList, int amount, PlayerState player, ExchangeType tradeType)
    {
        var current = newList.Current();

        current.Amount = amount;
        UpdateRow(components, current, player, tradeType);

        // Worked case: the player holds 10, and rows of -6 and -5 give -1, so Finish is disabled.
        // Rows of -6 and +3 give 7, which allows it.
        var ducats = player.GetAmount(ResourceType.Ducat);
        var validMenu = true;

        foreach (var item in _resourcesList)
        {
            var c = item.Current();

            if (!c.Valid)
            {
                validMenu = false;
                break;
            }

            ducats += c.Ducats;
        }

        // Finish is also set here at once; Update keeps applying the same flag while page 0 is
        // visible.
        _zeroPageStage = (validMenu && ducats >= 0);
        _manager.UiMap.ExchangeModal.FinishButton.GetComponent<Button>().interactable = (_zeroPageStage);
    }

    /// <summary>
    /// Only marks ExchangeColumn's ResizeController dirty.
    /// </summary>
    private void HydrateRivalExchangeLines()
    {
        _manager.UiMap.ExchangeModal.ExchangeColumn.GetComponent<ResizeController>().SetDirty();
    }

    /// <summary>
    /// Opens the modal on page 0 with the raid-page data loaded and the rival arrows shown only
    /// when there is more than one rival. The page arrows are wired here once.
    /// </summary>
    public void Show(BuildingType buildingType = BuildingType.None,
                        Tile currentTile = null, 
                        Player currentPlayer = null, 
                        List<ResourcePriceInfo> price = null,
                        HexDirections? riverSite = null)
    {
        // Found lazily on the first Show. Until then Update returns early, and the members that
        // read _manager cannot run.
        if (_manager == null)
            _manager = FindObjectOfType<GameManager>();

        var exchange = _manager.UiMap.ExchangeModal;
        exchange.Container.SetActive(true);
        exchange.PageLeft.SetActive(true);
        exchange.PageRight.SetActive(true);
        exchange.PageCount.SetActive(true);

        exchange.UpgradeTitle.SetActive(false);

        exchange.FinishButton.SetActive(true);
        exchange.BackButton.SetActive(true);

        exchange.SetPage(0);
        SetupCityInfoPage();

        var canChangeCityInfo = GameManager.Info.Manager.GameState.City.Rivals.Count > 1;
        exchange.CityNameLeft.SetActive(canChangeCityInfo);
        exchange.CityNameRight.SetActive(canChangeCityInfo);

        Upgrading = false;
        UpgradingPrestige = false;

        // The arrow listeners redraw whichever page is active when they run: the raid page through
        // SetupCityInfoPage, the trade page through SetupBankItems.
        if (!BoundEvents)
        {
            BoundEvents = true;
            var changePageInfo = new System.Action(() =>
            {
                if (exchange.RaidPage.activeInHierarchy)
                {
                    SetupCityInfoPage();
                }
                else if (exchange.TradePage.activeInHierarchy)
                {
                    SetupBankItems();
                }
            });

            exchange.PageLeft.GetComponent<Button>().onClick.AddListener(() => changePageInfo());
            exchange.PageRight.GetComponent<Button>().onClick.AddListener(() => changePageInfo());
        }
    }
}
