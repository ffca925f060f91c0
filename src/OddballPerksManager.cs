/*
 * Keeps running totals of perk bonuses from active Oddballs: per-sector coin, mutant and gold
 * amounts, per-sector-per-room output and upgrade bonuses, and a single drone bonus. AddPerks and
 * RemovePerks pass the same perk parameter to SetPerks with a multiplier of +1 or -1. The
 * ActivePerks set stops one Oddball from being applied or removed twice, so an add followed by a
 * remove restores the previous totals. Storage is created lazily by Initialise, which the public
 * add, remove and lookup methods call first. Other code reads the totals through GetSectorPerk,
 * the GetRoomPerk overloads and GetDroneMultiplierBonus.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Handles the granting of oddball perks based on equipt and unequipt oddballs.
/// </summary>
public class OddballPerksManager : MonoBehaviour
{
    // --------------------------------------------------------
    // Events
    // --------------------------------------------------------

    public System.Action<OddballPerksManager, Oddball> OnPerkAdded;

    /// <summary>
    /// Raised by RemovePerks after the Oddball's contribution has been subtracted.
    /// </summary>
    public System.Action<OddballPerksManager, Oddball> OnPerkRemoved;

    // --------------------------------------------------------
    // Classes
    // --------------------------------------------------------

    public class SectorPerk
    {
        /// <summary>
        /// Each amount is the sum of the perk parameters of the active Oddballs in this sector.
        /// </summary>
        public float MutantDropAmount { get; set; }

        public float CoinDropAmount { get; set; }

        public float GoldChanceAmount { get; set; }
    }

    public class RoomPerk
    {
        /// <summary>
        /// Each bonus is the sum of the perk parameters that apply to this sector and room.
        /// </summary>
        public float BonusOutput { get; set; }

        public float BonusUpgrade { get; set; }
    }

    // --------------------------------------------------------
    // Members
    // --------------------------------------------------------

    private HashSet<Oddball> ActivePerks { get; set; }

    /// <summary>
    /// Indexed by environment, with NumEnvironments entries.
    /// </summary>
    private SectorPerk[] SectorPerks { get; set; }

    /// <summary>
    /// Indexed [environment, room], with NumEnvironments by NumRooms entries.
    /// </summary>
    private RoomPerk[,] RoomPerks { get; set; }

    /// <summary>
    /// The sum of rounded drone perk parameters from active Oddballs.
    /// </summary>
    private int DronePerk { get; set; }

    private void Awake()
    {
        this.DronePerk = 0;
    }

    private void Initialise()
    {
        // Each store is created only while it is null, so repeated calls keep the accumulated
        // totals.
        if (this.ActivePerks == null)
        {
            this.ActivePerks = new HashSet<Oddball>();
        }

        if (this.SectorPerks == null)
        {
            this.SectorPerks = new SectorPerk[ClickerConstants.NumEnvironments];
            for (int index = 0; index < this.SectorPerks.Length; index++)
            {
                this.SectorPerks[index] = new SectorPerk();
            }
        }

        if (this.RoomPerks == null)
        {
            this.RoomPerks = new RoomPerk[ClickerConstants.NumEnvironments, ClickerConstants.NumRooms];
            for (int sector = 0; sector < ClickerConstants.NumEnvironments; sector++)
            {
                for (int room = 0; room < ClickerConstants.NumRooms; room++)
                {
                    this.RoomPerks[sector, room] = new RoomPerk();
                }
            }
        }
    }

    // --------------------------------------------------------
    // Methods
    // --------------------------------------------------------
    
    public void AddPerks(Oddball oddball)
    {
        Initialise();
 
        // Adding an Oddball that is already active has no effect and raises no event.
        if (oddball != null && oddball.IsValid && !this.ActivePerks.Contains(oddball))
        {
            this.ActivePerks.Add(oddball);

            SetPerks(oddball, 1);

            if (this.OnPerkAdded != null)
            {
                this.OnPerkAdded(this, oddball);
            }
        }
    }

    public void RemovePerks(Oddball oddball)
    {
        Initialise();

        if (oddball != null && oddball.IsValid && this.ActivePerks.Contains(oddball))
        {
            this.ActivePerks.Remove(oddball);

            // Passing -1 subtracts exactly what was added, as long as PerkData.Parameter has not
            // changed in between.
            SetPerks(oddball, -1);

            if (this.OnPerkRemoved != null)
            {
                this.OnPerkRemoved(this, oddball);
            }
        }
    }

    /// <summary>
    /// Private helper to get the room perk associated with an oddball.
    /// </summary>
    private RoomPerk GetRoomPerk(Oddball oddball)
    {
        Initialise();

        if (oddball != null && oddball.IsValid)
        {
            // Parses Environment and Room Values for lookup purposes.
            int sector = oddball.Data.Environment;
            // The Room value, cast to int, is the second array index; a value outside
            // 0..NumRooms-1 throws IndexOutOfRangeException.
            int room = (int)oddball.Data.Room;

            // Return associated Room Perk.
            return this.RoomPerks[sector, room];
        }

        // Oddball is invalid for whatever reason. No room perk to be returned.
        return null;
    }

    /// <summary>
    /// There is no bounds check: sector must be between 0 and NumEnvironments-1.
    /// </summary>
    public SectorPerk GetSectorPerk(int sector)
    {
        Initialise();

        // Return associated Sector Perk.
        return this.SectorPerks[sector];
    }

    public RoomPerk GetRoomPerk(Room room)
    {
        Initialise();

        if (room != null)
        {
            // Parses Environment and Room Values for lookup purposes.
            int sector = room.Sector.SectorIndex;
            // Uses the same sector and room indexing as the Oddball overload, so a room and its
            // Oddball share a perk entry.
            int r = (int)room.Controller.ItemTopic;

            // Return associated Room Perk.
            return this.RoomPerks[sector, r];
        }

        return null;
    }

    public RoomPerk GetRoomPerk(int sector, int room)
    {
        Initialise();

        return this.RoomPerks[sector, room];
    }

    public int GetDroneMultiplierBonus()
    {
        return this.DronePerk;
    }

    // --------------------------------------------------------
    // Helpers
    // --------------------------------------------------------
    
    private void SetPerks(Oddball oddball, int multiplier = 1)
    {
        // Callers have already checked that the Oddball is valid. Perk types not listed change
        // nothing.
        switch (oddball.Data.PerkData.Type)
        {
            case OddballData.OddballPerkType.BaseOutputIncrease:
                SetBaseOutputIncrease(oddball, multiplier);
                break;
            case OddballData.OddballPerkType.CoinDropIncrease:
                SetCoinDropIncrease(oddball, multiplier);
                break;
            case OddballData.OddballPerkType.GlobalRoomPerkBoost:
                SetGlobalRoomPerkBoost(oddball, multiplier);
                break;
            case OddballData.OddballPerkType.GoldChanceIncrease:
                SetGoldChanceIncrease(oddball, multiplier);
                break;
            case OddballData.OddballPerkType.IVIDroneMultiplier:
                SetIVIDroneMultiplier(oddball, multiplier);
                break;
            case OddballData.OddballPerkType.MutantDropIncrease:
                SetMutantDropIncrease(oddball, multiplier);
                break;
            default:
                break;
        }
    }

    private void SetBaseOutputIncrease(Oddball oddball, int multiplier = 1)
    {
        RoomPerk roomPerk = GetRoomPerk(oddball);
        if (roomPerk != null)
        {
            // With a parameter of 0.25, adding the perk raises BonusOutput from 0 to 0.25, and
            // removing it brings it back to 0.
            roomPerk.BonusOutput += oddball.Data.PerkData.Parameter * multiplier;
        }
    }

    private void SetCoinDropIncrease(Oddball oddball, int multiplier = 1)
    {
        SectorPerk sectorPerk = GetSectorPerk(oddball.Data.Environment);
        sectorPerk.CoinDropAmount += oddball.Data.PerkData.Parameter * multiplier;
    }

    private void SetGlobalRoomPerkBoost(Oddball oddball, int multiplier = 1)
    {
        // The Oddball's own environment is ignored here. With room 3 and a parameter of 0.1,
        // BonusUpgrade rises by 0.1 in RoomPerks[s, 3] for every sector s.
        int room = (int)oddball.Data.Room;

        for (int sector = 0; sector < ClickerConstants.NumEnvironments; sector++)
        {
            this.RoomPerks[sector, room].BonusUpgrade += oddball.Data.PerkData.Parameter * multiplier;
        }
    }

    private void SetGoldChanceIncrease(Oddball oddball, int multiplier = 1)
    {
        SectorPerk sectorPerk = GetSectorPerk(oddball.Data.Environment);
        sectorPerk.GoldChanceAmount += oddball.Data.PerkData.Parameter * multiplier;
    }

    private void SetIVIDroneMultiplier(Oddball oddball, int multiplier = 1)
    {
        // Rounding happens on each call, so a parameter of 2.4 adds 2 and its removal subtracts 2.
        this.DronePerk += Mathf.RoundToInt(oddball.Data.PerkData.Parameter * multiplier);
    }

    private void SetMutantDropIncrease(Oddball oddball, int multiplier = 1)
    {
        SectorPerk sectorPerk = GetSectorPerk(oddball.Data.Environment);
        sectorPerk.MutantDropAmount += oddball.Data.PerkData.Parameter * multiplier;
    }
}
