/*
 * Keeps a player's stat totals in step with the talents, equipment, special effects, soul skill
 * effects and stat transfers that feed them, on top of the inherited UnitStats storage. Each
 * source becomes StatsEntry or StatsModifier objects, which are scaled by the player's own bonus
 * stats where needed, recorded per source so they can later be taken back out, and then applied
 * through ApplyEffect or ApplyStatsModifier. Special effects from applied entries are kept in
 * SpecialEffects, sorted by a fixed priority. CalAllSpecialEffects strips every modifier it made
 * last time and rebuilds them in that order, so each effect reads stats already changed by the
 * ones before it. The derived bases for MaxHP, MaxMP and Accuracy are recomputed from Strength,
 * Intelligence and Dexterity around that rebuild.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// SpeicalEffectPriority fixes where each special effect sits in SpecialEffects, and so the order
/// in which CalAllSpecialEffects evaluates them. An effect missing from that list gets IndexOf -1
/// and ranks ahead of every listed one. EquipmentStatsEntries holds the entries actually applied
/// for the item in each slot index from GetEquipmentStatsEntriesIndex; null means nothing is
/// applied for that slot.
/// </summary>
[System.Serializable]
public class PlayerStats : UnitStats
{

    #region Variables

    /// <summary>
    /// Is the income from all careers equal?
    /// </summary>
    [System.NonSerialized]
    public bool CareerBalanced;

    /// <summary>
    /// Special effect priority order
    /// </summary>
    private List<SpecialEffectType> SpeicalEffectPriority = new List<SpecialEffectType>() { SpecialEffectType.StrIgnite, SpecialEffectType.DexToAtkSpd, SpecialEffectType.TerrainClickDmg, SpecialEffectType.FrostBiteAtk,SpecialEffectType.MpMagicDmg, SpecialEffectType.HpFireDmg
        ,SpecialEffectType.StrMagicDmg, SpecialEffectType.StrHpRegen, SpecialEffectType.HpToAttack,
        SpecialEffectType.NoBlock, SpecialEffectType.HpToCritDmg, SpecialEffectType.StrToProjDmg,SpecialEffectType.StrPhyDmg,SpecialEffectType.StrExtraClick,SpecialEffectType.SoulMag
        ,SpecialEffectType.StrToAp ,SpecialEffectType.DexToAts, SpecialEffectType.IntToAreaRange,SpecialEffectType.IntAcu,SpecialEffectType.ThunderAccuracy,SpecialEffectType.AccuToCstSpd,SpecialEffectType.AccuIncProj,
        SpecialEffectType.CantDodgeToArmor,SpecialEffectType.GainArmorBaseOnMp,
        SpecialEffectType.DodgeArmorMax,
        SpecialEffectType.ArmorThorn,
        SpecialEffectType.NoWeaponReq,
        SpecialEffectType.SwapLifeShield
    };

    /// <summary>
    /// Conditional stat modifiers
    /// </summary>
    public Dictionary<StatsConditionType, List<StatsModifier>> ConditionStatsDict;

    /// <summary>
    /// Talent loadout
    /// </summary>
    public List<StatsEntry> TalentStatsEntries;

    /// <summary>
    /// Special effects on weapons 
    /// </summary>
    public List<SpecialEffectType> SpecialEffects;

    /// <summary>
    /// Difficulty effect
    /// </summary>
    public StatsEntry DifficultyStatsEntry;

    /// <summary>
    /// Equipment attribute
    /// </summary>
    public List<StatsEntry>[] EquipmentStatsEntries;

    /// <summary>
    /// Weapon attribute special effects
    /// </summary>
    public Dictionary<SpecialEffectType, List<StatsModifier>> SpecialEffectStatsModifiers;


    /// <summary>
    /// Soul skill summoning effects
    /// </summary>
    public Dictionary<int, StatsModifier> SoulSkillEffectDict;

    /// <summary>
    /// Modifiers from stat transfers
    /// </summary>
    public Dictionary<StatsType, StatsModifier> TransferModifiers;
    #endregion

    #region Initialization Method

    /// <summary>
    /// Player initial attributes
    /// </summary>
    public PlayerStats()
    {
        // Sets Strength, Dexterity and Intelligence to 5 and derives the starting bases before any
        // collection exists; InitializePlayerStats works only on the inherited stat storage, so
        // this order is safe.
        InitializePlayerStats();
        TalentStatsEntries = new List<StatsEntry>();
        SpecialEffects = new List<SpecialEffectType>();
        ConditionStatsDict =
            new Dictionary<StatsConditionType, List<StatsModifier>>();
        DifficultyStatsEntry = null;
        SpecialEffectStatsModifiers =
            new Dictionary<SpecialEffectType, List<StatsModifier>>();
        // Fifteen slots. GetEquipmentStatsEntriesIndex puts ordinary slots at their SlotIdx and
        // potion slots at 13 + SlotIdx, so potion indices 0 and 1 land on 13 and 14. Any index
        // outside 0–14 throws when used.
        EquipmentStatsEntries = new List<StatsEntry>[15];
        SoulSkillEffectDict = new();
        TransferModifiers = new();
    }

    /// <summary>
    ///Replication of player attributes
    /// </summary>
    /// <param name="playerStats">PlayerStats that need to be copied</param>
    public PlayerStats(PlayerStats playerStats) : base(playerStats)
    {
        // Copies from a fully built player. Every collection gets its own container, so later adds
        // and removes on the copy leave the source alone. The StatsEntry and StatsModifier objects
        // inside the lists are the same instances as in the source, because the List copy
        // constructor copies references.
        CareerBalanced = playerStats.CareerBalanced;

        TalentStatsEntries =
            new List<StatsEntry>(playerStats.TalentStatsEntries);

        SpecialEffects =
            new List<SpecialEffectType>(playerStats.SpecialEffects);

        ConditionStatsDict =
            new Dictionary<StatsConditionType, List<StatsModifier>>();
        // Each condition's list is copied on its own, so filing or removing a conditional modifier
        // on one player does not change the other's list.
        foreach (KeyValuePair<StatsConditionType, List<StatsModifier>> pair in
            playerStats.ConditionStatsDict)
        {
            ConditionStatsDict.Add(pair.Key,
                new List<StatsModifier>(pair.Value));
        }

        DifficultyStatsEntry =
            new StatsEntry(playerStats.DifficultyStatsEntry);

        // The dictionary constructor alone would leave both players sharing each value list, so
        // the loop swaps in a fresh list per key. Overwriting keys is allowed here because the
        // loop walks the source's keys, not this dictionary's.
        SpecialEffectStatsModifiers =
            new Dictionary<SpecialEffectType, List<StatsModifier>>(
                 playerStats.SpecialEffectStatsModifiers);
        foreach (SpecialEffectType specialEffectType in 
            playerStats.SpecialEffectStatsModifiers.Keys)
        {
            SpecialEffectStatsModifiers[specialEffectType] = new List<StatsModifier>(
                playerStats.SpecialEffectStatsModifiers[specialEffectType]);
        }

        // Keeps the source's array length and copies only occupied slots. Empty slots stay null,
        // which RemoveEquipmentStats reads as nothing to remove.
        EquipmentStatsEntries =
            new List<StatsEntry>[playerStats.EquipmentStatsEntries.Length];
        for (int i = 0; i < playerStats.EquipmentStatsEntries.Length; i++)
        {
            if (playerStats.EquipmentStatsEntries[i] != null)
            {
                EquipmentStatsEntries[i] =
                    new List<StatsEntry>(playerStats.EquipmentStatsEntries[i]);
            }
        }
        // Soul skill and transfer modifiers are copied key by key into new dictionaries; the
        // modifier objects themselves are shared with the source.
        SoulSkillEffectDict = new Dictionary<int, StatsModifier>();
        foreach(int id in playerStats.SoulSkillEffectDict.Keys)
        {
            SoulSkillEffectDict[id] = playerStats.SoulSkillEffectDict[id];
        }
        TransferModifiers = new();
        foreach(var key in playerStats.TransferModifiers.Keys)
        {
            TransferModifiers[key] =playerStats.TransferModifiers[key];
        }
    }

    /// <summary>
    /// Player initial attributes
    /// </summary>
    private void InitializePlayerStats()
    {
        // Starting primaries of 5 give a MaxHP base of 50 + 2 × 5 = 60, a MaxMP base of 10 + 2 × 5
        // = 20 and an Accuracy base of 2 × 5 = 10. The SetStat calls must come before the derived
        // bases below, which read them.
        SetStat(StatsType.Strength, new ModifiableInt(5));
        SetStat(StatsType.Dexterity, new ModifiableInt(5));
        SetStat(StatsType.Intelligence, new ModifiableInt(5));
        SetStat(StatsType.GoldGain_Percent, new ModifiableInt(100));
        SetStat(StatsType.ExpGain_Percent, new ModifiableInt(100));
        // Calculate derived values based on attributes
        GetResourceStat(StatsType.MaxHP).BaseValue =
            50 + 2 * GetStatsValue(StatsType.Strength);
        GetResourceStat(StatsType.MaxMP).BaseValue =
            10 + 2 * GetStatsValue(StatsType.Intelligence);
        AttackPower = 10;
        GetStat(StatsType.Accuracy).BaseValue =
           2 * GetStatsValue(StatsType.Dexterity);
        // Fixed starting bases for HPRegenPerSec_TenTimes, MPRegenPerSec_TenTimes,
        // ChestsonRate_Percent, SoloCntBuffer and SurroundThreshold. They are raw values with no
        // link to the primaries.
        GetStat(StatsType.HPRegenPerSec_TenTimes).BaseValue = 10;
        GetStat(StatsType.MPRegenPerSec_TenTimes).BaseValue = 5;
        GetStat(StatsType.ChestsonRate_Percent).BaseValue = 100;
        GetStat(StatsType.SoloCntBuffer).BaseValue = 1;
        GetStat(StatsType.SurroundThreshold).BaseValue = 8;
    }
    #endregion

    #region Property Modification

    /// <summary>
    /// Weapon special effects changes
    /// </summary>
    /// <param name="specialEffectType"></param>
    /// <param name="statsModifiers"></param>
    public void CalSpecialEffects(
        SpecialEffectType specialEffectType,
        List<StatsModifier> statsModifiers)
    {
        // Only the first call per effect type counts until CalAllSpecialEffects clears the
        // dictionary. An effect listed twice in SpecialEffects is therefore applied once per
        // rebuild.
        if (SpecialEffectStatsModifiers.ContainsKey(specialEffectType))
        {
            return;
        }

        // Each modifier is recorded under its effect before it is applied, so the next rebuild can
        // pass the same objects to RemoveStatsModifier. An empty list still registers the effect
        // as done.
        SpecialEffectStatsModifiers[specialEffectType] =
            new List<StatsModifier>();

        for (int i = 0; i < statsModifiers.Count; i++)
        {
            SpecialEffectStatsModifiers[specialEffectType].Add(
                statsModifiers[i]);

            ApplyStatsModifier(statsModifiers[i]);
        }

    }

    /// <summary>
    /// Talent bonus to property changes
    /// </summary>
    /// <param name="modifierConfigSO"> Modifiers that act on properties</param>
    /// <param name="primaryBonusPercent">Bonus percentage</param>
    public void AddTalentStats(
        StatsModifierConfigSO modifierConfigSO,
        float primaryBonusPercent = 0)
    {
        // Only Increase modifiers on Strength, Dexterity or Intelligence are scaled. With
        // primaryBonusPercent 20, a +10 Strength becomes 10 × 1.2 = 12. A zero or negative percent
        // leaves the entry as built.
        StatsEntry statsEntry = new(modifierConfigSO);

        if (primaryBonusPercent > 0)
        {
            foreach (StatsModifier modifier in statsEntry.StatsModifiers)
            {
                if (modifier.ModifierType == ModifierType.Increase)
                {
                    if (modifier.AttributeType == StatsType.Strength ||
                        modifier.AttributeType == StatsType.Dexterity ||
                        modifier.AttributeType == StatsType.Intelligence)
                    {
                        modifier.Value *= (1 + primaryBonusPercent * 0.01f);
                    }
                }
            }
        }
        // The scaled values live only in this entry object, so undoing the talent means passing
        // this same entry to RemoveEffect.
        TalentStatsEntries.Add(statsEntry);

        // ApplyEffect also files the entry's special effect and any conditional modifiers, besides
        // applying the unconditional ones.
        ApplyEffect(statsEntry);
    }

    /// <summary>
    /// Equipment change to attribute
    /// </summary>
    /// <param name="equipment">Equipment bonus calculated</param>
    /// <param name="equipmentSlot">Equipment bars worn</param>
    public void AddEquipmentStats(Equipment equipment,
        EquipmentSlot equipmentSlot)
    {
        // The slot's list is replaced outright. Entries from an item already in the slot are
        // dropped without RemoveEffect, so their modifiers stay applied unless
        // RemoveEquipmentStats ran first. The new list must exist before ApplyEquipmentStats,
        // which appends to it.
        int index = GetEquipmentStatsEntriesIndex(equipmentSlot);

        EquipmentStatsEntries[index] =
            new List<StatsEntry>();

        // potion do not take main base attribute bonus
        if (equipmentSlot.InventoryType != InventoryType.Potion)
        {
            // Non-potion items apply their primary, prefix and suffix entries in that order. Each
            // entry is applied before the next is scaled, and each call rereads the player's bonus
            // stats. An entry that raises, say, ArmorFromEquipment_Percent therefore changes how
            // the later entries on the same item are scaled.
            ApplyEquipmentStats(equipment.PrimaryStats,
                equipment, equipmentSlot);
            for (int i = 0; i < equipment.PrefixStats.Count; i++)
            {
                ApplyEquipmentStats(equipment.PrefixStats[i],
                    equipment, equipmentSlot);
            }
            for (int i = 0; i < equipment.SuffixStats.Count; i++)
            {
                ApplyEquipmentStats(equipment.SuffixStats[i],
                    equipment, equipmentSlot);
            }
        }
        // ChaosStats is applied for every slot, potions included; a null entry or one with StatsID
        // -1 is skipped inside ApplyEquipmentStats.
        ApplyEquipmentStats(equipment.ChaosStats,
            equipment, equipmentSlot);
    }

    /// <summary>
    /// Application of equipment on property changes
    /// </summary>
    /// <param name="stats"></param>
    /// <param name="equipment"></param>
    /// <param name="equipmentSlot"></param>
    public void ApplyEquipmentStats(StatsEntry stats,
        Equipment equipment,
        EquipmentSlot equipmentSlot)
    {
        // If empty, then return
        if (stats == null || stats.StatsID == -1)
        {
            // StatsID -1 marks an empty entry, the same rule ApplyEffect and RemoveEffect use.
            return;
        }

        // All scaling below works through newStatsEntry. That object is what gets stored for the
        // slot and later passed to RemoveEffect, so removal takes back exactly the scaled amounts.
        StatsEntry newStatsEntry = new StatsEntry(stats);

        // Primary attribute bonus percentage value
        int primaryBonusPercent = GetStatsValue(
            StatsType.EquipmentPrimaryStats_Percent) +
            GameCore.Interface.GetSystem<CareerTalentSystem>()
            .EquipmentBonus(equipment, stats);
        // Resonance adds a flat 10 points to the percent when the item carries at least two
        // different primaries anywhere on it. For example, 15 from stats and talents becomes 25.
        if (SpecialEffects.Contains(SpecialEffectType.OmniarchEquipmentResonance) && HasMultiplePrimaryStats(equipment))
        {
            primaryBonusPercent += 10;
        }
        
        // Primaries are scaled whatever their modifier type, unlike AddTalentStats, which scales
        // only Increase. Strength 20 with a primaryBonusPercent of 25 becomes 20 × 1.25 = 25.
        for (int i = 0; i < newStatsEntry.StatsModifiers.Count; i++)
        {
            // Primary attribute bonus
            if (newStatsEntry.StatsModifiers[i].AttributeType ==
                StatsType.Strength ||
                newStatsEntry.StatsModifiers[i].AttributeType ==
                StatsType.Dexterity ||
                newStatsEntry.StatsModifiers[i].AttributeType ==
                StatsType.Intelligence)
            {
                newStatsEntry.StatsModifiers[i].Value *=
                    (1 + primaryBonusPercent * 0.01f);
            }
            // defense bonus
            if (newStatsEntry.StatsModifiers[i].AttributeType ==
                StatsType.Armor)
            {
                // Armor and MaxShield from any slot take the general equipment percent here. The
                // slot-specific percents below multiply on top, so the two compound.
                newStatsEntry.StatsModifiers[i].Value *=
                    (1 + GetStatsValue(
                        StatsType.ArmorFromEquipment_Percent) * 0.01f);
            }
            // Max shield bonus
            if (newStatsEntry.StatsModifiers[i].AttributeType ==
                StatsType.MaxShield)
            {
                newStatsEntry.StatsModifiers[i].Value *=
                    (1 + GetStatsValue(
                        StatsType.ShieldFromEquipment_Percent) * 0.01f);
            }
        }

        // Weapon type bonus
        if (equipment.EquipmentType <= EquipmentType.Weapon_Staff)
        {
            for(int i = 0; i < newStatsEntry.StatsModifiers.Count; i ++)
            {
                // Hit stun bonus
                if (newStatsEntry.StatsModifiers[i].AttributeType == 
                    StatsType.StunRateEnhance_Percent)
                {
                    if (GetStatsValue(StatsType.StunRateFromWeapon_Percent) != 0)
                    {
                        newStatsEntry.StatsModifiers[i].Value *=
                            (1 + GetStatsValue(
                                StatsType.StunRateFromWeapon_Percent) * 0.01f);
                    }
                }
                // Greatsword Attack Force Bonus
                else if(equipment.EquipmentType == 
                    EquipmentType.Weapon_GiantSword && 
                    newStatsEntry.StatsModifiers[i].AttributeType ==
                    StatsType.AttackPower)
                {
                    // Only Weapon_GiantSword attack power is boosted. Because this is an else-if
                    // after the stun check, a modifier can take at most one of the two bonuses.
                    if (GetStatsValue(StatsType.APFromTHSword_Percent) != 0)
                    {
                        newStatsEntry.StatsModifiers[i].Value *=
                            (1 + GetStatsValue(
                                StatsType.APFromTHSword_Percent) * 0.01f);
                    }
                }
            }
        }

        // OffHand types bonus
        // Magic offhand bonus to Max Shield
        if (equipment.EquipmentType == EquipmentType.Offhand_Magic)
        {
            // Magic offhand MaxShield compounds with the ShieldFromEquipment_Percent applied
            // earlier. For example, 40 shield with 10% and then 50% becomes 40 × 1.1 × 1.5 = 66.
            for(int i = 0; i < newStatsEntry.StatsModifiers.Count; i ++)
            {
                if (newStatsEntry.StatsModifiers[i].AttributeType ==
                    StatsType.MaxShield)
                {
                    if (GetStatsValue(
                        StatsType.ShieldFromOffHandGem_Percent) != 0)
                    {
                        newStatsEntry.StatsModifiers[i].Value *=
                            (1 + GetStatsValue(
                                StatsType.ShieldFromOffHandGem_Percent)
                            * 0.01f);
                    }
                }
            }
        }
        // quiver bonus to all its stats
        if (equipment.EquipmentType == EquipmentType.Offhand_Quiver)
        {
            // The quiver percent scales every modifier on the entry, including primaries and armor
            // already scaled above.
            for (int i = 0; i < newStatsEntry.StatsModifiers.Count; i++)
            {
                if (GetStatsValue(StatsType.StatsFromQuiver_Percent) != 0)
                {
                    newStatsEntry.StatsModifiers[i].Value *=
                        (1 + GetStatsValue(
                            StatsType.StatsFromQuiver_Percent) * 0.01f);
                }
            }
        }
        // Shield Bonus on Block Rate, Max Shield, Armor
        if (equipment.EquipmentType == EquipmentType.Offhand_Shield)
        {
            for (int i = 0; i < newStatsEntry.StatsModifiers.Count; i++)
            {
                // Shield percents add up before a single multiply. Armor 100 after a 10%
                // ArmorFromEquipment is 110; with ArmorFromShield 30 and StatsFromShield 20 it
                // becomes 110 × 1.5 = 165. StatsFromShield_Percent reaches every modifier on the
                // shield, while the others reach only their own stat.
                int extraPercent = 0;

                if (newStatsEntry.StatsModifiers[i].AttributeType ==
                    StatsType.BlockRate_Percent)
                {
                    if (GetStatsValue(
                        StatsType.BlockRateFromShield_Percent) != 0)
                    {
                        extraPercent +=
                            (int)GetStatsValue(
                                StatsType.BlockRateFromShield_Percent);
                        
                    }
                }

                if (newStatsEntry.StatsModifiers[i].AttributeType ==
                    StatsType.Armor)
                {
                    if (GetStatsValue(StatsType.ArmorFromShield_Percent) != 0)
                    {
                        extraPercent +=
                            (int)GetStatsValue(
                                StatsType.ArmorFromShield_Percent);
                        
                    }
                }

                if (GetStatsValue(StatsType.StatsFromShield_Percent) != 0)
                {
                    extraPercent +=
                        (int)GetStatsValue(StatsType.StatsFromShield_Percent);
                    
                }

                if (newStatsEntry.StatsModifiers[i].AttributeType ==
                    StatsType.MaxShield)
                {
                    if (GetStatsValue(
                        StatsType.MaxShieldFromShield_Percent) != 0)
                    {
                        extraPercent +=
                            (int)GetStatsValue(
                                StatsType.MaxShieldFromShield_Percent);
                        
                    }
                }

                newStatsEntry.StatsModifiers[i].Value *=
                    (1 + extraPercent * 0.01f);
            }
        }

        // Armor piece special effects
        if (equipment.EquipmentType == EquipmentType.Helmet)
        {
            // Each Increase MaxShield modifier, already scaled by ShieldFromEquipment_Percent,
            // gets a matching Armor modifier appended. The loop reads Count on every pass, so it
            // later reaches that appended Armor and ArmorFormHelmet_Percent scales it too, though
            // ArmorFromEquipment_Percent does not.
            for (int i = 0; i < newStatsEntry.StatsModifiers.Count; i++)
            {
                if (newStatsEntry.StatsModifiers[i].AttributeType ==
                    StatsType.Armor)
                {
                    if (GetStatsValue(
                        StatsType.ArmorFormHelmet_Percent) != 0)
                    {
                        newStatsEntry.StatsModifiers[i].Value *=
                            (1 + GetStatsValue(
                                StatsType.ArmorFormHelmet_Percent)
                            * 0.01f);
                    }
                }

                // Helmet Shield 
                if (newStatsEntry.StatsModifiers[i].AttributeType ==
                    StatsType.MaxShield &&
                    newStatsEntry.StatsModifiers[i].ModifierType ==
                    ModifierType.Increase &&
                    SpecialEffects.Contains(
                        SpecialEffectType.HelmetShieldToArmor))
                {
                    newStatsEntry.StatsModifiers.Add(
                        new StatsModifier(StatsType.Armor,
                        newStatsEntry.StatsModifiers[i].Value,
                        ModifierType.Increase,
                        StatsConditionType.None));
                }
            }
        }

        if (equipment.EquipmentType == EquipmentType.Chest)
        {
            // Each Increase Armor modifier adds a MaxShield modifier worth twice its already
            // scaled value, and the original armor stays. The appended MaxShield matches no check
            // in this loop, so it is not scaled again.
            for (int i = 0; i < newStatsEntry.StatsModifiers.Count; i++)
            {
                if (newStatsEntry.StatsModifiers[i].AttributeType ==
                    StatsType.Armor &&
                    newStatsEntry.StatsModifiers[i].ModifierType ==
                    ModifierType.Increase &&
                    SpecialEffects.Contains(
                        SpecialEffectType.ChestArmorToShield))
                {
                    newStatsEntry.StatsModifiers.Add(
                        new StatsModifier(StatsType.MaxShield,
                        newStatsEntry.StatsModifiers[i].Value * 2, // Chest armor is converted to twice as much shield
                        ModifierType.Increase,
                        StatsConditionType.None));
                }
            }
        }

        if (equipment.EquipmentType == EquipmentType.Gloves)
        {
            // This is the helmet conversion at one to one, with no further scaling: the appended
            // Armor modifier fails this loop's MaxShield test.
            for (int i = 0; i < newStatsEntry.StatsModifiers.Count; i++)
            {
                if (newStatsEntry.StatsModifiers[i].AttributeType ==
                    StatsType.MaxShield &&
                    newStatsEntry.StatsModifiers[i].ModifierType ==
                    ModifierType.Increase &&
                        SpecialEffects.Contains(
                            SpecialEffectType.GlovesShieldToArmor))
                {
                    newStatsEntry.StatsModifiers.Add(
                        new StatsModifier(StatsType.Armor,
                        newStatsEntry.StatsModifiers[i].Value,
                        ModifierType.Increase,
                        StatsConditionType.None));
                }
            }
        }
        // Ring bonus applies to every stat on the ring except itself
        if (equipment.EquipmentType == EquipmentType.Ring)
        {
            // With StatsFromRing_Percent at 20, a +10 Dexterity line becomes 12 on top of any
            // primary bonus. A StatsFromRing_Percent line on the ring itself stays as it is.
            for (int i = 0; i < newStatsEntry.StatsModifiers.Count; i++)
            {
                if (newStatsEntry.StatsModifiers[i].AttributeType !=
                    StatsType.StatsFromRing_Percent)
                {
                    if (GetStatsValue(
                        StatsType.StatsFromRing_Percent) != 0)
                    {
                        newStatsEntry.StatsModifiers[i].Value *=
                            (1 + GetStatsValue(
                                StatsType.StatsFromRing_Percent)
                            * 0.01f);
                    }
                }
            }
        }

        // When the evaluation is determined, the appropriate attributes 
        // are put in
        EquipmentStatsEntries[GetEquipmentStatsEntriesIndex(
            equipmentSlot)].Add(newStatsEntry);
        // The entry is stored before it is applied. An entry whose modifiers are all conditional
        // still lands in the slot list, so removal can clear its ConditionStatsDict entries.
        ApplyEffect(newStatsEntry);
    }
    /// <summary>
    /// Counts distinct primaries across all four sources of unscaled entries, ignoring modifier
    /// type. Two Strength lines and one Dexterity line give 2 and return true; three Strength lines
    /// give 1 and return false. Null entries are skipped.
    /// </summary>
    private static bool HasMultiplePrimaryStats(
        Equipment equipment)   // If there is more than one basic attribute on the equipped equipment (the same attribute is calculated only once)
    {
        var attributes = new HashSet<StatsType>();

        void CheckEntry(StatsEntry entry)
        {
            if (entry == null) return;

            foreach (var modifier in entry.StatsModifiers)
            {
                if (modifier.AttributeType == StatsType.Strength ||
                    modifier.AttributeType == StatsType.Dexterity ||
                    modifier.AttributeType == StatsType.Intelligence)
                {
                    attributes.Add(modifier.AttributeType);
                }
            }
        }

        CheckEntry(equipment.PrimaryStats);
        foreach (var prefix in equipment.PrefixStats) CheckEntry(prefix);
        foreach (var suffix in equipment.SuffixStats) CheckEntry(suffix);
        CheckEntry(equipment.ChaosStats);
        return attributes.Count >= 2;
    }

    /// <summary>
    /// Remove the bonus to attributes 
    /// </summary>
    /// <param name="equipmentSlot">Locations that need to be removed</param>
    public void RemoveEquipmentStats(EquipmentSlot equipmentSlot)
    {
        // A null slot means nothing is applied there, so the call does nothing. After every stored
        // entry is removed the slot goes back to null, so a second call also does nothing.
        int index = GetEquipmentStatsEntriesIndex(equipmentSlot);
        if (EquipmentStatsEntries[index] == null)
        {
            return;
        }

        for (int i = 0; i < EquipmentStatsEntries[index].Count; i++)
        {
            StatsEntry statsEntry = EquipmentStatsEntries[index][i];
            RemoveEffect(statsEntry);
        }

        EquipmentStatsEntries[index] = null;
    }

    /// <summary>
    /// Potion slot 1 maps to 13 + 1 = 14, the last index of the 15-element array. Every other
    /// inventory type uses SlotIdx directly, so an ordinary SlotIdx of 13 or 14 would share an
    /// index with a potion slot.
    /// </summary>
    public int GetEquipmentStatsEntriesIndex(EquipmentSlot equipmentSlot)
    {
        int index = equipmentSlot.SlotIdx; 
        if (equipmentSlot.InventoryType == InventoryType.Potion)
        {
            index = 13 + equipmentSlot.SlotIdx;
        }

        return index;
    }
    /// <summary>
    /// Action to add various bonuses (excluding weapon special effects)
    /// </summary>
    /// <param name="statsEntry"></param>
    public void ApplyEffect(StatsEntry statsEntry)
    {
        // if it is empty return
        if (statsEntry == null || statsEntry.StatsID == -1)
        {
            return;
        }

        if (statsEntry.SpecialEffect != SpecialEffectType.None)
        {
            // Inserting at the priority position keeps SpecialEffects sorted by
            // SpeicalEffectPriority. GetSpecialEffectIndex returns at most Count, so the else
            // branch is the append case. The same effect can appear once per entry that grants it.
            if (GetSpecialEffectIndex(statsEntry.SpecialEffect) < SpecialEffects.Count)
            {
                SpecialEffects.Insert(GetSpecialEffectIndex(statsEntry.SpecialEffect), statsEntry.SpecialEffect);
            }
            else
            {
                SpecialEffects.Add(statsEntry.SpecialEffect);
            }
        }

        for (int i = 0; i < statsEntry.StatsModifiers.Count; i++)
        {
            StatsModifier statsModifier = statsEntry.StatsModifiers[i];
            // Unconditional modifiers change the stats now. Conditional ones are only filed in
            // ConditionStatsDict by condition type, and ThisEquipment ones are neither applied nor
            // filed.
            if (statsModifier.StatsConditionType == StatsConditionType.None)
            {
                ApplyStatsModifier(statsModifier);
            }
            else
            {
                if(statsModifier.StatsConditionType == StatsConditionType.ThisEquipment)
                {
                    continue;
                }
                // Need to evaluate conditions of special effects
                if (!ConditionStatsDict.ContainsKey(
                    statsModifier.StatsConditionType))
                {
                    ConditionStatsDict.Add(
                        statsModifier.StatsConditionType,
                        new List<StatsModifier>());
                }
                // The Contains check keeps a modifier from being filed twice under one condition
                // when the same entry is applied again.
                if (!ConditionStatsDict[
                    statsModifier.StatsConditionType].Contains(statsModifier))
                {
                    ConditionStatsDict[
                        statsModifier.StatsConditionType].Add(statsModifier);
                }   
            }
        }
    }

    /// <summary>
    /// Returns the first position whose effect ranks the same as or lower than the new one, so an
    /// equal effect goes before existing copies. With [StrIgnite, HpToAttack], DexToAtkSpd ranks 1:
    /// it fails against StrIgnite at 0 and is placed at 1, ahead of HpToAttack at 8. An unlisted
    /// effect ranks -1 and goes to the front, while a listed effect moves past any unlisted ones.
    /// </summary>
    public int GetSpecialEffectIndex(SpecialEffectType specialEffectType)
    {
        if (SpecialEffects.Count == 0)
        {
            return 0;
        }

        for (int i = 0; i < SpecialEffects.Count; i++)
        {
            if (SpeicalEffectPriority.IndexOf(specialEffectType) <= SpeicalEffectPriority.IndexOf(SpecialEffects[i]))
            {
                return i;
            }
        }

        return SpecialEffects.Count;
    }
    /// <summary>
    /// Method to remove various bonuses (excluding weapon special effects)
    /// </summary>
    /// <param name="statsEntry"></param>
    public void RemoveEffect(StatsEntry statsEntry)
    {
        // if it is empty return
        if (statsEntry == null || statsEntry.StatsID == -1)
        {
            return;
        }

        if (statsEntry.SpecialEffect != SpecialEffectType.None)
        {
            // List.Remove drops only the first occurrence, matching ApplyEffect's one insert per
            // entry. The modifiers that effect produced in the last rebuild stay applied until
            // CalAllSpecialEffects runs again.
            SpecialEffects.Remove(statsEntry.SpecialEffect);
        }


        for (int i = 0; i < statsEntry.StatsModifiers.Count; i++)
        {
            StatsModifier statsModifier = statsEntry.StatsModifiers[i];
            if (statsModifier.StatsConditionType == StatsConditionType.None)
            {
                RemoveStatsModifier(statsModifier);
            }
            else
            {
                // Evaluate the conditions for special effects and remove them
                if (ConditionStatsDict.ContainsKey(
                    statsModifier.StatsConditionType))
                {
                    ConditionStatsDict[
                        statsModifier.StatsConditionType].Remove(statsModifier);
                }
            }
        }
    }

    /// <summary>
    /// Weapon attribute specials calculation
    /// </summary>
    public void CalAllSpecialEffects(bool isNoWeapon)
    {
        // Rebuilds every special effect from scratch. StrNoHp wins over StrHp because it is
        // checked second. With Strength 20, the MaxHP base is 90 normally, 110 with StrHp and 50
        // with StrNoHp.
        SwapLifeAndShield = false;
        int strhp = 2;
        if (SpecialEffects.Contains(SpecialEffectType.StrHp))
        {
            strhp = 3;
        }
        if (SpecialEffects.Contains(SpecialEffectType.StrNoHp))
        {
            strhp = 0;
        }
        // The bases are refreshed before the effects run, because several effects below read
        // MaxHP, MaxMP or Accuracy.
        GetResourceStat(StatsType.MaxHP).BaseValue =
            50 + strhp * GetStatsValue(StatsType.Strength);
        GetStat(StatsType.Accuracy).BaseValue =
           2 * GetStat(StatsType.Dexterity).ModifiedValue;
        GetResourceStat(StatsType.MaxMP).BaseValue =
            10 + 2 * GetStat(StatsType.Intelligence).ModifiedValue;
        // Remove the previous special effect modifiers before recalculating
        foreach (List<StatsModifier> key in SpecialEffectStatsModifiers.Values)
        {
            // Old effect modifiers are removed and the dictionary is cleared. Without this,
            // CalSpecialEffects would skip every effect already recorded and the old amounts would
            // stay applied beside the new ones.
            for (int i = 0; i < key.Count; i++)
            {
                RemoveStatsModifier(key[i]);
            }
        }

        SpecialEffectStatsModifiers.Clear();

        // Walks SpecialEffects in priority order, applying each effect's modifiers before the next
        // effect is computed. ArmorThorn therefore reads Armor after CantDodgeToArmor,
        // GainArmorBaseOnMp and DodgeArmorMax have added theirs. The three balance effects are
        // left to ApplyOmniarchBalance.
        for (int i = 0; i < SpecialEffects.Count; i++)
        {
            if (SpecialEffects[i] == SpecialEffectType.OmniarchMinorBalance || 
                SpecialEffects[i] == SpecialEffectType.OmniarchBalance || 
                SpecialEffects[i] == SpecialEffectType.PolymathBalance)
            {
                continue;
            }
            CalSpecialEffects(
                SpecialEffects[i], GetSpecialEffectModifiers(
                    SpecialEffects[i], isNoWeapon));
        }
        // Balance runs after all the other effects so it sees their primary changes, then the
        // CareerTalentSystem balance runs. The bases are recomputed once more from the primaries
        // as they stand after both.
        ApplyOmniarchBalance();
        GameCore.Interface.GetSystem<CareerTalentSystem>().Balance(this);
        GetResourceStat(StatsType.MaxHP).BaseValue =
            50 + strhp * GetStatsValue(StatsType.Strength);
        GetStat(StatsType.Accuracy).BaseValue =
           2 * GetStatsValue(StatsType.Dexterity);
        GetResourceStat(StatsType.MaxMP).BaseValue =
            10 + 2 * GetStatsValue(StatsType.Intelligence);
        // Cleared at the start and set only here, after the rebuild, from whether SwapLifeShield
        // is present.
        SwapLifeAndShield = SpecialEffects.Contains(SpecialEffectType.SwapLifeShield);
    }

    /// <summary>
    /// Tops up the lower primaries from the highest. OmniarchBalance gives each of the two lower
    /// ones 30% of the highest, or 15% when those two are equal. PolymathBalance gives 10% when
    /// OmniarchBalance is absent. OmniarchMinorBalance adds 5% to the lowest. With Strength 100,
    /// Dexterity 60 and Intelligence 40 plus OmniarchBalance and OmniarchMinorBalance, Dexterity
    /// gains 30 and Intelligence 30 + 5 = 35.
    /// </summary>
    private void ApplyOmniarchBalance()
    {
        bool hasMinorBalance =
            SpecialEffects.Contains(SpecialEffectType.OmniarchMinorBalance);
        bool hasBalance =
            SpecialEffects.Contains(SpecialEffectType.OmniarchBalance);
        bool hasPolymathBalance =
            SpecialEffects.Contains(SpecialEffectType.PolymathBalance);
        if (!hasMinorBalance && !hasBalance && !hasPolymathBalance)
        {
            return;
        }

        StatsType[] mainAttributes = {
            StatsType.Strength,
            StatsType.Dexterity,
            StatsType.Intelligence
        };
        int[] values = {
            GetStatsValue(mainAttributes[0]),
            GetStatsValue(mainAttributes[1]),
            GetStatsValue(mainAttributes[2]),
        };

        int[] order = { 0, 1, 2 };
        // Sorts the indices by descending value. Array.Sort is not stable, so among equal
        // primaries which one lands in which position is not fixed.
        System.Array.Sort(order, (a, b) =>
            values[b].CompareTo(values[a]));
        int highestValue = values[order[0]];
        int secondValue = values[order[1]];
        int thirdValue = values[order[2]];

        float[] bonuses = new float[3];

        if (hasBalance || hasPolymathBalance)
        {
            float percent = 0f;
            if (hasBalance)
            {
                percent = (secondValue == thirdValue ? 15f : 30f);
            }
            else if (hasPolymathBalance)
            {
                percent = 10f;
            }
            bonuses[order[1]] += highestValue * (percent / 100f);
            bonuses[order[2]] += highestValue * (percent / 100f);
        }

        if (hasMinorBalance)
        {
            bonuses[order[2]] += highestValue * 0.05f;
        }

        List<StatsModifier> modifiers = new();
        for (int i = 0; i < 3; i++)
        {
            // Zero bonuses are skipped and each bonus is rounded to a whole number, so 40 × 0.15 =
            // 6 stays 6. The list may hold fewer than three modifiers, or none when the highest is
            // 0.
            if (bonuses[i] <= 0f)
            {
                continue;
            }
            modifiers.Add(new StatsModifier(mainAttributes[i], Mathf.RoundToInt(bonuses[i]),
                ModifierType.Increase, StatsConditionType.None));
        }
        // Every balance kind is recorded under the OmniarchBalance key, even when only
        // PolymathBalance or the minor balance is present, so the next rebuild removes them
        // together. The bases are rederived because the primaries just changed.
        CalSpecialEffects(SpecialEffectType.OmniarchBalance, modifiers);
        GetResourceStat(StatsType.MaxHP).BaseValue =
            50 + (SpecialEffects.Contains(SpecialEffectType.StrNoHp) ? 0 :
            SpecialEffects.Contains(SpecialEffectType.StrHp) ? 3 : 2)
            * GetStatsValue(StatsType.Strength);
        GetStat(StatsType.Accuracy).BaseValue =
           2 * GetStatsValue(StatsType.Dexterity);
        GetResourceStat(StatsType.MaxMP).BaseValue =
            10 + 2 * GetStatsValue(StatsType.Intelligence);
    }

    /// <summary>
    /// Weapon special effects attribute changes
    /// </summary>
    /// <param name="type"></param>
    /// <param name="isNoWeapon"></param>
    /// <returns></returns>
    public List<StatsModifier> GetSpecialEffectModifiers(
        SpecialEffectType type, 
        bool isNoWeapon)
    {
        // the properties of the weapon's special effects,
        // need to be set
        List<StatsModifier> statsModifiers = new List<StatsModifier>();

        // Builds, without applying, the modifiers for one effect from current stat values.
        // GetStatsValue returns whole numbers, so the divisions below truncate. Effect types with
        // no case, such as StrHp or SwapLifeShield, return an empty list and act only as flags
        // read elsewhere in this class.
        switch (type)
        {
            // Accuracy 450 gives 450 / 200 = 2 cast speed percent; anything under 200 gives 0.
            case SpecialEffectType.AccuToCstSpd:
                statsModifiers.Add(
                    new StatsModifier(
                        StatsType.CastSpeed_Percent,
                        GetStatsValue(StatsType.Accuracy) / 200,
                        ModifierType.Increase,
                        StatsConditionType.None));
                break;
            case SpecialEffectType.StrIgnite:
                // Enhanced ignite damage
                statsModifiers.Add(
                    new StatsModifier(
                        StatsType.ExtraIgniteDmg,
                        GetStatsValue(StatsType.Strength),
                        ModifierType.Increase,
                        StatsConditionType.None));

                break;
            // Dexterity 60 gives 60 / 25 = 2 attack speed percent.
            case SpecialEffectType.DexToAtkSpd:
                // Boost attack speed for every 25 dexterity you have
                statsModifiers.Add(
                    new StatsModifier(
                        StatsType.AttackSpeed_Percent,
                        GetStatsValue(StatsType.Dexterity) / 25,
                        ModifierType.Increase,
                        StatsConditionType.None));
                break;
            // Adds the full modified Intelligence as accuracy, so Intelligence 30 gives +30.
            case SpecialEffectType.IntAcu:
                // Convert intelligence to accuracy
                statsModifiers.Add(
                    new StatsModifier(
                        StatsType.Accuracy,
                        GetStat(StatsType.Intelligence).ModifiedValue,
                        ModifierType.Increase,
                        StatsConditionType.None));

                break;
            case SpecialEffectType.TerrainClickDmg:
                // Click Damage to Terrain Damage
                statsModifiers.Add(
                    new StatsModifier(
                        StatsType.TerrainDmg_Percent,
                        GetStatsValue(StatsType.ClickDmg_Percent),
                        ModifierType.Increase,
                        StatsConditionType.None));
                break;
            case SpecialEffectType.FrostBiteAtk:
                // Ice attack to increase attack by 1 for every 5% ice damage
                statsModifiers.Add(
                    new StatsModifier(
                        StatsType.AttackPower,
                        GetStatsValue(StatsType.IceDmg_Percent) / 5,
                        ModifierType.Increase,
                        StatsConditionType.None));
                break;
            // MaxMP 350 gives 350 / 100 = 3, times 2 = 6 percent. Below 100 MaxMP it gives 0.
            case SpecialEffectType.MpMagicDmg:
                // 2% additional magic damage for every 100 max MP
                statsModifiers.Add(
                    new StatsModifier(
                        StatsType.MagicDmg_Percent,
                        MaxMP.ToIntClamped() / 100 * 2,
                        ModifierType.Increase,
                        StatsConditionType.None));
                break;
            // MaxHP 250 gives 250 / 100 = 2 fire damage percent.
            case SpecialEffectType.HpFireDmg:
                // 1% additional fire damage for every 100 max health
                statsModifiers.Add(
                    new StatsModifier(
                        StatsType.FireDmg_Percent,
                        MaxHP.ToIntClamped() / 100,
                        ModifierType.Increase,
                        StatsConditionType.None));
                break;
            case SpecialEffectType.CantDodgeToArmor:
                // Converts dodge to defence
                statsModifiers.Add(
                    new StatsModifier(
                        StatsType.Armor,
                        GetStatsValue(StatsType.DodgeValue),
                        ModifierType.Increase,
                        StatsConditionType.None));
                break;
            case SpecialEffectType.StrMagicDmg:
                // 1% additional magic damage for every 10 strength
                statsModifiers.Add(
                    new StatsModifier(
                        StatsType.MagicDmg_Percent,
                        GetStatsValue(StatsType.Strength) / 10,
                        ModifierType.Increase,
                        StatsConditionType.None));
                break;
            case SpecialEffectType.StrHpRegen:
                // HP regen percent for every 100 strength
                statsModifiers.Add(
                    new StatsModifier(
                        StatsType.HpRegenPercentPerSec,
                        GetStatsValue(StatsType.Strength) / 100,
                        ModifierType.Increase,
                        StatsConditionType.None));
                break;
            case SpecialEffectType.ThunderAccuracy:
                // Lightning boost damage converted to hit
                statsModifiers.Add(
                    new StatsModifier(
                        StatsType.Accuracy,
                        GetStatsValue(StatsType.ThunderDmg_Percent),
                        ModifierType.Increase,
                        StatsConditionType.None));
                break;
            // A Multiply modifier holding a fraction: MaxHP 1200 gives 1200 / 500 = 2, then 0.02.
            case SpecialEffectType.HpToAttack:
                // 1% more attack power for every 500 max health
                statsModifiers.Add(
                    new StatsModifier(
                        StatsType.AttackPower,
                        (MaxHP.ToIntClamped() / 500) * 0.01f,
                        ModifierType.Multiply,
                        StatsConditionType.None));
                break;
            // With a weapon the list stays empty, but CalSpecialEffects still records the effect.
            // Unarmed, Dodge 100, MaxShield 75 and Armor 52 give +5 attack speed, +3 cast speed
            // and +10 attack power.
            case SpecialEffectType.NoWeaponReq:
                // calculation when unarmed
                if (isNoWeapon)
                {
                    statsModifiers.Add(
                    new StatsModifier(
                        StatsType.AttackSpeed_Percent,
                        GetStatsValue(StatsType.DodgeValue) / 20,
                        ModifierType.Increase,
                        StatsConditionType.None));
                    statsModifiers.Add(
                    new StatsModifier(
                        StatsType.CastSpeed_Percent,
                        MaxShield.ToIntClamped() / 25,
                        ModifierType.Increase,
                        StatsConditionType.None));
                    statsModifiers.Add(
                    new StatsModifier(
                        StatsType.AttackPower,
                        GetStatsValue(StatsType.Armor) / 5,
                        ModifierType.Increase,
                        StatsConditionType.None));
                }
                break;
            // Block rate moves one to one into life steal, so BlockRate_Percent 25 gives +25.
            case SpecialEffectType.NoBlock:
                // block converted to life steal
                statsModifiers.Add(
                    new StatsModifier(
                        StatsType.LifeSteal_Percent,
                        GetStatsValue(StatsType.BlockRate_Percent),
                        ModifierType.Increase,
                        StatsConditionType.None));
                break;
            // Equal Dodge and Armor add nothing. Dodge 100 over Armor 50 gives Dodge +ceil(50 ×
            // 0.4) = +20. Armor 100 over Dodge 30 gives Armor +ceil(7.5) = +8.
            case SpecialEffectType.DodgeArmorMax:
                // The larger of evasion and defence gains 40% of armor or 25% of dodge from the lesser one
                if (GetStatsValue(StatsType.DodgeValue) >
                    GetStatsValue(StatsType.Armor))
                {
                    statsModifiers.Add(
                    new StatsModifier(
                        StatsType.DodgeValue,
                        Mathf.CeilToInt(GetStatsValue(
                            StatsType.Armor) * 0.4f),
                        ModifierType.Increase,
                        StatsConditionType.None));
                }
                else if (GetStatsValue(StatsType.Armor) >
                    GetStatsValue(StatsType.DodgeValue))
                {
                    statsModifiers.Add(
                    new StatsModifier(
                        StatsType.Armor,
                        Mathf.CeilToInt(GetStatsValue(
                            StatsType.DodgeValue) * 0.25f),
                        ModifierType.Increase,
                        StatsConditionType.None));
                }
                break;
            case SpecialEffectType.HpToCritDmg:
                // 1% critical damage for every 100 max health
                statsModifiers.Add(
                    new StatsModifier(
                        StatsType.CriticalDmg_Percent,
                        MaxHP.ToIntClamped()/100,
                        ModifierType.Increase,
                        StatsConditionType.None));
                break;
            // Half of MaxMP becomes armor, so MaxMP 80 gives 40.
            case SpecialEffectType.GainArmorBaseOnMp:
                // Half of max MP as armor
                statsModifiers.Add(
                    new StatsModifier(
                        StatsType.Armor,
                        (MaxMP * (SuperNumber)0.5f).ToIntClamped(),
                        ModifierType.Increase,
                        StatsConditionType.None));
                break;
            // Accuracy 250 gives 250 / 100 = 2, then 0.02 as a MultiplySeperate modifier.
            case SpecialEffectType.AccuIncProj:
                // Accuracy will enhance projectiles
                statsModifiers.Add(
                    new StatsModifier(
                        StatsType.ProjectileDmg_Percent,
                        (GetStatsValue(StatsType.Accuracy) / 100) * 0.01f,
                        ModifierType.MultiplySeperate,
                        StatsConditionType.None));
                break;
            case SpecialEffectType.StrToProjDmg:
                // Strength against projectiles
                statsModifiers.Add(
                    new StatsModifier(
                        StatsType.ProjectileDmg_Percent,
                        GetStatsValue(StatsType.Strength) / 5,
                        ModifierType.Increase,
                        StatsConditionType.None));
                break;
            case SpecialEffectType.StrPhyDmg:
                // Strength vs. physical damage
                statsModifiers.Add(
                    new StatsModifier(
                        StatsType.PhysicalDmg_Percent,
                        GetStatsValue(StatsType.Strength) / 15,
                        ModifierType.Increase,
                        StatsConditionType.None));
                break;
            case SpecialEffectType.StrExtraClick:
                // 1 extra click attack per 1 strength
                statsModifiers.Add(
                    new StatsModifier(
                        StatsType.ExtraClickAtk,
                        GetStatsValue(StatsType.Strength),
                        ModifierType.Increase,
                        StatsConditionType.None));
                break;
            // Each SoulPoint gives 2 magic damage percent, so 7 points give 14.
            case SpecialEffectType.SoulMag:
                // 2% extra magic damage per 1 soul point
                statsModifiers.Add(
                    new StatsModifier(
                        StatsType.MagicDmg_Percent,
                        GetStatsValue(StatsType.SoulPoint)*2,
                        ModifierType.Increase,
                        StatsConditionType.None));
                break;
            // Strength 25 gives 25 / 10 = 2, times 8 = 16. The integer division comes first, so 19
            // Strength still gives only 8.
            case SpecialEffectType.StrToAp:
                // Strength vs. attack power for every 10 points of strength
                statsModifiers.Add(
                    new StatsModifier(
                        StatsType.AttackPower,
                        GetStatsValue(StatsType.Strength) / 10 * 8,
                        ModifierType.Increase,
                        StatsConditionType.None));
                break;
            // Dexterity 37 gives 37 / 10 = 3, times 2 = 6.
            case SpecialEffectType.DexToAts:
                // Dexterity vs. attack speed for every 10 points of dexterity
                statsModifiers.Add(
                    new StatsModifier(
                        StatsType.AttackSpeed_Percent,
                        GetStatsValue(StatsType.Dexterity) / 10 * 2,
                        ModifierType.Increase,
                        StatsConditionType.None));
                break;
            // Intelligence 45 gives 45 / 10 = 4, times 3 = 12.
            case SpecialEffectType.IntToAreaRange:
                // Convert intelligence into area effects
                statsModifiers.Add(
                    new StatsModifier(
                        StatsType.AreaEffectRange_Percent,
                        GetStatsValue(StatsType.Intelligence) / 10 * 3,
                        ModifierType.Increase,
                        StatsConditionType.None));
                break;
            case SpecialEffectType.ArmorThorn:
                // defense converted to spikes
                statsModifiers.Add(
                    new StatsModifier(
                        StatsType.Thorns,
                        GetStatsValue(StatsType.Armor),
                        ModifierType.Increase,
                        StatsConditionType.None));
                break;
            // MpIncByHpAmt is not in SpeicalEffectPriority, so ApplyEffect places it ahead of
            // every listed effect. Its full MaxHP becomes extra MaxMP before MpMagicDmg and
            // GainArmorBaseOnMp read MaxMP.
            case SpecialEffectType.MpIncByHpAmt:
                statsModifiers.Add(
                    new StatsModifier(
                        StatsType.MaxMP,
                        MaxHP.ToIntClamped(),
                        ModifierType.Increase,
                        StatsConditionType.None));
                break;
        }

        return statsModifiers;
    }
    #endregion

    #region CalSoulSkillEffect

    /// <summary>
    /// Replaces the modifier only for an ID that already has an entry; an unknown ID is ignored.
    /// The old modifier is removed before the new one is stored and applied, so each ID carries one
    /// modifier.
    /// </summary>
    public void CalSoulSkillEffect(int soulEffectID,StatsModifier statsModifier)
    {
        if (SoulSkillEffectDict.ContainsKey(soulEffectID))
        {
            RemoveStatsModifier(SoulSkillEffectDict[soulEffectID]);
            SoulSkillEffectDict[soulEffectID] = statsModifier;
            ApplyStatsModifier(SoulSkillEffectDict[soulEffectID]);
        }
    }
    #endregion

    #region TransferStats
    /// <summary>
    /// Keeps at most one transfer modifier per stat type. A later call for the same type removes
    /// the earlier modifier first, while the first call for a type just stores and applies.
    /// </summary>
    public void CalTransferStats(StatsType statsType,
        StatsModifier statsModifier)
    {
        if(TransferModifiers.TryGetValue(statsType, 
            out StatsModifier statsModifier1))
        {
            RemoveStatsModifier(statsModifier1);
        }
        TransferModifiers[statsType] = statsModifier;
        ApplyStatsModifier(statsModifier);
    }
    #endregion
}
