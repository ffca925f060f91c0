/*
 * Runs one buyable, income-producing item: it holds the owned count, the payout cycle and the
 * price, pays cash whenever a cycle ends, and keeps the bought and unbought views, stars and XP
 * bar in step with that state. Configuration arrives through SetData, and saved state goes out
 * through ToDictionary and comes back through FromDictionary. UpdateController, run once per frame
 * by its caller, advances the cycle in ShowCellProgress and pays through ProgressComplete.
 * OnPurchaseCell handles the first buy and OnPurchaseMore every later one. Each buy spends cash,
 * raises the count, reprices through SetCostBasedOnBuyMulitplier and applies level-ups in
 * UpdateGameLevel, where every level reached halves the cycle time. Level-up animations are queued
 * as LevelUpData snapshots, so DisplayCount and DisplayLevel lag behind the real values until
 * OnUpgradeEvent consumes each snapshot.
 */
using Achievements;
using MelriLor.Core;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Registers itself with LevelUpObjectManager in Awake and reads shared multipliers from several
/// singleton managers on every property access, so those singletons must exist before this
/// component wakes.
/// </summary>
public class LevelupObjectController : MonoBehaviour, IListItem
{
    /// <summary>
    /// Cycle length in seconds below which the item switches to continuous display and income:
    /// progress bars stay full, the value is shown per second, and cash is paid every frame instead
    /// of once per cycle.
    /// </summary>
    const float SliderThreshold = 0.5f;

    #region VARIABLES
    // ----------------- VARIABLES ------------------
    [Header("Purchased View")]
    public GameObject purchasedView;

    [Header("Purchased View: Timer")]
    [Tooltip("The progress bar that matches the timer")]
    public UnityEngine.UI.Image[] timerSliders;
    [Tooltip("The time until this item produces a payout")]
    public UnityEngine.UI.Text timerLabel;

    [Header("Purchased View: Data and Stats")]
    [Tooltip("The number of items the user has purchased")]
    public UnityEngine.UI.Text purchasedCountLabel;
    [Tooltip("The amount of money that this item is earning")]
    public UnityEngine.UI.Text purchasedValueLabel;
    [Tooltip("The cost to buy more of this item")]
    public UnityEngine.UI.Text[] purchasedPriceLabel;
    [Tooltip("The button to buy more")]
    public UnityEngine.UI.Button purchasedBuyMoreItems;

    [Header("Purchased View: Level and Rarity")]
    [Tooltip("The star ratings")]
    public GameObject[] stars;
    [Tooltip("The star ratings effect")]
    public GameObject starEffectTemplate;
    [Tooltip("Experience slider")]
    public UnityEngine.UI.Image expSlider;
    [Tooltip("The label that appears when you level up and the speed doubles")]
    public GameObject speedIncreaseObject;

    // ----------------- EVENTS ------------------
    public Action<GameLevel, GameLevel, bool> OnGameLevelChanged;
    public Action<bool> OnPurchaseStateChanged;
    public Action OnSpeedDoubled;

    [Header("Unpurchased View")]
    public GameObject unpurchasedView;
    [Tooltip("The cost of this item in the Unpurchased view")]
    public UnityEngine.UI.Text[] unpurchasedCostLabel;
    [Tooltip("The initial button to buy")]
    public UnityEngine.UI.Button unpurchasedBuyItems;

    [Header("Shared")]
    [Tooltip("The name of this item")]
    public UnityEngine.UI.Text[] titleLabels;

    [Header("VFX")]
    public GameObject effectLocator;

    /* Room State */
    // multiple properties for differential
    float _timerStarted = 0;
    /// <summary>
    /// Realtime end of the current cycle. Together with _timerStarted, which is a realtime start
    /// where 0 means the timer is stopped, it defines the cycle; ShowCellProgress pays out once
    /// start plus _waitTimer passes this end.
    /// </summary>
    float _timerEnded = 0;
    double _waitTimer = 0; //accounts for pause, and speed increases
    /// <summary>
    /// Unit price of the most recent unit bought. SetCostBasedOnBuyMulitplier applies inflation
    /// starting from this value.
    /// </summary>
    double _currentBasePrice = 0; //used for inflation buy multipliers
    /// <summary>
    /// Unit price of the last unit in the batch currently quoted. A successful purchase copies it
    /// into _currentBasePrice.
    /// </summary>
    double _storedPrice = 0; //temp used for buy multipliers
    double _startingPrice = 0;
    double _startingTimer = 0;
    double _startingValue = 0;
    /// <summary>
    /// Factor applied to the unit price per unit bought, for example 1.1 makes each unit 10% dearer
    /// than the previous one.
    /// </summary>
    double _inflation = 0;

    /// <summary>
    /// Filled lazily in SetData as well as in Start, because SetData can run before Start.
    /// </summary>
    CasinoController _casinoController;

    /// <summary>
    /// Unlock effect spawned on the first purchase. It is kept so OnDisable can tell it to clean
    /// up.
    /// </summary>
    RoomPurchaseEffect _unlockEffect;
    /* Queued Game Levels - Required when multiple game levels can be earned at once */
    List<GameLevel> _gameLevelsInProgress;

    /* Play One Level Upgrade Animation at a time */
    Queue<LevelUpData> _upgradeInProgress;

    /* used to control number of perks */
    private List<GameObject> _starEffects = new List<GameObject>();


    /* SOUNDS */
    ClickerSound _roomPurchaseSound;

    #region PRIVATE_VARIABLES

    /* Multipliers */
    double _valueModifier = 1;

    /* Current game level */
    GameLevel _currentGameLevel = new GameLevel();

    /* used to disable certain events from firing during sceen reloads */
    bool _reloading = false;

    /* UI State */
    bool? _isPurchaseable;
    /// <summary>
    /// The backing field is nullable so the first assignment always pushes the state to the buy
    /// button. After that, the button is touched only when the value actually changes.
    /// </summary>
    public bool IsPurchaseable
    {
        get { return _isPurchaseable.HasValue ? _isPurchaseable.Value : false; }
        private set
        {
            if (!_isPurchaseable.HasValue || value != _isPurchaseable)
            {
                ShowPurchaseableImage(value);
            }
            _isPurchaseable = value;
        }
    }

    /// <summary>
    /// Raw count of units bought. It is stored and saved without the Game-type bonus that the
    /// CurrentCount getter adds.
    /// </summary>
    double _currentCount = 0;
    /// <summary>
    /// Reads return the raw count plus the manager's Game-type bonus, and writes set only the raw
    /// count. This is why buy code writes CurrentCount = _currentCount + n: using CurrentCount on
    /// the right would bake the bonus into the stored count.
    /// </summary>
    public double CurrentCount
    {
        get
        {
            return _currentCount + LevelUpObjectManager.Instance.GetMultiplierForTypes(ItemTopic, ClickerConstants.UpgradeType.Game);
        }
        set { _currentCount = value; }
    }

