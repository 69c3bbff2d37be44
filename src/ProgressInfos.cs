using System;

/// <summary> Selected story chapter and stage. </summary>
public struct StoryModeInfo
{
    public int CurrentStoryChapter;
    public int CurrentStoryStage;
}

/// <summary> The craft bench selection: item, material, dust and stats entry (-1 = none). </summary>
public class CraftInfo
{
    public int ItemSlotIndex = -1;
    public int CraftMaterialId = -1;
    public int CraftMaterialIndex = -1;
    public InventoryType craftMaterialInventoryType = InventoryType.Inventory;
    public int CurrentDustCurrencyID = -1;
    public int StatsEntryIndex = -1;
}

/// <summary> The egg selected in the pet shop (-1 = none). </summary>
public class PetShopInfo
{
    public int SelectedEggIndex;

    public PetShopInfo(int selectedEggIndex)
    {
        SelectedEggIndex = selectedEggIndex;
    }
}

/// <summary> The equipment chosen for the cloak to devour (-1 = none). </summary>
public class CloakInfo
{
    public int DevourEquipIndex;
}

/// <summary> A skill stone's demand on one attribute. </summary>
public struct SkillAttributeRequirement
{
    public AttributeType AttributeType;
    public int RequiredValue;
}
