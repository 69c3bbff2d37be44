/*
 * Plain serializable set of base values that the UnitStats config constructor copies, field by
 * field, into the matching stats. Every field defaults to 0 and each one is written over that
 * stat's default, so a config must set the percent fields it wants kept at their usual values.
 */
using System;

[Serializable]
public class UnitStatsConfig
{
    public int MaxHP;
    public int MaxMP;
    public int MaxShield;
    /// <summary>
    /// Feeds HPRegenPerSec_TenTimes unchanged; MPRegenPerSec likewise feeds MPRegenPerSec_TenTimes.
    /// </summary>
    public int HPRegenPerSec;
    public int MPRegenPerSec;
    public int AttackPower;
    public int MagicDmg_Percent;
    public int Armor; //全局护甲
    public int DodgeValue;
    public int BlockRate_Percent;
    public int PhysicalDmg_Percent;
    public int StunResist_Percent;
    public int ControlTimeReduction_Percent;
    public int BlockDmgReduction_Percent;
    public int AttackSpeed_Percent;
    public int CastSpeed_Percent;
    public int Accuracy;
    public int CriticalRate_Percent;
    public int CriticalDmg_Percent;
    /// <summary>
    /// Feeds ThunderDmg_Percent.
    /// </summary>
    public int TunderDmg_Percent;
    public int ThunderRate_Percent;
    public int ThunderResist_Percent;
    public int ThunderDmgReduction_Percent;
    public int FireDmg_Percent;
    public int FireRate_Percent;
    public int FireResist_Percent;
    public int FireDmgReduction_Percent;
    public int IceDmg_Percent;
    public int IceRate_Percent;
    public int IceResist_Percent;
    public int IceDmgReduction_Percent;
    public int DarkDmg_Percent;
    public int DarkRate_Percent;
    public int DarkResist_Percent;
    public int DarkDmgReduction_Percent;
    public int ChaosDmg_Percent;
    public int ChaosDmgReduction_Percent;
    public int Thorns;

    public UnitStatsConfig()
    {
    }
}