    /// <summary>
    /// While a level-up animation is queued, this returns the count captured before the oldest
    /// queued purchase, so labels stay at the old number until OnUpgradeEvent dequeues it.
    /// </summary>
    public double DisplayCount
    {
        get
        {
            if(_upgradeInProgress != null && _upgradeInProgress.Count > 0)
            {
                return _upgradeInProgress.Peek().OldCount;
            }
            return CurrentCount;
        }
    }

    /// <summary>
    /// Base cycle length in seconds before speed modifiers. It is seeded from StartingTime.
    /// </summary>
    double _currentTimer = 0; //DATA MUST BE CALCULATE
    /// <summary>
    /// Effective cycle length: the base divided by 2^_modifiedTime and by the manager's Speed
    /// multiplier. For example, a base of 6 s after two level-ups (exponent 2) with a Speed
    /// multiplier of 1.5 gives 6 / 4 / 1.5 = 1.0 s. Writes set only the base.
    /// </summary>
    double CurrentTimer
    {
        get
        {
            return (_currentTimer / ModifiedTime) /
                LevelUpObjectManager.Instance.GetMultiplierForTypes(ItemTopic, ClickerConstants.UpgradeType.Speed);
        }
        set { _currentTimer = value; }
    }

    double _currentPrice = 0; //DATA MUST BE CALCULATE
    double CurrentPrice
    {
        get
        {
            return _currentPrice;
        }
        set
        {
            _currentPrice = value;
        }
    }

    public double StartingPrice
    {
        get
        {
            if (_casinoController != null)
            {
                return _startingPrice;
            }
            else
            {
                return _startingPrice;
            }
        }
        set { _startingPrice = value; }
    }

    public double StartingValue
    {
        get
        {
            if (_casinoController != null)
            {
                return _startingValue;
            }
            else
            {
                return _startingValue;
            }
        }
        set { _startingValue = value; }
    }

    /// <summary>
    /// Unboosted output per cycle: the per-unit value times the count, which includes the Game
    /// bonus.
    /// </summary>
    double CurrentValue
    {
        get
        {
            return StartingValue * CurrentCount;
        }
    }

    /// <summary>
    /// Cash paid per full cycle. The base value is CurrentValue, scaled by the room perk's
    /// BonusOutput + 1 when a perk exists, then multiplied by the shop cloner multiplier,
    /// ValueModifier, an ad multiplier, and percentage-based topic and investor bonuses. Example:
    /// value 2, count 10, no perk, cloner 1, modifier 3, ad 2, profit 50%, investors 20% gives 20 ×
    /// (1 × 3 × 2 × 1.5 × 1.2) = 216.
    /// </summary>
    double ModifiedValue
    {
        get
        {
            var room = GetComponent<Room>();
            var perk = OddballManager.Instance.PerksManager.GetRoomPerk(room);
            double multiplier = 1;

            //check for shared multipliers
            multiplier *= ShopManager.Instance.CoinClonerMultiplier;
            multiplier *= ValueModifier; //1 _value multiplier

            // Only one ad multiplier applies: the extra one replaces the regular one whenever it
            // is above 1, and the two are never combined.
            if (AdBoostManager.Instance.ExtraMultiplier > 1)
            {
                multiplier *= AdBoostManager.Instance.ExtraMultiplier; //currently temporary cost cutter 
            }
            else
            {
                multiplier *= AdBoostManager.Instance.CurrentMultiplier;
            }

            // The Profit bonus is a percentage, so 50 becomes a factor of 1.5. A perk scales the
            // percentage itself before the conversion, so 50 with BonusUpgrade 0.2 becomes 60 and
            // a factor of 1.6.
            var profitMultPercent = LevelUpObjectManager.Instance.GetMultiplierForTypes(ItemTopic, ClickerConstants.UpgradeType.Profit);

            //check for specific topic multiulipers
            if (profitMultPercent > 0)
            {
                if (perk != null)
                {
                    profitMultPercent *= 1 + perk.BonusUpgrade;
                }

                double topicMultiplierValue = profitMultPercent / 100 + 1;

                multiplier *= topicMultiplierValue;
            }

            // Investor bonus is also a percentage and applies only when positive. For example, 20
            // becomes a factor of 1.2.
            var investorModifier = InvestorManager.Instance.InvestorModifier;

            if (investorModifier > 0)
            {
                multiplier *= (investorModifier / 100) + 1;
            }

            var startValue = CurrentValue;
            if (perk != null)
            {
                startValue *= (perk.BonusOutput + 1);
            }
            return startValue * multiplier;
        }
    }

    double ValueModifier
    {
        get { return _valueModifier; }
        set { _valueModifier = value; }
    }

    double _modifiedTime = 0; //data modifier
    /// <summary>
    /// Stored as an exponent of two, so each speed doubling adds 1 and each halving subtracts 1.
    /// The getter returns the divisor, for example an exponent of 3 gives 8.
    /// </summary>
    double ModifiedTime
    {
        get { return Mathf.Pow(2, (float) _modifiedTime); 
        }
        set { _modifiedTime = value; }
    }

    /// <summary>
    /// Cash per second at the current rate, for example 216 per cycle over a 1.0 s cycle gives
    /// 216/s.
    /// </summary>
    public double ValuePerSecond
    {
        get
        {
            return (ModifiedValue / CurrentTimer);
        }
    }

    public string ObjectId
    {
        get;
        set;
    }
    #endregion
    #region INTERFACE

    #region IListItem
    string _itemName;
    public string ItemName
    {
        get { return _itemName; }
        set { _itemName = value; }
    }
    ClickerConstants.TopicType _itemTopic;
    public ClickerConstants.TopicType ItemTopic
    {
        get { return _itemTopic; }
        set { _itemTopic = value; }
    }
    ClickerConstants.UpgradeType _upgradeType;
    public ClickerConstants.UpgradeType UpgradeType
    {
        get { return _upgradeType; }
        set { _upgradeType = value; }
    }
    ClickerConstants.CashType _cashType;
    public ClickerConstants.CashType CashType
    {
        get { return _cashType; }
        set { _cashType = value; }
    }

    double _reward;
    public double Reward
    {
        get
        {
            return _reward;
        }
        set
        {
            _reward = value;
        }
    }

    double _price;
    public double Price
    {
        get
        {
            return _price;
        }
        set
        {
            _price = value;
        }
    }

    bool? _isPurchased;
    /// <summary>
    /// Every assignment toggles the views through ShowPurchaseDisplay, even when the value has not
    /// changed.
    /// </summary>
    public bool IsPurchased
    {
        get
        {
            return _isPurchased.HasValue ? _isPurchased.Value : false;
        }
        set
        {
            _isPurchased = value;
            ShowPurchaseDisplay(value);
        }
    }

    
    /// <summary>
    /// The change event reports DisplayLevel before and after the assignment. While animations are
    /// queued, both equal the queued old level, so listeners see the new level only once
    /// OnUpgradeEvent dequeues.
    /// </summary>
    public GameLevel CurrentGameLevel
    {
        get
        {
            return _currentGameLevel;
        }
        private set
        {
            var currentLevel = DisplayLevel;
            _currentGameLevel = value;
            if (OnGameLevelChanged != null)
            {
                OnGameLevelChanged(currentLevel, DisplayLevel, _reloading);
            }
        }
    }

