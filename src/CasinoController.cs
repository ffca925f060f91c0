/*
 * Drives one casino's panel. Assigning a Casino writes its name, description and formatted cost
 * into the UI and refreshes each item in the inherited Items list. Every frame after that, the
 * controller asks the sector manager for a purchase state and uses it to choose which of three
 * containers is shown. A purchase takes cash through the game controller, marks the casino
 * purchased and lets CasinoManager save and report it. It then plays a sound and either plays an
 * attached Animation or switches containers at once, and two seconds later it asks the rate-game
 * popup to show.
 */
using UnityEngine;
using UnityEngine.UI;

public class CasinoController : ItemListController
{
    /// <summary>
    /// UpdatePurchaseState reduces these five states to three layouts: purchased, visible (whether
    /// affordable or not) and invisible.
    /// </summary>
    public enum PurchaseState
    {
        Purchased,
        PurchasableVisible,
        PurchasableInvisible,
        NotPurchasableVisible,
        NotPurchasableInvisible
    }

    public GameObject PurchasedContainer;
    public GameObject PurchasableVisibleContainer;
    public GameObject PurchasableInvisibleContainer;
    public Button PurchaseButton;
    public Text[] Costs;
    public Text[] Names;
    public Text Description;
    public Image EnvironmentImage;

    private Casino _casino;

    public Casino Casino
    {
        get
        {
            return _casino;
        }
        set
        {
            _casino = value;
            // Every assignment rewrites the texts and item views straight away, even when the same
            // casino is assigned again.
            Refresh();
        }
    }

    public override void Update()
    {
        // The state query waits until a casino is assigned, because UpdatePurchaseState reads
        // Casino.
        if(this.Casino != null)
        {
            UpdatePurchaseState();
        }
        base.Update();
    }

    public void Refresh()
    {
        if(_casino == null)
        {
            return;
        }

        if(Names != null)
        {
            foreach(var name in Names)
            {
                name.SetText(_casino.CasinoName);
            }
        }

        if(Description != null)
        {
            Description.SetText(_casino.CasinoDescription);
        }

        if(Costs != null)
        {
            // The cost is formatted once, and the same string goes into every cost label.
            string prettyDouble = ClickerHelpers.PrettyPrintDouble(_casino.CasinoCost);
            foreach(var cost in Costs)
            {
                cost.text = prettyDouble;
            }
        }

        foreach(LevelupObjectController item in this.Items)
        {
            item.Refresh();
        }

    }

    public void OnCasinoPurchase()
    {
        if(this.Casino != null && this.Casino.IsPurchaseable)
        {
            ClickerGameController gameController = ClickerGameController.Instance;
            // If RemoveCash returns false, nothing is marked purchased, but the rate-game call
            // below is still scheduled.
            if(gameController.RemoveCash(this.Casino.CasinoCost))
            {
                this.Casino.IsPurchased = true;
                CasinoManager.Instance.OnCasinoPurchase(this);

                SoundManager.Instance.PlaySoundType(ClickerSound.buyBunker, 0.225f, true, true);

                // When an Animation is present the containers are not switched here; the next
                // Update switches them.
                Animation anim = GetComponent<Animation>();
                if(anim != null)
                {
                    anim.Play();
                }
                else
                {
                    UpdatePurchaseState();
                }

            }

            // Invoke finds the method by its name string, so renaming DelayRateGame breaks this
            // call without a compile error.
            this.Invoke("DelayRateGame", 2f);
        }
    }
    void DelayRateGame()
    { 
        SingletonInstance<RateGamePopup>.Instance.ShowRateGame(); 
    }

    private void UpdatePurchaseState()
    {
        PurchaseState state = SingletonInstance<SectorManager>.Instance.GetPurchaseState(this.Casino);
        switch (state)
        {
            case PurchaseState.Purchased:
                PurchasedContainer.SetActive(true);
                PurchasableVisibleContainer.SetActive(false);
                PurchasableInvisibleContainer.SetActive(false);
                break;
            case PurchaseState.PurchasableVisible:
            case PurchaseState.NotPurchasableVisible:
                PurchasedContainer.SetActive(false);
                PurchasableVisibleContainer.SetActive(true);
                PurchasableInvisibleContainer.SetActive(false);
                break;
            case PurchaseState.PurchasableInvisible:
            case PurchaseState.NotPurchasableInvisible:
                PurchasedContainer.SetActive(false);
                PurchasableVisibleContainer.SetActive(false);
                PurchasableInvisibleContainer.SetActive(true);
                break;
        }

        if(PurchaseButton!= null)
        {
            // This runs every frame, so the button stops being clickable as soon as IsPurchaseable
            // turns false.
            PurchaseButton.interactable = this.Casino.IsPurchaseable;
        }
    }

    public void DebugUnlock()
    {
        //currently only used fr debug
        this.Casino.IsPurchased = true;
        // Skips the cash check, sound and animation, but still saves and reports through
        // CasinoManager like a real purchase.
        CasinoManager.Instance.OnCasinoPurchase(this);
        UpdatePurchaseState();
    }

}
