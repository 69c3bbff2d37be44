/*
 * A skill as held by a unit. The constructors build a fresh skill or a per-cast copy,
 * SetSupportGemInventoryIdx and CopySupportGems change which gem inventory it points at, and
 * ContainsSupportGem searches that inventory. SaveUtils writes [Serializable] types field by field
 * and skips [NonSerialized] ones, so only the fields above the NonSerialized block survive a save
 * and load; the per-cast state comes back with its initializer values.
 */
using System;

/// <summary>
/// A skill as a unit holds it: id, stone level and effective level, how it is cast, its support
/// gems and cooldown. Fields marked NonSerialized are per-cast battle state.
/// </summary>
[Serializable]
public class SkillInstance
{
    /// <summary>
    /// The one slot count for both constructors and for SetSupportGemInventoryIdx.
    /// </summary>
    public const int SupportGemSlotCount = 3;

    public int SkillID;
    public int Level;
    public int RealLevel;
    public SkillType SkillType;
    public bool IsAutoRelease;
    public bool IsLocked;
    public SkillInstance AutoCastSkill;
    public Inventory SupportGems;

    [NonSerialized] public float CurrentCooldown;
    [NonSerialized] public SuperNumber ModifyVaule;
    [NonSerialized] public float ExtraDmgMultiplier = 1f;
    [NonSerialized] public SkillCost SkillCost;
    [NonSerialized] public bool ConsumedRage;
    [NonSerialized] public bool GladiatorBlockCounter;
    [NonSerialized] public bool IsOffHandAttack;
    [NonSerialized] public bool DuelistFollowUp;
    [NonSerialized] public bool IsCultivatorVolley;
    [NonSerialized] public bool EchowoodLoneTarget;
    [NonSerialized] public bool OathbreakerSacrificeApplied;
    /// <summary>
    /// The multipliers start at 1 so that a skill with no bonus leaves damage unchanged; this also
    /// holds after loading, because these fields are never saved.
    /// </summary>
    [NonSerialized] public float LightbringerCycleMultiplier = 1f;
    [NonSerialized] public CareerTalentAction CareerAction;
    [NonSerialized] public SupportGemExecution GemExecution;
    [NonSerialized] public SkillInstance OrderGemSource;
    [NonSerialized] public bool HybridShadowTriggered;
    [NonSerialized] public float HybridSpellMultiplier = 1f;
    [NonSerialized] public float HybridSingleTargetMultiplier = 1f;

    /// <summary>
    /// Used on load, so SupportGems stays null until a save fills it; ContainsSupportGem allows for
    /// that.
    /// </summary>
    public SkillInstance() { }

    public SkillInstance(int skillID, int level = 1, SkillType skillType = SkillType.None, bool isAutoRelease = false)
    {
        SkillID = skillID;
        Level = level;
        // A new skill starts with its effective level equal to its stone level.
        RealLevel = level;
        SkillType = skillType;
        IsAutoRelease = isAutoRelease;
        SupportGems = new Inventory(SupportGemSlotCount, InventoryType.SkillEquip);
    }

    /// <summary>
    /// A copy for one cast: same skill, gems (shared) and cast state.
    /// </summary>
    public SkillInstance(SkillInstance other)
    {
        SkillID = other.SkillID;
        Level = other.Level;
        RealLevel = other.RealLevel;
        SkillType = other.SkillType;
        IsAutoRelease = other.IsAutoRelease;
        IsLocked = other.IsLocked;
        AutoCastSkill = other.AutoCastSkill;
        // Inventory is a reference type, so the copy and the original share one gem inventory and
        // a gem change through either shows in both. AutoCastSkill and OrderGemSource are shared
        // the same way, while ModifyVaule and SkillCost are structs and are copied.
        SupportGems = other.SupportGems;
        CurrentCooldown = other.CurrentCooldown;
        ModifyVaule = other.ModifyVaule;
        ExtraDmgMultiplier = other.ExtraDmgMultiplier;
        SkillCost = other.SkillCost;
        ConsumedRage = other.ConsumedRage;
        GladiatorBlockCounter = other.GladiatorBlockCounter;
        IsOffHandAttack = other.IsOffHandAttack;
        DuelistFollowUp = other.DuelistFollowUp;
        IsCultivatorVolley = other.IsCultivatorVolley;
        EchowoodLoneTarget = other.EchowoodLoneTarget;
        OathbreakerSacrificeApplied = other.OathbreakerSacrificeApplied;
        LightbringerCycleMultiplier = other.LightbringerCycleMultiplier;
        CareerAction = other.CareerAction;
        GemExecution = other.GemExecution;
        OrderGemSource = other.OrderGemSource;
        HybridShadowTriggered = other.HybridShadowTriggered;
        HybridSpellMultiplier = other.HybridSpellMultiplier;
        HybridSingleTargetMultiplier = other.HybridSingleTargetMultiplier;
    }

    /// <summary>
    /// The main-hand skill keeps its gems with the equipment, other skills with their stone.
    /// </summary>
    public void SetSupportGemInventoryIdx(bool isMainHand)
    {
        // Replaces the inventory with a new, empty one. Gems held in the previous inventory are no
        // longer reachable through this instance.
        SupportGems = new Inventory(SupportGemSlotCount, isMainHand ? InventoryType.Equipment : InventoryType.SkillEquip);
    }

    public bool ContainsSupportGem(int supportGemID)
    {
        // A skill with no inventory, for example one built by the parameterless constructor,
        // simply reports no gem.
        if (SupportGems?.Slots == null)
            return false;
        foreach (InventorySlot slot in SupportGems.Slots)
        {
            // An empty slot fails the type test and is skipped rather than throwing.
            if (slot.Item is SupportGem gem && gem.SupportGemID == supportGemID)
                return true;
        }
        return false;
    }

    /// <summary>
    /// A follow-up skill acts with the gems of the skill that caused it.
    /// </summary>
    public void CopySupportGems(SkillInstance source)
    {
        // A null source leaves the current gems in place. Otherwise both skills point at the same
        // inventory object, not at a copy of it.
        if (source != null)
            SupportGems = source.SupportGems;
    }
}