    /// <summary>
    /// Returns the level captured before the oldest queued animated purchase, or the real level
    /// when nothing is queued.
    /// </summary>
    public GameLevel DisplayLevel
    {
        get
        {
            if (_upgradeInProgress != null && _upgradeInProgress.Count > 0)
            {
                return _upgradeInProgress.Peek().OldLevel;
            }
            return CurrentGameLevel;
        }
    }

    /// <summary>
    /// Applies configuration keys when they are present and skips missing ones. Enum.Parse throws
    /// an ArgumentException for an unknown Games or UnlockSound name. Whether or not data is null,
    /// the call ends by repricing for the current buy multiplier.
    /// </summary>
    public void SetData(Dictionary<string, object> data)
    {
        if (_casinoController == null)
        {
            _casinoController = GetComponentInParent<CasinoController>();
        }
        if (data != null)
        {
            if (data.ContainsKey("ObjectId"))
            {
                ObjectId = data["ObjectId"].ToString();
            }
            if (data.ContainsKey("StartingPrice"))
            {
                StartingPrice = JSONTools.ReadDouble(data["StartingPrice"]);
                // The base price starts at the starting price, so the first quote is built from
                // it.
                _currentBasePrice = StartingPrice;
            }

            if (data.ContainsKey("StartingTime"))
            {
                _startingTimer = JSONTools.ReadDouble(data["StartingTime"]);
                // The starting time is kept separately from the working base so that ResetData and
                // FromDictionary can restore it.
                _currentTimer = _startingTimer;
            }

            if (data.ContainsKey("StartingValue"))
            {
                StartingValue = JSONTools.ReadDouble(data["StartingValue"]);
            }

            if (data.ContainsKey("Inflation"))
            {
                _inflation = JSONTools.ReadDouble(data["Inflation"]);
            }
            if (data.ContainsKey("Games"))
            {
                var value = data["Games"].ToString();
                // ObjectId is read earlier in this same call, so it is already set when it is used
                // here. Refresh then pushes the name to the labels.
                _itemName = ObjectId + "_Games";
                _itemTopic = (ClickerConstants.TopicType)Enum.Parse(typeof(ClickerConstants.TopicType), value);
                Refresh();
            }
            if (data.ContainsKey("Image"))
            {
            }
            if (data.ContainsKey("UnlockSound"))
            {
                var value = data["UnlockSound"].ToString();
                var sound = Enum.Parse(typeof(ClickerSound), value);

                if (sound != null)
                {
                    _roomPurchaseSound = (ClickerSound)sound;
                }
            }
        }
        // Runs after all fields are read because the quote depends on _currentBasePrice,
        // _inflation and IsPurchased.
        SetCostBasedOnBuyMulitplier(ClickerGameController.Instance.PurchaseMulitplier);
    }

    public void ResetData()
    {
        // Passing false stops the cycle without paying out the partial progress.
        ForceTimerComplete(false);
        CurrentCount = 0;
        _currentBasePrice = StartingPrice;
        CurrentPrice = StartingPrice;

        CurrentTimer = _startingTimer;
        ModifiedTime = 0;

        ValueModifier = 1;

        IsPurchased = false;

        // The queue is replaced before the level is assigned, so the change event reports the
        // fresh level instead of a queued old one.
        _upgradeInProgress = new Queue<LevelUpData>();
        CurrentGameLevel = new GameLevel();

        ResetStars();
        ChangeGameLevelImage();
        UpdateXPBar();
    }

    /// <summary>
    /// Rewrites every label from the current state. It is called from many managers' change events
    /// as well as after each repricing, so it must not change any state itself.
    /// </summary>
    public void UpdateDisplayData()
    {
        //display data
        if (purchasedCountLabel != null)
        {
            purchasedCountLabel.text = CurrentCount.ToString();
        }

        if (purchasedValueLabel != null)
        {
            // When the cycle is faster than the threshold, the label shows value per second
            // instead of value per cycle. For example, 10 per cycle at 0.25 s shows 40/sec. The
            // progress bars are pinned full and the extra bars beyond the first are shown.
            if (CurrentTimer < SliderThreshold)
            {
                //if timer is below progress slider threshhold, define value by time instead
                double valuePerTimer = ModifiedValue / CurrentTimer;

                if (purchasedValueLabel != null)
                {
                    ClickerHelpers.PrettyPrintDoubleWithLabel(valuePerTimer, purchasedValueLabel, 
                        2, false);
                    purchasedValueLabel.text += "/" + LocalizationManager.Instance
                        .GetLocalizedText("Misc_Sec", "sec");
                }
                for (int i = 0; i < timerSliders.Length; i++)
                {
                    timerSliders[i].fillAmount = 1;
                    if (i > 0)
                        timerSliders[i].gameObject.SetActive(true);
                }
            }
            else
            {
                if (purchasedValueLabel != null)
                {
                    ClickerHelpers.PrettyPrintDoubleWithLabel(ModifiedValue, purchasedValueLabel, 
                        2, false);
                }
                // In the normal mode, only the first progress bar stays visible, and
                // ShowCellProgress fills it.
                for (int i = 1; i < timerSliders.Length; i++)
                {
                    timerSliders[i].gameObject.SetActive(false);
                }
            }
        }
        // The same CurrentPrice feeds both the purchased and the unpurchased price labels, so one
        // quote serves both views.
        for (var i = 0; i < purchasedPriceLabel.Length; i++)
        {
            var priceLabel = purchasedPriceLabel[i];
            if (priceLabel != null)
            {
                ClickerHelpers.PrettyPrintDoubleWithLabel(CurrentPrice, priceLabel, 
                    2, true);
            }
        }

        //name isn't updated dynamically so needs to be done initially and when the item name changes in case of localisation
        for (var i = 0; i < titleLabels.Length; i++)
        {
            titleLabels[i].SetText(ItemName);
        }

        //must set the data for the unpurchased state
        for (var i = 0; i < unpurchasedCostLabel.Length; i++)
        {
            var costLabel = unpurchasedCostLabel[i];
            if (costLabel != null)
            {
                ClickerHelpers.PrettyPrintDoubleWithLabel(CurrentPrice, costLabel, 
                    2, true);
            }
        }
    }

    #endregion
    #endregion
    #endregion
    #region EVENTS

    /// <summary>
    /// Clears the bars and subscribes to the off-screen culler, so leaving the screen runs the same
    /// cleanup as OnDisable.
    /// </summary>
    void Start()
    {
        for (int i = 0; i < timerSliders.Length; i++)
        {
            timerSliders[i].fillAmount = 0;
        }
        _casinoController = GetComponentInParent<CasinoController>();

        RoomCullIfOffscreen cull = GetComponent<RoomCullIfOffscreen>();
        if (cull != null)
        {
            cull.OnActiveStateChanged += OnActiveStateChanged;
        }
    }

