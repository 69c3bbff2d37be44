/*
 * Spawns summoned units at random empty positions. On the player side the count can grow from a
 * special effect and support gems. Each spawn takes a share of the skill's soul point cost, and
 * the spend is checked against the remaining soul points. Training dummies use a fixed position
 * and allow only one living dummy at a time. On the enemy side the base amount is spawned at no
 * cost.
 */
using QFramework;
using UnityEngine;

[System.Serializable]
public class SummonEffect : SkillEffect
{
    public int SummonAmount = 1;
    public int SummonUnitID;
    public int SummonDuration;

    public override void CastSkill(BattleUnit caster, BattleUnitDisplay targetDiaplay, SkillInstance skillInstance, int penetrateCnt = 0, int bounceCnt = 0)
    {
        BattleManageSystem battleManageSystem = this.GetSystem<BattleManageSystem>();
        bool isPlayerUnitCaster = caster.BattlePosition.DisplayType == BattleUnitDisplayType.Player;

        int amount = SummonAmount;

        // Whether the caster is on the player side decides both the extra-count rules and the soul
        // point accounting.
        if (isPlayerUnitCaster)
        {
            int cost = this.GetSystem<SkillSystem>().GetSkillCost(skillInstance, caster.UnitStats).SoulPointCost;
            if (this.GetSystem<InfoSystem>().GetPlayerStats().SpecialEffects.Contains(SpecialEffectType.AnotherBanner)
                            && this.GetSystem<SkillSystem>().IsBannerSkill(skillInstance))
                ++amount;

            if (skillInstance.ContainsSupportGem(SupportGemDB.CellDivisionSup))
                ++amount;
            if (skillInstance.ContainsSupportGem(SupportGemDB.ShortLivedLegionSup))
                ++amount;

            BattleUnitType battleType = BattleUnitType.PlayerSummon;

            // Casting the training dummy while a living dummy exists does nothing, and no cost is
            // charged.
            if (skillInstance.SkillID == SkillDB.TrainingDummy)
            {
                battleType = BattleUnitType.Dummy;
                if (this.GetModel<BattleStatsModel>().DummyUnit != null && this.GetModel<BattleStatsModel>().DummyUnit.IsAlive)
                    return;
            }

            // A dummy always goes to position 0; every other summon asks for as many empty
            // positions as the amount.
            int[] idxs = battleType == BattleUnitType.Dummy ? new int[] { 0 } : battleManageSystem.NRandomEmptyPosition(amount, isPlayerUnitCaster);

            PlayerModel playerModel = this.GetModel<PlayerModel>();

            for (int i = 0; i < idxs.Length; i++)
            {
                // The remaining cost is split over the remaining slots, so integer rounding comes
                // out even. For example, cost 10 over 3 slots gives 3, then 7/2 = 3, then 4. A
                // skipped slot keeps its share in cost for the slots after it.
                int tmpcost = cost / (idxs.Length - i);
                if (SummonUnitID == UnitDB.Shadow)
                    tmpcost = 0;
                // A slot spawns only if the soul points still unused cover its share; the used
                // amount is raised before spawning.
                if (playerModel.PlayerStats.GetStatsValue(StatsType.SoulPoint) - playerModel.UsedSoulPoint >= tmpcost)
                {
                    battleManageSystem.ModifyUsedSoulPoint(tmpcost);
                    cost -= tmpcost;
                    battleManageSystem.SpawnUnit(SummonUnitID, idxs[i], battleType, skillInstance.RealLevel, SummonDuration, caster, tmpcost, skillInstance);
                }
            }
        }
        else
        {
            int[] idxs = battleManageSystem.NRandomEmptyPosition(amount, isPlayerUnitCaster);
            for (int i = 0; i < idxs.Length; i++)
            {
                battleManageSystem.SpawnUnit(SummonUnitID, idxs[i], BattleUnitType.EnemySummon, skillInstance.RealLevel, SummonDuration, caster, 0, skillInstance);
            }
        }
    }
}
