using System;

/// <summary> Item kind an idle filter rule applies to (FilterRule.ItemType). </summary>
public enum RuleItemType
{
}

/// <summary> Gear group an idle filter rule looks at. </summary>
public enum FilterRuleCategory
{
    Weapon,
}

/// <summary> Hero look parts stored in HeroSaveData.PlayerPartDict. </summary>
public enum PlayerPartType
{
    Hair,
    Eye,
    HairColor,
}

/// <summary> An item sold to the shop that can be bought back (HeroSaveData.BuybackItems). </summary>
[Serializable]
public class BuybackEntry
{
}

/// <summary> The material picked for one part of a merged egg (Egg.MergeMaterialSelections). </summary>
[Serializable]
public class PetMergeMaterialSelection
{
}
