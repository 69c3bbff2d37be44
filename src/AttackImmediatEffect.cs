/*
 * Makes the unit on the target display act against its own target at once. It uses either its
 * active skill with the lowest current cooldown or its first basic attack, copied with the
 * triggering skill's auto-release flag. SupportGemExpansion.Command may replace the skill or the
 * target before BattleManageSystem casts it.
 */
using QFramework;

public class AttackImmediatEffect : SkillEffect
{
	public bool IsSkill;

	public override void CastSkill(BattleUnit caster, BattleUnitDisplay targetDiaplay, SkillInstance skillInstance, int penetrateCnt = 0, int bounceCnt = 0)
	{
		SkillInstance skillInstance2 = null;
		BattleUnit unitInstance = targetDiaplay.GetUnitInstance();
		if (unitInstance == null || !unitInstance.IsAlive || unitInstance.Target == null || !unitInstance.Target.IsAlive)
		{
			return;
		}
		if (IsSkill)
		{
			if (unitInstance.ActiveSkills.Length == 0)
			{
				return;
			}
			skillInstance2 = new SkillInstance(unitInstance.ActiveSkills[0]);
			skillInstance2.IsAutoRelease = skillInstance.IsAutoRelease;
			for (int i = 1; i < unitInstance.ActiveSkills.Length; i++)
			{
				// The strict comparison keeps the earlier skill when cooldowns tie.
				if (skillInstance2.CurrentCooldown > unitInstance.ActiveSkills[i].CurrentCooldown)
				{
					skillInstance2 = new SkillInstance(unitInstance.ActiveSkills[i]);
					skillInstance2.IsAutoRelease = skillInstance.IsAutoRelease;
				}
			}
		}
		else
		{
			skillInstance2 = new SkillInstance(unitInstance.BaseAttackSkills[0]);
			skillInstance2.IsAutoRelease = skillInstance.IsAutoRelease;
		}
		BattleUnit target = unitInstance.Target;
		skillInstance2 = SupportGemExpansion.Command(unitInstance, skillInstance, skillInstance2, ref target);
		// Command may return null or a dead target, in which case nothing is cast.
		if (skillInstance2 != null && target != null && target.IsAlive)
		{
			this.GetSystem<BattleManageSystem>().CastSkill(unitInstance, target.BattlePosition, skillInstance2);
		}
	}
}