    /// <summary>
    /// Hooks the price quote to buy-multiplier changes and the labels to every shared multiplier
    /// change, then registers with the manager. Stars start hidden until a level is known.
    /// </summary>
    void Awake()
    {
        var gameController = ClickerGameController.Instance;
        gameController.onChangePurchaseMultiplier += SetCostBasedOnBuyMulitplier;
        AdBoostManager.Instance.onMultiplierChanged += UpdateDisplayData;
        AdBoostManager.Instance.onExtraMultiplierChanged += UpdateDisplayData;
        ShopManager.Instance.onMultiplierChanged += UpdateDisplayData;
        LevelUpObjectManager.Instance.onDataUpdate += this.UpdateDisplayData;
        LevelUpObjectManager.Instance.Register(this);
        
        InvestorManager.Instance.onSharesRemoved += UpdateDisplayData;
        InvestorManager.Instance.onSharesAdded += UpdateDisplayData;
        ResetStars();
    }

    /// <summary>
    /// Updates the titles and then the rest of the labels.
    /// </summary>
    public void Refresh()
    {
        for (var i = 0; i < titleLabels.Length; i++)
        {
            titleLabels[i].SetText(ItemName);
        }
        UpdateDisplayData();
    }

    /// <summary>
    /// Called any time or order that the object is destroyed. 
    /// Fires even if the game is ending or switching levels
    /// </summary>
    void OnDisable()
    {
        // Dropping queued animations makes DisplayCount and DisplayLevel fall back to the real
        // values, so the stars, labels, XP bar and buy button are redrawn to match.
        if(_upgradeInProgress != null && _upgradeInProgress.Count > 0)
        {
            _upgradeInProgress.Clear();
            RefreshStars();
            UpdateDisplayData();
            UpdateXPBar();
            ShowBuyMoreOption();
        }
        // The unlock effect is told to clean up and then forgotten, so a later disable does not
        // touch it again.
        if(_unlockEffect != null)
        {
            _unlockEffect.OnDestroyEvent();
            _unlockEffect = null;
        }
        if (effectLocator != null)
        {
            var childCount = effectLocator.transform.childCount;
            // Children are walked from last to first so that each index still refers to an
            // existing child.
            for(int i = childCount - 1; i >= 0; i--)
            {
                Transform child = effectLocator.transform.GetChild(i);
                UnityEngine.Object.DestroyObject(child.gameObject);
            }
        }
        // Star flair effects spawned by OnUpgradeEvent are destroyed and the list emptied, so they
        // never build up across disables.
        var starCount = _starEffects.Count;
        for(int i = 0; i < starCount; i++)
        {
            if(_starEffects[i] != null)
            {
                UnityEngine.Object.Destroy(_starEffects[i]);
            }
        }
        _starEffects.Clear();
    }

    /// <summary>
    /// A culled (inactive) state is treated exactly like a disable, and becoming active again needs
    /// no extra work here.
    /// </summary>
    void OnActiveStateChanged(bool active)
    {
        if (!active)
        {
            OnDisable();
        }
    }
    //Per frame
    public void UpdateController()
    {
        //only set this to unpurchasable if not purchased

        if (!IsPurchased)
        {
            // Affordability is tracked only before the first purchase. After that,
            // ShowBuyMoreOption manages the buy-more button instead.
            IsPurchaseable = ClickerGameController.Instance.CurrentCashTotal >= CurrentPrice;
        }

        // Forces one initial assignment, so the view toggles even if nothing ever set IsPurchased.
        if (!_isPurchased.HasValue)
        {
            IsPurchased = false;
        }

        ShowCellProgress();
        ShowBuyMoreOption();//refreshes buy more button

        // At display level 18 or above the XP bar is pinned full each frame, overriding
        // UpdateXPBar.
        if (expSlider != null && DisplayLevel.level >= 18)
        {
            expSlider.fillAmount = 1;
        }
    }

    /// <summary>
    /// Call this to serialize the data in this object. Dictionaries can then be pushed to other processess
    /// </summary>
    /// <returns></returns>
    public void ToDictionary(Dictionary<string, object> data)
    {

        // Saves a nested entry keyed by ObjectId. Dictionary.Add throws if that key already exists
        // in data, so each ObjectId must be written once per save.
        Dictionary<string, object> levelUpObject = new Dictionary<string, object>();
        levelUpObject.Add("IsPurchased", IsPurchased);
        // The raw count is saved so that the Game bonus is not counted twice when it is added
        // again after loading.
        levelUpObject.Add("CurrentCount", _currentCount);
        levelUpObject.Add("CurrentBasePrice", _currentBasePrice);
        // CurrentValue is written for consumers of the save; FromDictionary does not read it back.
        levelUpObject.Add("CurrentValue", CurrentValue);

        if (_casinoController != null && _casinoController.Casino != null)
        {
            levelUpObject.Add("Casino", _casinoController.Casino.CasinoName);
        }
        // Saving the elapsed seconds lets the current cycle resume from the same point after
        // loading.
        levelUpObject.Add("WaitTimer", _waitTimer);
        data.Add(ObjectId, levelUpObject);
    }


    /// <summary>
    /// Call this to deserialized the data into this object.
    /// </summary>
    /// <returns></returns>
    public void FromDictionary(Dictionary<string, object> data)
    {
        object val = null;
        // Each key is optional, and a missing key leaves the field as it was.
        if (data.TryGetValue("IsPurchased", out val))
        {
            IsPurchased = Convert.ToBoolean(val);
        }
        if (data.TryGetValue("CurrentCount", out val))
        {
            CurrentCount = JSONTools.ReadDouble(val);
        }
        if (data.TryGetValue("CurrentBasePrice", out val))
        {
            _currentBasePrice = JSONTools.ReadDouble(val);
        }
        if (data.TryGetValue("WaitTimer", out val))
        {
            _waitTimer = JSONTools.ReadDouble(val);
        }
        // The timer base and speed exponent are reset because the speed from levels is rebuilt
        // from the count in LoadGameLevels rather than saved.
        CurrentTimer = _startingTimer;
        ModifiedTime = 0;

        // While this is set, level-change events carry true, so listeners can tell a reload apart
        // from a real level-up.
        _reloading = true;
        // The saved elapsed time is held aside because the speed upgrades applied in
        // LoadGameLevels can complete or restart the cycle, and either of those sets _waitTimer to
        // zero.
        double waitTimer = _waitTimer;
        LoadGameLevels();
        _waitTimer = waitTimer;
        UpdateXPBar();
        _reloading = false;
        SetCostBasedOnBuyMulitplier(ClickerGameController.Instance.PurchaseMulitplier);
    }

    #endregion
    #region METHODS

    /// <summary>
    /// Cash this item would earn over totalSeconds at the current rate, or 0 while unbought.
    /// Example: 10 s on a 3 s cycle paying 50 gives 3.33 runs, which is 166.7 with the remainder
    /// and 150 without.
    /// </summary>
    public double AmountEarned(double totalSeconds, bool includeRemainder)
    {
        if (IsPurchased)
        {
            var runs = totalSeconds / CurrentTimer;

            if (includeRemainder)
            {
                return runs * ModifiedValue;  
            }
            return System.Math.Floor(runs) * ModifiedValue;
        }
        return 0;
    }

