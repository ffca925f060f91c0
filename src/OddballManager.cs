/*
 * Keeps the player's Oddball list, the server-tuned gatcha and duplicate-reward settings, the free
 * spin count and any pending rewards, and saves and restores them through a profile dictionary.
 * SetupOddballData and FromDictionary both grow the list through CreateOddballs, which only
 * appends, so each Oddball's position matches the index it was built with. GetRandomOddball and
 * GenerateOddballDuplicateReward make their random choices with ProportionChance, using weights
 * from server data. Duplicate rewards are first stored as pending amounts, written out by
 * ToDictionary, and paid out by CommitPendingRewards, which FromDictionary also calls after
 * loading. The perks manager and resource library are fetched lazily from this same GameObject,
 * and RequireComponent asks Unity to keep both on it.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using MiniJsonEL;
using MelriLor;
using MelriLor.Core;
using MelriLor.PCubed;
using MelriLor.PCubed.Services;

/// <summary>
/// A GameObject that contains all the Oddballs and global singular aspects of the Oddball system.
/// </summary>
[RequireComponent(typeof(OddballPerksManager))]
[RequireComponent(typeof(OddballResourceLibrary))]
public class OddballManager : MonoBehaviour
{
    // --------------------------------------------------------
    // Static Members
    // --------------------------------------------------------

    /// <summary>
    /// The data shared between instances of the class.
    /// </summary>
    private static OddballManager s_instance;

    /// <summary>
    /// Cached Oddball resource library component.
    /// </summary>
    private OddballResourceLibrary m_resourceLibrary;

    /// <summary>
    /// Cached Oddball perks manager component.
    /// </summary>
    private OddballPerksManager m_perksManager;

    // --------------------------------------------------------
    // Public Events
    // --------------------------------------------------------

    public System.Action<Oddball> OnOddballAdded;

    public System.Action<Oddball> OnOddballRemoved;

    /// <summary>
    /// Raised at the end of FromDictionary, after any pending rewards have already been paid out.
    /// </summary>
    public System.Action OnOddballProfileLoaded;

    /// <summary>
    /// Raised by OnTutorialEnded after NumFreeSpins has been incremented, so listeners read the new
    /// count.
    /// </summary>
    public System.Action OnFreeSpinGranted;

    // --------------------------------------------------------
    // Resources
    // --------------------------------------------------------

    /// <summary>
    /// Singleton instance of the Oddball manager.
    /// </summary>
    public static OddballManager Instance
    {
        get
        {
            // Ensure the object exists
            if (s_instance == null)
            {
                // FindObjectOfType returns null when no manager exists, so the search then repeats
                // on every access; with several managers in the scene, whichever one Unity finds
                // first becomes the instance.
                s_instance = FindObjectOfType<OddballManager>();
            }

            return s_instance;
        }
    }

    /// <summary>
    /// Accesses the Oddball resource library component for Oddball definitions.
    /// </summary>
    public OddballResourceLibrary Resources
    {
        get
        {
            // Unity's overloaded null check also treats a destroyed component as null, so the
            // component is fetched again in that case.
            if (m_resourceLibrary == null)
            {
                m_resourceLibrary = GetComponent<OddballResourceLibrary>();
            }

            return m_resourceLibrary;
        }
    }

    public OddballPerksManager PerksManager
    {
        get
        {
            if (m_perksManager == null)
            {
                m_perksManager = GetComponent<OddballPerksManager>();
            }

            return m_perksManager;
        }
    }

    /// <summary>
    /// The list of all oddballs available in the data provided by the server.
    /// </summary>
    public List<Oddball> Oddballs { get; private set; }

    // --------------------------------------------------------
    // Profile
    // --------------------------------------------------------

    public int GatchaCost { get { return m_gatchaCost; } }
    /// <summary>
    /// Used until SetupOddballSettings reads a "GatchaCost" entry from server data.
    /// </summary>
    private int m_gatchaCost = 5;

    /// <summary>
    /// Raised by one for each qualifying tutorial ending, lowered by UseFreeSpin, and saved and
    /// restored with the profile.
    /// </summary>
    public int NumFreeSpins { get; private set; }

    // --------------------------------------------------------
    // Pending Rewards
    // --------------------------------------------------------

    private float m_duplicateOddballCoinReward = 15;

    private float m_duplicateOddballMutantReward = 0.06f;

    private float m_duplicateOddballGoldReward = 10;

    /// <summary>
    /// These three values are passed as weights to ProportionChance in
    /// GenerateOddballDuplicateReward; the defaults 79, 19 and 2 add up to 100.
    /// </summary>
    private float m_duplicateOddballCoinProportion = 79;

    private float m_duplicateOddballMutantProportion = 19;

    private float m_duplicateOddballGoldProportion = 2;

    /// <summary>
    /// A floor on earnings per second for the coin reward. With the defaults, a player earning
    /// 50000 per second is credited as earning 200000, giving 200000 * 15 = 3,000,000 coins.
    /// </summary>
    private double m_duplicateOddballCoinEarningsThreshold = 200000;

    /// <summary>
    /// The three pending amounts are set by GenerateOddballDuplicateReward and reset to zero by
    /// CommitPendingRewards once they are paid.
    /// </summary>
    public double PendingCoinReward { get; private set; }

    public double PendingMutantReward { get; private set; }

    public double PendingGoldReward { get; private set; }

    // --------------------------------------------------------
    // Initialisation
    // --------------------------------------------------------

    /// <summary>
    /// Lifetime start.
    /// </summary>
    private void Start()
    {
        // Subscribe to required events.
        TutorialManager.Instance.OnTutorialEnded += OnTutorialEnded;
        // Both handlers are attached in Start, so the tutorial and social singletons must already
        // exist by then.
        OddballSocialManager.Instance.OnFBLoggedIn += OnLoggedInWithFB;
    }

    /// <summary>
    /// Responds to "login with Facebook" events.
    /// </summary>
    private void OnLoggedInWithFB(bool firstConnect)
    {
        // firstConnect is not read, so this flag is set and the analytics event is reported on
        // every login event.
        ClickerGameController.Instance.ConnectedToFacebook = true;

        // Reports an event to clicker analytics.
        ClickerAnalytics.Instance.ReportCTAEvent(false, "Facebook Connect", "Social", "Connect");
    }

    private void OnTutorialEnded(Tutorial tutorial)
    {
        // Only these two tutorial types grant a spin, and each such ending adds exactly one.
        if (tutorial.Type == Tutorial.TutorialType.UnlockSpace || tutorial.Type == Tutorial.TutorialType.SpaceFacebook)
        {
            NumFreeSpins++;

            if (OnFreeSpinGranted != null)
            {
                OnFreeSpinGranted();
            }
        }
    }

    // --------------------------------------------------------
    // User State
    // --------------------------------------------------------

    private void CreateOddballs(int count)
    {
        // The list is never shrunk or replaced, so existing entries keep their data. For example,
        // with 3 entries and a count of 5, only Oddball(3) and Oddball(4) are added.
        if (Oddballs == null)
        {
            this.Oddballs = new List<Oddball>();

            for (int index = 0; index < count; ++index)
            {
                Oddballs.Add(new Oddball(index));
            }
        }
        else if(Oddballs.Count < count)
        {
            for (int index = Oddballs.Count; index < count; ++index)
            {
                Oddballs.Add(new Oddball(index));
            }
        }
    }

    /// <summary>
    /// Updates User state to the PCubed server.
    /// </summary>
    public IEnumerator UpdateUserState()
    {
        // Ensure object has been created and is ready for use.
        yield return new WaitUntil(
            () => 
            {
                // WaitUntil re-checks this every frame, so the coroutine must be started with
                // StartCoroutine and stays suspended until the server connection exists and PCubed
                // reports ready.
                return 
                    CoreObjectManager.ServerConnection != null && 
                    Singleton<TIRPCubedManager>.Instance.PCubedManager.IsReady;
            });

        // Every value is converted to a string before serialising, so the server receives the
        // three lifetime totals as text.
        Dictionary<string, string> publicUserState = new Dictionary<string, string>();

        publicUserState.Add("resets", ClickerGameController.Instance.LifeTimeResets.ToString());
        publicUserState.Add("investors", InvestorManager.Instance.LifeTimeInvestorsEarned.ToString());
        publicUserState.Add("earnings", ClickerGameController.Instance.LifeTimeEarnings.ToString());

        // The callback only logs a successful save; a failed save is not logged or retried.
        Singleton<TIRPCubedManager>.Instance.PCubedManager
            .GetService<PublicUserStateService>()
            .SetCurrentUserState(Json.Serialize(publicUserState), (bool success) =>
        {
            if (success)
            {
                Log.Debug("Saved current user state: " + Json.Serialize(publicUserState));
            }
        });
    }

    /// <summary>
    /// Each entry's position in gameData becomes the index of the Oddball it configures. Entries
    /// that are not dictionaries, or whose parsed Resource is null, leave that Oddball's Data as it
    /// was.
    /// </summary>
    public void SetupOddballData(List<object> gameData)
    {
        if (gameData != null)
        {
            CreateOddballs(gameData.Count);

            for (int index = 0; index < gameData.Count; ++index)
            {
                Dictionary<string, object> setting = gameData[index] as Dictionary<string, object>;
                if (setting != null)
                {
                    OddballData data = new OddballData();

                    // Setup receives this manager along with the raw settings dictionary.
                    data.Setup(setting, this);

                    if (data.Resource != null)
                    {
                        Oddballs[index].Data = data;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Each entry is a Setting/Value pair. Entries missing either field and unrecognised keys are
    /// skipped, and a key that appears twice keeps its later value.
    /// </summary>
    public void SetupOddballSettings(List<object> gameData)
    {
        if (gameData != null)
        {
            for (int index = 0; index < gameData.Count; ++index)
            {
                Dictionary<string, object> setting = gameData[index] as Dictionary<string, object>;
                if (setting != null && setting.ContainsKey("Setting") && setting.ContainsKey("Value"))
                {
                    string key = setting["Setting"].ToString();

                    if (key == "GatchaCost")
                    {
                        m_gatchaCost = JSONTools.ReadInt(setting["Value"]);
                    }
                    else if (key == "DuplicateOddballCoinReward")
                    {
                        m_duplicateOddballCoinReward = JSONTools.ReadFloat(setting["Value"]);
                    }
                    else if (key == "DuplicateOddballMutantReward")
                    {
                        m_duplicateOddballMutantReward = JSONTools.ReadFloat(setting["Value"]);
                    }
                    else if (key == "DuplicateOddballGoldReward")
                    {
                        m_duplicateOddballGoldReward = JSONTools.ReadFloat(setting["Value"]);
                    }
                    else if (key == "DuplicateOddballCoinProportion")
                    {
                        m_duplicateOddballCoinProportion = JSONTools.ReadFloat(setting["Value"]);
                    }
                    else if (key == "DuplicateOddballMutantProportion")
                    {
                        m_duplicateOddballMutantProportion = JSONTools.ReadFloat(setting["Value"]);
                    }
                    else if (key == "DuplicateOddballGoldProportion")
                    {
                        m_duplicateOddballGoldProportion = JSONTools.ReadFloat(setting["Value"]);
                    }
                    else if (key == "DuplicateOddballCoinEarningsThreshold")
                    {
                        m_duplicateOddballCoinEarningsThreshold = JSONTools.ReadDouble(setting["Value"]);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Converts the calling object into a serialisable dictionary ready for PCubed.
    /// </summary>
    public Dictionary<string, object> ToDictionary()
    {
        // Only valid Oddballs are written, as a map from Key to NumOwned. Dictionary.Add throws if
        // two valid Oddballs share a Key.
        Dictionary<string, object> profile = new Dictionary<string, object>();

        Dictionary<string, object> oddballs = new Dictionary<string, object>();

        for (int index = 0; index < this.Oddballs.Count; ++index)
        {
            if (this.Oddballs[index].IsValid)
            {
                oddballs.Add(this.Oddballs[index].Key, this.Oddballs[index].NumOwned);
            }
        }

        profile.Add("OddballsOwned", oddballs);
        profile.Add("NumFreeSpins", this.NumFreeSpins);
        profile.Add("PendingCoinReward", this.PendingCoinReward);
        profile.Add("PendingMutantReward", this.PendingMutantReward);
        profile.Add("PendingGoldReward", this.PendingGoldReward);

        return profile;
    }

    /// <summary>
    /// Imports data from a serialisable dictionary.
    /// </summary>
    public void FromDictionary(Dictionary<string, object> profile)
    {
        // Each field is optional, and a missing one leaves the current value in place.
        object value = null;

        // Oddballs owned.
        if (profile.TryGetValue("OddballsOwned", out value))
        {
            Dictionary<string, object> oddballs = value as Dictionary<string, object>;

            // The saved entry count only sets how far the list must grow. Counts are matched by
            // Key, not by position, so Oddballs without a saved entry keep their count and saved
            // keys that match no Oddball are ignored.
            CreateOddballs(oddballs.Count);

            for (int index = 0; index < this.Oddballs.Count; index++)
            {
                object numOwned = null;
                if (oddballs.TryGetValue(this.Oddballs[index].Key, out numOwned))
                {
                    // Convert accepts whatever boxed numeric type the JSON parser produced.
                    this.Oddballs[index].NumOwned = System.Convert.ToInt32(numOwned);
                }
            }
        }

        // Number of free spins available.
        if (profile.TryGetValue("NumFreeSpins", out value))
        {
            this.NumFreeSpins = System.Convert.ToInt32(value);
        }

        // Pending Rewards
        if (profile.TryGetValue("PendingCoinReward", out value))
        {
            this.PendingCoinReward = System.Convert.ToDouble(value);
        }
        if (profile.TryGetValue("PendingMutantReward", out value))
        {
            this.PendingMutantReward = System.Convert.ToDouble(value);
        }
        if (profile.TryGetValue("PendingGoldReward", out value))
        {
            this.PendingGoldReward = System.Convert.ToDouble(value);
        }

        // Commit any pending rewards.
        CommitPendingRewards();

        // Notify profile loading has finished.
        if (OnOddballProfileLoaded != null)
        {
            OnOddballProfileLoaded();
        }
    }

    public void ResetData()
    {

    }

    /// <summary>
    /// Candidates are valid Oddballs whose environment has been purchased, weighted by their
    /// GatchaProportion.
    /// </summary>
    public Oddball GetRandomOddball()
    {
        // Create a new proportion chance list and add all Oddball indices that are
        // available in the purchased environments.
        ProportionChance<int> result = new ProportionChance<int>();

        // Cache max casino purchased to avoid repeated method calls.
        int maxCasinoPurchased = CasinoManager.Instance.MaxCasinoPurchased;

        for (int index = 0; index < this.Oddballs.Count; index++)
        {
            // An Oddball in environment 2 becomes eligible once MaxCasinoPurchased is 2 or more.
            if (this.Oddballs[index].IsValid && this.Oddballs[index].Data.Environment <= maxCasinoPurchased)
            {
                result.Add(index, this.Oddballs[index].Data.GatchaProportion);
            }
        }

        // Calculate the final random index generated.
        int oddballIndex = result.GetRandom(-1);

        // Check for overflow.
        if (0 <= oddballIndex && oddballIndex < this.Oddballs.Count)
        {
            return this.Oddballs[oddballIndex];
        }

        // If the list is empty or some other factor, return null.
        return null;
    }

    /// <summary>
    /// Generates reward depending on proportions for Oddball duplication.
    /// </summary>
    public void GenerateOddballDuplicateReward()
    {
        // Only the pending amount for the chosen prize is assigned, replacing rather than adding
        // to its previous value; the other two pending amounts are left untouched.
        ProportionChance<ClickerConstants.Prize> result = new ProportionChance<ClickerConstants.Prize>();

        // Inserts choices and proportions into the random array.
        result.Add(ClickerConstants.Prize.Cash, this.m_duplicateOddballCoinProportion);
        result.Add(ClickerConstants.Prize.Shares, this.m_duplicateOddballMutantProportion);
        result.Add(ClickerConstants.Prize.Gold, this.m_duplicateOddballGoldProportion);

        // Generate a pseudorandomly prize.
        ClickerConstants.Prize randomPrize = result.GetRandom(ClickerConstants.Prize.Cash);

        switch (randomPrize)
        {
            case ClickerConstants.Prize.Cash:
                {
                    // The coin prize is the larger of current earnings per second and the
                    // threshold, multiplied by the coin reward factor (see the worked example on
                    // the threshold field).
                    double earnings = Mathd.Max(LevelUpObjectManager.Instance.TotalValuePerSecondForAllGames(), m_duplicateOddballCoinEarningsThreshold);
                    this.PendingCoinReward = earnings * m_duplicateOddballCoinReward;
                }
                break;

            case ClickerConstants.Prize.Shares:
                {
                    // With the default factor of 0.06, 1000 investors give 60, while 10 investors
                    // give 0.6, which is raised to the minimum of 1.
                    this.PendingMutantReward = Mathd.Max(InvestorManager.Instance.CurrentInvestorTotal * m_duplicateOddballMutantReward, 1);
                }
                break;

            case ClickerConstants.Prize.Gold:
                {
                    // The gold prize is a fixed amount, 10 by default, regardless of progress.
                    this.PendingGoldReward = m_duplicateOddballGoldReward;
                }
                break;
        }
    }

    /// <summary>
    /// Returns the Oddball associated with a room.
    /// </summary>
    public Oddball GetOddballForRoom(Room room)
    {
        // Ensure the room is valid.
        if (room != null)
        {
            // Iterate through the oddball list.
            for (int index = 0; index < this.Oddballs.Count; index++)
            {
                // Matches on room topic and sector index, and returns the first match in list
                // order.
                Oddball current = this.Oddballs[index];
                if (   current.IsValid
                    && current.Data.Room == room.Controller.ItemTopic
                    && current.Data.Environment == room.Sector.SectorIndex)
                {
                    return current;
                }
            }
        }

        // Return null on failure.
        return null;
    }

    /// <summary>
    /// Same match as the Room overload, using raw environment and room numbers; the Oddball's Room
    /// value is cast to int for the comparison.
    /// </summary>
    public Oddball GetOddballForRoom(int environment, int room)
    {
        if (this.Oddballs != null)
        {
            for (int index = 0; index < this.Oddballs.Count; ++index)
            {
                Oddball current = this.Oddballs[index];
                if (current.IsValid && (int)current.Data.Room == room && current.Data.Environment == environment)
                {
                    return current;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Counts only valid Oddballs; owned means IsUnlocked. Both outputs are 0 when the list does
    /// not exist.
    /// </summary>
    public void GetUniqueOddballCount(out int owned, out int total)
    {
        owned = 0;
        total = 0;

        if (this.Oddballs != null)
        {
            for (int index = 0; index < this.Oddballs.Count; ++index)
            {
                if (this.Oddballs[index].IsValid)
                {
                    if (this.Oddballs[index].IsUnlocked)
                    {
                        owned += 1;
                    }

                    total += 1;
                }
            }
        }
    }

    /// <summary>
    /// Determines if the player has unlocked all the oddballs available.
    /// </summary>
    public bool IsAllUnlocked()
    {
        // Returns true when the list is null or holds no valid Oddballs.
        if (this.Oddballs != null)
        {
            for (int index = 0; index < this.Oddballs.Count; index++)
            {
                if (this.Oddballs[index].IsValid && !this.Oddballs[index].IsUnlocked)
                {
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Limited to purchased environments; if none of them hold valid Oddballs, 0 == 0 gives true.
    /// </summary>
    public bool IsAllUnlockedUpToEnvironment()
    {
        int maxCasino = CasinoManager.Instance.MaxCasinoPurchased;

        int unlocked = 0;
        int total = 0;

        if (this.Oddballs != null)
        {
            for (int index = 0; index < this.Oddballs.Count; index++)
            {
                if (this.Oddballs[index].IsValid && this.Oddballs[index].Data.Environment <= maxCasino)
                {
                    if (this.Oddballs[index].IsUnlocked)
                    {
                        ++unlocked;
                    }
                    ++total;
                }
            }
        }

        return unlocked == total;
    }

    /// <summary>
    /// Uses up a free gatcha spin.
    /// </summary>
    public void UseFreeSpin()
    {
        // Does nothing at zero, and the caller is not told whether a spin was used.
        if (this.NumFreeSpins > 0)
        {
            --this.NumFreeSpins;
        }
    }

    /// <summary>
    /// Adds the oddball and increments num owned count.
    /// </summary>
    public void AddOddball(Oddball oddball)
    {
        // Increments NumOwned and raises OnOddballAdded; a null argument is ignored. No duplicate
        // reward is generated here.
        if (oddball != null)
        {
            ++oddball.NumOwned;

            if (OnOddballAdded != null)
            {
                OnOddballAdded(oddball);
            }
        }
    }

    /// <summary>
    /// Commits all pending rewards.
    /// </summary>
    public void CommitPendingRewards()
    {
        // Each positive amount is paid out and then zeroed, so a second call pays nothing. Zero or
        // negative amounts are skipped.
        if (PendingCoinReward > 0)
        {
            // Award the coins.
            ClickerGameController.Instance.AddCash(PendingCoinReward, false);

            // Reset pending coins.
            PendingCoinReward = 0;
        }

        if (PendingMutantReward > 0)
        {
            // Award the shares.
            InvestorManager.Instance.AddSharesBonus(PendingMutantReward);

            // Reset pending shares.
            PendingMutantReward = 0;
        }

        if (PendingGoldReward > 0)
        {
            // Award the gold.
            ClickerGameController.Instance.AddGold(PendingGoldReward);

            // Reset pending gold.
            PendingGoldReward = 0;
        }
    }
}
