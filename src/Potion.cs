using System;

/// <summary> A potion: gear that charges in battle and is drunk once CurrentCharge reaches ConsumeThreshold. </summary>
[Serializable]
public class Potion : Equipment
{
    public int CurrentCharge;
    public int MaxCharge;
    public int ConsumeThreshold;
    public int ChargeRecovery;
    public int ResourceRecovery;

    /// <summary> A Potion carrying the equipment's own data and the charge values of its config. </summary>
    public static Potion CopyFrom(Equipment equipment, PotionConfigSO config)
    {
        return new Potion
        {
            ItemID = equipment.ItemID,
            ItemName = equipment.ItemName,
            Price = equipment.Price,
            IsChaos = equipment.IsChaos,
            EquipmentType = equipment.EquipmentType,
            Quality = equipment.Quality,
            Tier = equipment.Tier,
            ItemLevel = equipment.ItemLevel,
            PrimaryStats = equipment.PrimaryStats,
            PrefixStats = equipment.PrefixStats,
            SuffixStats = equipment.SuffixStats,
            ChaosStats = equipment.ChaosStats,
            EquipmentSkill = equipment.EquipmentSkill,
            MaxCharge = config.MaxCharge,
            ConsumeThreshold = config.ConsumeThreshold,
            ChargeRecovery = config.ChargeRecovery,
            ResourceRecovery = config.ResourceRecovery,
        };
    }
}