    #region PRIVATE_METHODS
    /// <summary>
    /// Advances the cycle by the frame's unscaled time, so game pause and time scale do not slow
    /// income. It pays through ProgressComplete once the elapsed time passes the cycle length, then
    /// redraws the bars and the countdown.
    /// </summary>
    void ShowCellProgress()
    {
        //restart progress timer if the item is purchased and
        //the timer is reset to 0.
        if (IsPurchased && _timerStarted == 0)
        {
            // A start value of 0 means stopped, so a bought item with no running cycle begins one
            // here.
            StartClickTimer();
        }

        //update any progress bars
        if (_timerStarted > 0) //make sure timer is not 0
        {
            _waitTimer += Time.unscaledDeltaTime;

            // Equivalent to _waitTimer exceeding the cycle length. For example, a start of 100 and
            // an end of 103 completes when the elapsed time goes past 3.
            if (_timerStarted + _waitTimer > _timerEnded) //check the current timer time
            {
                ProgressComplete();
                
            }

            if (timerSliders != null)
            {
                // This switch uses the same threshold as ProgressComplete and UpdateDisplayData,
                // so the bars, labels and payout mode always agree.
                if (CurrentTimer < SliderThreshold)
                {
                    //All speeds that are below 0.5s are just going to show full progress - Set the progress indicator to full
                    for (int i = 0; i < timerSliders.Length; i++)
                    {
                        timerSliders[i].fillAmount = 1;
                        if (i > 0)
                            timerSliders[i].gameObject.SetActive(true);
                    }
                    if (timerLabel != null)
                        timerLabel.gameObject.SetActive(false);
                }
                else
                {
                    for (int i = 0; i < timerSliders.Length; i++)
                    {
                        // Fill is the elapsed fraction, for example 1.5 s of a 3 s cycle gives
                        // 0.5, clamped so overshoot before payout never exceeds full.
                        timerSliders[i].fillAmount = Mathf.Clamp((float)(_waitTimer / CurrentTimer), 0, 1);
                        if (i > 0)
                            timerSliders[i].gameObject.SetActive(false);
                    }
                    if (timerLabel != null)
                    {
                        timerLabel.gameObject.SetActive(true);
                        // The countdown shows the remaining time plus 0.8 s and never goes below
                        // zero. For example, 3 s cycle with 2.5 s elapsed shows 1.3 s.
                        double visualRemainingTimer = 0.8 + CurrentTimer - _waitTimer;
                        timerLabel.text = ClickerHelpers.DoubleToTime(Mathd.Max(visualRemainingTimer, 0));
                        // If the elapsed time overshoots the cycle, for example after a speed
                        // upgrade shortened it, the elapsed time is set back to zero after
                        // logging.
                        if(CurrentTimer - _waitTimer < 0)
                        {
                            Debug.Log(string.Format("Detecting negative time, autocorrecting to 0.0: WaitTimer({0}) CurrentTimer({1})", _waitTimer, CurrentTimer));
                            _waitTimer = 0;
                        }
                            
                    }
                }
            }
            else
            {
                Log.Warning("LevelupObject - missing slider component");
            }
        }
    }

    /// <summary>
    /// Stays enabled while the quoted batch price is at most the cash total.
    /// </summary>
    void ShowBuyMoreOption()
    {
        //update buy more button if can purchase these 
        purchasedBuyMoreItems.interactable = CurrentPrice <= ClickerGameController.Instance.CurrentCashTotal;
    }

    /// <summary>
    /// Keeps an existing start time and only sets one when stopped. Either way the elapsed time
    /// becomes zero and the end is set to start plus the current cycle length.
    /// </summary>
    void StartClickTimer()
    {
        if (_timerStarted == 0)
        {
            _timerStarted = Time.realtimeSinceStartup;
        }

        _waitTimer = 0;
        _timerEnded = _timerStarted + (float)(CurrentTimer);
    }

    /// <summary>
    /// Zeroing both marks the cycle as stopped, and ShowCellProgress restarts it on the next frame
    /// while the item is bought.
    /// </summary>
    void StopClickTimer()
    {
        _timerStarted = 0;
        _timerEnded = 0;
    }

    /// <summary>
    /// Backdates the start by the time already elapsed, so progress is kept while the end uses the
    /// current cycle length. For example, 1 s elapsed on a new 2 s cycle started at realtime 50
    /// gives start 49 and end 51.
    /// </summary>
    public void RecalculateTimers()
    {
        _timerStarted = Time.realtimeSinceStartup - (float)_waitTimer;
        _timerEnded = _timerStarted + (float)CurrentTimer;
    }

    /// <summary>
    /// Pays out progress (or discards it when addCash is false) and then stops, so the next frame
    /// starts a fresh cycle.
    /// </summary>
    void ForceTimerComplete(bool addCash = true)
    {
        ProgressComplete(addCash);
        StopClickTimer();
    }

    /// <summary>
    /// Only runs while the component is active and enabled. The restart sets the elapsed time to
    /// zero, so a speed change discards the partial progress.
    /// </summary>
    void ForceTimerRestart()
    {
        if (this.isActiveAndEnabled) //ensure the timer is properly cleared up by stopping and restarting
        {
            StopClickTimer();
            StartClickTimer();
        }
    }

    /// <summary>
    /// Additional updates to be performed manually selected - like take it out of the 
    /// "coming soon" variant to run correctly
    /// </summary>
    void OnManualSelect()
    {
    }


    /// <summary>
    /// Call this on first purchase and when inflation occurs
    /// </summary>
    public void OnPurchaseCell()
    {

        // IsPurchaseable is refreshed each frame in UpdateController, but RemoveCash is still the
        // final check, and its false result leaves every field unchanged.
        if (IsPurchaseable)
        {
            //check if they can purchase
            var dataController = ClickerGameController.Instance;
            var canAfford = dataController.RemoveCash(CurrentPrice);
            if (canAfford)
            {
                //update data
                IsPurchased = true;
                // Adds the whole buy-multiplier batch to the raw count, for example 0 + 10.
                CurrentCount = _currentCount + dataController.PurchaseMulitplier;
                dataController.LifeTimeUpgrades += dataController.PurchaseMulitplier;

                // _storedPrice holds the unit price of the last unit in the batch just paid for,
                // so the next quote continues inflating from there.
                _currentBasePrice = _storedPrice;
                _waitTimer = 0;   //restart any timers
                // With the elapsed time at zero, this starts a full cycle from now at the new
                // cycle length.
                RecalculateTimers();

                // Without an unlock effect, repricing and leveling happen immediately. With one,
                // they are left to OnUnlockEvent, which runs the same two steps.
                if (LevelUpObjectManager.Instance.unlockEffect == null)
                {
                    //Note: This MUST come before the next method call. Which sets a new value for current price
                    SetCostBasedOnBuyMulitplier(dataController.PurchaseMulitplier);
                    UpdateGameLevel();  //must be the last thing to be changing the displayed numbers since 
                                        //upgrades affect them as well
                }
                else
                {
                    // The spawned effect is kept in _unlockEffect so OnDisable can tell it to
                    // clean up.
                    GameObject unlockEffectObject = GameObject.Instantiate(LevelUpObjectManager.Instance.unlockEffect);
                    _unlockEffect = unlockEffectObject.GetComponentInChildren<RoomPurchaseEffect>();
                    _unlockEffect.Trigger(effectLocator.transform, this, false);
                    
                }

                AchievementManager.Instance.OnRoomBought(dataController.PurchaseMulitplier);
                AchievementManager.Instance.OnRoomStateChanged();

                LevelUpObjectManager.Instance.UpdateTotalGames();

                InvestorManager.Instance.CalculateNewInvestors();

                //save data
                dataController.SaveData(false);

                //analytics
                ClickerAnalytics.Instance.RecordTap();
                ClickerAnalytics.Instance.ReportMachineFunnel(this);

                SoundManager.Instance.PlaySoundType(_roomPurchaseSound, 0.175f);
            }
        }
    }

