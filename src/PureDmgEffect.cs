/*
 * Deals configured damage to the target unit: a flat amount, plus the skill's modify value, plus a
 * percent of either the target's max or current HP. The damage is built with the listed element
 * and damage types and sent to the battle manager for settling. Environment damage has its
 * reduction applied here before settling. A dead or missing target ends the cast before anything
 * happens.
 */
using System.Collections.Generic;
using QFramework;
using UnityEngine;

public class PureDmgEffect : SkillEffect
{
    public int Damage;
    public bool IsMaxThreshold;
    public float Percent;
    public ElementDamageType[] ElementDamageTypes;
    public DamageType[] DamageTypes;
    public bool IsEnvironment;

    public override void CastSkill(BattleUnit caster, BattleUnitDisplay targetDiaplay, SkillInstance skillInstance, int penetrateCnt = 0, int bounceCnt = 0)
    {
        BattleManageSystem battleManageSystem = this.GetSystem<BattleManageSystem>();
        BuffSystem buffSystem = this.GetSystem<BuffSystem>();
        PlayerModel playerModel = this.GetModel<PlayerModel>();
        BattleUnit targetUnit = targetDiaplay.GetUnitInstance();

        if (targetUnit == null || !targetUnit.IsAlive)
            return;

        // When a player character casts Sweep while holding the SweepRage special effect, the
        // caster gives itself a rage buff. This happens before damage and even if the damage later
        // comes to nothing.
        if (battleManageSystem.IsPlayerCharacterUnit(caster) && skillInstance.SkillID == SkillDB.Sweep && playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.SweepRage))
        {
            buffSystem.AddBuff(caster,
                               caster,
                               BuffDB.RageBuff);
        }

        // IsMaxThreshold picks which HP scales Percent. For example, with Damage 100, Percent 0.1
        // and MaxHP 2000, the value is 100 + ModifyVaule + 200; using current HP at 500 instead
        // would add only 50.
        SuperNumber targetValue = IsMaxThreshold ? targetUnit.UnitStats.MaxHP : targetUnit.CurHp;
        Damage dmg = new Damage(
            elementDamageType: new HashSet<ElementDamageType>(ElementDamageTypes),
            damageTypes: DamageTypes,
            value: (SuperNumber)Damage + skillInstance.ModifyVaule + targetValue * Percent,
            isTrueDamage: false,
            isRageDependent: false
        );

        // Only environment damage has its reduction calculated here, by ref, so the adjusted value
        // is what gets settled.
        if (IsEnvironment)
            battleManageSystem.CalculateDmgReduction(targetUnit, skillInstance, ref dmg);

        this.GetSystem<BattleManageSystem>().SettleUnitDamage(caster, targetUnit, skillInstance, dmg);
    }
}
