/*
 * Collects incoming damage into a pool whose size grows with the adding skill's level, and reports
 * when the pool fills.
 */
using UnityEngine;

/// <summary>
/// 伤害储存类型的Buff
/// </summary>
public class DmgChargeBuffInstance:BuffInstance
{
    private int _MaxDamgePool;
    private int _CurDamage;
    public DmgChargeBuffInstance(BattleUnit caster, DmgChargeBuffSO buffSO, SkillInstance addBuffSkill = null, float duration = 0, int layer = 1) : base(caster, buffSO, addBuffSkill, duration, layer)
    {
        // Requires a non-null addBuffSkill; the ! only silences the nullable warning.
        _MaxDamgePool = buffSO.MaxDamagePool + buffSO.ExtraDamagePoolPerLevel * addBuffSkill!.RealLevel;
        _CurDamage = 0;
        BuffType = BuffType.DmgChargeBuff;
    }

    public bool CanCastDmgChargeSkill(ref SuperNumber damage)
    {
        // Pool 100 holding 70: damage 50 fills it, returns true and leaves 20 as overflow in
        // damage. Damage 20 instead is absorbed to 90, zeroed, and the call returns false.
        if ((SuperNumber)_CurDamage + damage >= _MaxDamgePool)
        {
            damage = damage+_CurDamage-(SuperNumber)_MaxDamgePool;
            _CurDamage = _MaxDamgePool;
            return true;
        }
        
        _CurDamage = Mathf.Clamp(_CurDamage + damage.ToIntClamped(), int.MinValue, int.MaxValue);
        damage = (SuperNumber)0;
        return false;
    }

    public int GetModifyValue()
    {
        return _CurDamage;
    }
}