    /// <summary>
    /// Call this on any purchase after the first
    /// </summary>
    public void OnPurchaseMore()
    {
        // Unlike OnPurchaseCell, this does not check IsPurchaseable; affordability is decided only
        // by RemoveCash.
        var dataController = ClickerGameController.Instance;
        var canAfford = dataController.RemoveCash(CurrentPrice);
        if (canAfford)
        {
            // Captures the count the UI is showing before the increment. If animations are already
            // queued, this is the oldest queued old count.
            var currentCount = DisplayCount;
            //update data
            CurrentCount = _currentCount + dataController.PurchaseMulitplier;
            // _storedPrice holds the unit price of the last unit in this batch, so the next quote
            // continues inflating from there.
            _currentBasePrice = _storedPrice;
            dataController.LifeTimeUpgrades += dataController.PurchaseMulitplier;

            // Finds the levels the new count reaches beyond the current level. The list is kept so
            // that UpdateGameLevel uses it instead of looking it up again.
            _gameLevelsInProgress = LevelUpObjectManager.Instance.GetGameLevel((int)CurrentCount, CurrentGameLevel);
            GameLevel currentLevel = CurrentGameLevel;
            // The effect is chosen by the last level reached. The final flag is true when that
            // level's rarity differs from the current one.
            if (_gameLevelsInProgress.Count > 0)
            {
                currentLevel = _gameLevelsInProgress[_gameLevelsInProgress.Count - 1];
            }
            var effect = LevelUpObjectManager.Instance.PlayRoomUpgradeEffect(effectLocator.transform, 
                this, currentLevel.rarity, !(CurrentGameLevel.rarity == currentLevel.rarity));
            // Only an effect that actually played queues a snapshot. Without one the display shows
            // the new values at once.
            if (effect != null)
            {
                if(_upgradeInProgress == null)
                {
                    _upgradeInProgress = new Queue<LevelUpData>();
                }
                // The snapshot holds the old count and the still-current level, and OnUpgradeEvent
                // later releases it.
                _upgradeInProgress.Enqueue(new LevelUpData(currentCount, CurrentGameLevel, effect));
            }
            // Repricing comes before UpdateGameLevel because leveling changes the displayed
            // numbers last, as the existing note says.
            SetCostBasedOnBuyMulitplier(ClickerGameController.Instance.PurchaseMulitplier);
            UpdateGameLevel(); //must be the last thing to be changing the displayed numbers since upgrades and star display affect them as well

            AchievementManager.Instance.OnRoomStateChanged();

            dataController.SaveableActions++;

            dataController.SaveData(false);

            //analytics
            ClickerAnalytics.Instance.RecordTap();
        }
    }

    /// <summary>
    /// Views and the event are only touched when both views are assigned.
    /// </summary>
    void ShowPurchaseDisplay(bool show)
    {
        if (unpurchasedView != null && purchasedView != null)
        {
            unpurchasedView.SetActive(!show);
            purchasedView.SetActive(show);
            if (OnPurchaseStateChanged != null)
            {
                OnPurchaseStateChanged(show);
            }

        }

    }

    /// <summary>
    /// Only the first-purchase button is affected. The buy-more button is handled by
    /// ShowBuyMoreOption.
    /// </summary>
    void ShowPurchaseableImage(bool show)
    {
        unpurchasedBuyItems.interactable = show;
    }

    /// <summary>
    /// Called at the end of every timer completion and at early completion requested
    /// Adds the cash equivalent to the number of seconds used early
    /// </summary>
    /// <param name="addCash"></param>
    void ProgressComplete(bool addCash = true)
    {
        // Slow cycles reset the bars to empty for the next run. Fast cycles leave them full and
        // hide the countdown.
        if (timerSliders != null)
        {
            if (CurrentTimer < SliderThreshold)
            {
                //For timers 0.5s and below. Set the progress indicator to full if the timer is completed - no need for update
                for (int i = 0; i < timerSliders.Length; i++)
                {
                    timerSliders[i].fillAmount = 1;
                }

                if (timerLabel != null)
                    timerLabel.gameObject.SetActive(false);
            }
            else
            {
                //For all timers above 0.5s. Set the progress indicator to 0 if the timer is completed                
                for (int i = 0; i < timerSliders.Length; i++)
                {
                    timerSliders[i].fillAmount = 0;
                }
            }
        }

        // restartWait is the moment the cycle has actually reached, measured on the start-time
        // scale.
        if (addCash)
        {
            float waitTimer = (float)_waitTimer;
            float restartWait = _timerStarted + waitTimer; //recored time for new timer start

            // In normal mode a completed cycle pays one full value and carries any overshoot into
            // the next cycle. A forced early completion pays pro rata and starts a new cycle from
            // now.
            if (CurrentTimer >= SliderThreshold)
            {
                // Compares against the length of the cycle as it was started, which may differ
                // from CurrentTimer after a speed change.
                if (waitTimer > _timerEnded - _timerStarted)
                {
                    //add cash without analytics or to the count
                    ClickerGameController.Instance.AddCash((ModifiedValue), false);

                    // Example: start 100, end 103, elapsed 3.2 gives a full payout, then start
                    // 103, elapsed 0.2 and end 106, so no time is lost.
                    _timerStarted = _timerEnded;
                    _waitTimer = restartWait - _timerEnded;
                    _timerEnded += (float)(CurrentTimer);
                }
                else
                {
                    // Partial pay is value per second times the elapsed time, for example 60 per 3
                    // s cycle with 1.5 s elapsed pays 30.
                    var amountAdded = ModifiedValue / CurrentTimer * waitTimer;

                    //add cash without analytics or to the count
                    ClickerGameController.Instance.AddCash(amountAdded, false);

                    _timerStarted = restartWait;
                    _waitTimer = 0;
                    _timerEnded = _timerStarted + (float)(CurrentTimer);
                }
            }
            else
            {
                // Fast mode pays for exactly the time elapsed since the last frame, for example 10
                // per 0.25 s over 0.016 s pays 0.64. Setting the end equal to the start makes the
                // next frame complete again, so income is continuous.
                var amountAdded = ModifiedValue / CurrentTimer * waitTimer;

                //add cash without analytics or to the count
                ClickerGameController.Instance.AddCash((amountAdded), false);

                _timerStarted = restartWait;
                _waitTimer = 0;
                _timerEnded = _timerStarted;
            }
        }
        else
        {
            // Without payout only the elapsed time is cleared. The start and end are left for the
            // caller to reset.
            _waitTimer = 0;
        }
    }

    /// <summary>
    /// Checks if an item is in Super Speed
    /// Low priority; High Speed is 0.5 -1 seconds, but Super speed depends on the Logarithmic Functional
    /// </summary>
    public bool IsSuperSpeed()
    {
        // Uses the same threshold as the display and payout switch.
        return CurrentTimer < SliderThreshold;
    }

    /// <summary>
    /// Calculate starting prices for for the begin of the buy multipliers
    /// </summary>
    void SetCostBasedOnBuyMulitplier(int amount)
    {
        // Quotes the total for buying amount units and leaves the unit price of the last one in
        // _storedPrice. Example with base 100, inflation 1.1 and amount 3: if bought, 110 + 121 +
        // 133.1 = 364.1; if unbought, the first unit costs the base, so 100 + 110 + 121 = 331. An
        // amount of 0 quotes 0.
        _storedPrice = _currentBasePrice;
        double totalPrice = 0;
        for (int i = 0; i < amount; i++)
        {
            if (!IsPurchased && i == 0)
            {
                //skip the first to adjust accordingly
            }
            else
            {
                _storedPrice *= _inflation;
            }
            totalPrice += _storedPrice;
        }

        // The labels are redrawn immediately, so every caller gets an up-to-date price display.
        CurrentPrice = totalPrice;

        UpdateDisplayData();
    }

    /// <summary>
    /// Call this when a change occurs that will impact the _value of the object or affect other 
    /// timer-related properties
    /// </summary>
    public void UpgradeTopic(ClickerConstants.UpgradeType type, double value)
    {
        switch (type)
        {
            // Profit multiplies the per-cycle value modifier, so a value of 2 doubles output and
            // 0.5 halves it.
            case ClickerConstants.UpgradeType.Profit:
                Log.Debug("before valueModifier: " + _valueModifier);
                _valueModifier *= value;
                Log.Debug("Adding value: " + value +". New valueModifier: " + _valueModifier);
                break;
            case ClickerConstants.UpgradeType.Speed:
                // Speed adds log2 of the factor to the exponent, so 2 halves the cycle length and
                // 0.5 doubles it. Values must be positive for the logarithm.
                _modifiedTime += Math.Log(value, 2);
                if (IsPurchased)
                {
                    // When the already-elapsed time covers the new shorter cycle, the cycle is
                    // paid out now. Otherwise the cycle restarts at the new length.
                    if (_waitTimer >= CurrentTimer)
                    {
                        //finish early and add cash
                        ForceTimerComplete();
                    }
                    else
                    {
                        //restart timer so that the new modifier affects the time properly
                        ForceTimerRestart();
                    }
                }
                break;
            case ClickerConstants.UpgradeType.Game:
                break;
        }
        UpdateDisplayData();
    }



    /// <summary>
    /// Reverses an upgrade by applying the reciprocal factor, so a Speed value of 2 becomes 0.5 and
    /// removes one halving.
    /// </summary>
    public void DowngradeTopic(ClickerConstants.UpgradeType type, float value)
    {
        if (type == ClickerConstants.UpgradeType.Speed)
        {
            //convert this to a speed modifier instead which goes in the opposite direction
            //its also inversed so that we don't have to worry about making new calculations
            UpgradeTopic(type, 1 / value);
        }
        else
        {
            UpgradeTopic(type, (1 / value));
        }
    }

    /// <summary>
    /// Marks the item bought with one unit without spending cash. Because IsPurchased is set before
    /// repricing, the quote inflates from the first unit.
    /// </summary>
    public void PrePurchaseSetup()
    {
        IsPurchased = true;
        CurrentCount = _currentCount + 1;

        SetCostBasedOnBuyMulitplier(ClickerGameController.Instance.PurchaseMulitplier);
    }

    #endregion
    #region LEVEL UP LOGIC


    /// <summary>
    /// Applies every level the count has passed: each one schedules the star update, applies its
    /// bonus, halves the cycle length, reports analytics and flashes the speed label. The last
    /// level reached becomes the current one.
    /// </summary>
    void UpdateGameLevel()
    {
        var gameLevels = _gameLevelsInProgress;
        // The pending list is consumed once, so a later call looks the levels up again.
        _gameLevelsInProgress = null;//reset

        if (gameLevels == null)
        {
            // Without a pending list, for example on the first purchase, the levels are looked up
            // from the current count.
            gameLevels = LevelUpObjectManager.Instance.GetGameLevel((int)CurrentCount, CurrentGameLevel);
        }

        float increaseThreshold = 0.1f;
        for (int i = 0; i < gameLevels.Count; i++)
        {
            var gameLvl = gameLevels[i];

            // Star updates are staggered 0.1 s apart, so two levels gained at once animate at 0 s
            // and 0.1 s.
            StartCoroutine(SetGameLevelImageText(gameLvl, true, increaseThreshold * i));

            // A level's bonus only applies when above 1. The upgrade type comes from the level
            // itself.
            if (gameLvl.bonus > 1)
            {
                UpgradeTopic(gameLvl.type, gameLvl.bonus);
            }
            //NOTE: level ups now go along with speed timer halves
            UpgradeTopic(ClickerConstants.UpgradeType.Speed, 2);

            ClickerAnalytics.Instance.ReportMachineLevelup(this, gameLvl);

            GameBonusAnimatedText(true);
            if (OnSpeedDoubled != null)
            {
                OnSpeedDoubled();
            }
            StartCoroutine(BonusTextTimer(1.6f));
        }
        
        if (gameLevels.Count > 0)
        {
            // Assigning the level fires the change event once for the whole batch, not once per
            // level.
            CurrentGameLevel = gameLevels[gameLevels.Count - 1];
        }
        UpdateXPBar();
    }

    /// <summary>
    /// Does nothing when no label object is assigned.
    /// </summary>
    void GameBonusAnimatedText(bool show)
    {
        if (speedIncreaseObject != null)
            speedIncreaseObject.SetActive(show);
    }

    /// <summary>
    /// Hides the speed label after the delay. Each level-up starts its own timer.
    /// </summary>
    IEnumerator BonusTextTimer(float wait = 1.6f)
    {
        yield return new WaitForSeconds(wait);

        GameBonusAnimatedText(false);
    }

    /// <summary>
    /// Calculates the level and effects based on the current count and game level. Used to reinitialization
    /// </summary>
    void LoadGameLevels()
    {
        // Rebuilds the speed from scratch: each level above 0 reached by the count adds one
        // halving, so three such levels shorten a 6 s base cycle to 0.75 s.
        var gameLevels = LevelUpObjectManager.Instance.GetAllGameLevels((int)CurrentCount);
        for (int i = 0; i < gameLevels.Count; i++)
        {
            var gameLvl = gameLevels[i];
            // Level 0 adds no speed. A level bonus above 1 is not reapplied here, because
            // ValueModifier is not part of the saved data.
            if (gameLvl.level > 0)
            {
                if (gameLvl.bonus > 1)
                {
                }
                //NOTE: level ups now go along with speed timer halves
                UpgradeTopic(ClickerConstants.UpgradeType.Speed, 2);
            }
        }

        // The list must hold at least one level; an empty list throws on this index.
        CurrentGameLevel = gameLevels[gameLevels.Count - 1];
        ChangeGameLevelImage();
    }

    /// <summary>
    /// Toggle Stars for each new level. Always runs on level up. Overloaded.
    /// </summary>
    IEnumerator SetGameLevelImageText(GameLevel gamelvl, bool animate = false, float wait = 0)
    {
        // Waits for the stagger delay first, so batched level-ups show one after another.
        yield return new WaitForSeconds(wait);
        if (gamelvl != null && stars != null)
        {
            // Stars follow DisplayLevel, so while animations are queued they still show the old
            // level.
            RefreshStars();

            if (animate && gamelvl.starCount > 0)
            {
            }
            else if (animate && CurrentCount == 25)
            {
                //Scripted Tutoral to update room 2 after scratchoff reveal
                TutorialManager.Instance.StartTutorial(Tutorial.TutorialType.UpgradeRoom2);
            }
            else if (!animate)
            {
                //on purchaseless level changes like when loading data
                ChangeGameLevelImage();
            }
            yield return new WaitForSeconds(0.5f);
            var sound = SoundManager.Instance.PlaySoundType(ClickerSound.levelUpSmall, 0.05f);
            if (sound != null)
            {
                // Pitch rises 0.05 per level and wraps with the star count, for example level 7
                // with 5 stars gives 1.10.
                sound.pitch = 1.0f + (0.05f * (gamelvl.level % stars.Length));
            }
        }
    }
    /// <summary>
    /// change the game level image on game start or when a level up occurs
    /// </summary>
    public void ChangeGameLevelImage()
    {
        RefreshStars();
        if (OnGameLevelChanged != null)
        {
            // A null old level tells listeners there is no previous level to animate from.
            OnGameLevelChanged(null, DisplayLevel, _reloading);
        }
    }

    /// <summary>
    /// Toggle any active stars
    /// </summary>
    void RefreshStars()
    {
        if(stars != null)
        {
            for (var i = 0; i < stars.Length; i++)
            {
                if (stars[i] != null)
                {
                    // Star i is lit when its index is below the level's star count, so a count of
                    // 3 lights indices 0 to 2.
                    var newValue = i < DisplayLevel.starCount;
                    stars[i].gameObject.SetActive(newValue);
                }
            }
        }
    }

    /// <summary>
    /// Hides every assigned star, regardless of level.
    /// </summary>
    void ResetStars()
    {
        if(stars != null)
        {
            for (var i = 0; i < stars.Length; i++)
            {
                if (stars[i] != null)
                {
                    stars[i].gameObject.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Plays the particles after a delay, skipping the play if the system was destroyed in the
    /// meantime.
    /// </summary>
    IEnumerator DoStarExplosion(ParticleSystem starExplosion, float wait = 0.3f)
    {
        yield return new WaitForSeconds(wait);
        if(starExplosion != null)
            starExplosion.Play();
    }

    void UpdateXPBar()
    {
        if (expSlider != null && DisplayLevel != null)
        {
            // Progress within the current level band. For example, count 30 between 25 and 50 XP
            // gives 0.2. CurrentCount includes the Game bonus, while the band comes from
            // DisplayLevel.
            expSlider.fillAmount = ((float)(CurrentCount - DisplayLevel.xp) / (DisplayLevel.nextXp - DisplayLevel.xp));
        }
    }
    #region TESTING_TMP

    /// <summary>
    /// !!!TESTING!!! To aid in the addition of autoclickers - changes the count so the room button
    /// </summary>
    public void DebugUnlock()
    {
        // Only a zero count is raised to 1, so an existing count is kept.
        if (CurrentCount == 0)
        {
            CurrentCount = 1;
        }
        IsPurchased = true;
    }
    #endregion

    /// <summary>
    /// The deferred part of a first purchase that spawned an unlock effect: it reprices, applies
    /// levels and refreshes the buy-more button.
    /// </summary>
    public void OnUnlockEvent()
    {
        SetCostBasedOnBuyMulitplier(ClickerGameController.Instance.PurchaseMulitplier);
        UpdateGameLevel();

        ShowBuyMoreOption();
    }

    /// <summary>
    /// Releases the oldest queued snapshot, so the display moves on by one animated purchase. The
    /// queue must hold an entry, because Dequeue throws on an empty queue.
    /// </summary>
    public void OnUpgradeEvent()
    {
        GameLevel oldGameLevel = DisplayLevel;
        _upgradeInProgress.Dequeue();
        if(OnGameLevelChanged != null)
        {
            OnGameLevelChanged(oldGameLevel, DisplayLevel, _reloading);
        }

        // Stars are redrawn only when the visible star count changed.
        if(oldGameLevel.starCount != DisplayLevel.starCount)
        {
            RefreshStars();
        }

        //flair for progression in star count
        if (oldGameLevel.starCount < DisplayLevel.starCount && stars != null
            && DisplayLevel.starCount <= stars.Length && DisplayLevel.starCount > 0)
        {
            // A star was gained, so flair spawns on the newest lit star, which has index starCount
            // - 1, under its child named PipUpgradeVFXLocator.
            var transform = stars[DisplayLevel.starCount - 1].transform;
            var locator = transform.FindChild("PipUpgradeVFXLocator");
            var effect = GameObject.Instantiate(starEffectTemplate);
            effect.transform.SetParent(locator, false);
            // Tracked so OnDisable can destroy it.
            _starEffects.Add(effect);
        }

        UpdateDisplayData();
        UpdateXPBar();


        ShowBuyMoreOption();
    }
    #endregion
    #endregion

    //Private Class
    class LevelUpData {
        /// <summary>
        /// Snapshot taken before an animated purchase: the count and level to keep showing, and the
        /// effect that plays for it.
        /// </summary>
        public LevelUpData(double count, GameLevel level, RoomPurchaseEffect effect)
        {
            OldCount = count;
            OldLevel = level;
            Effect = effect;
        }

        public double OldCount
        {
            get;
            private set;
        }

        public GameLevel OldLevel
        {
            get;
            private set;
        }

        public RoomPurchaseEffect Effect
        {
            get;
            private set;
        }
    }
}
