/*
 * A skill effect that hands terrain creation to BattleManageSystem, looking the config of
 * TerrainSkillID up through SkillSystem and passing the caster and the casting skill instance
 * along.
 */
using QFramework;

/// <summary>
/// Creates the terrain skill TerrainSkillID at the target's position.
/// </summary>
[System.Serializable]
public class AddTerrainEffect : SkillEffect
{
    public int TerrainSkillID;

    public override void CastSkill(BattleUnit caster, BattleUnitDisplay targetDisplay, SkillInstance skillInstance, int penetrateCnt = 0, int bounceCnt = 0)
    {
        // The terrain is placed at the display's BattlePosition, so without a display nothing is
        // created.
        if (targetDisplay == null)
            return;
        this.GetSystem<BattleManageSystem>().GenerateTerrainEffect(caster, targetDisplay.BattlePosition,
            this.GetSystem<SkillSystem>().GetSkillConfig(TerrainSkillID), skillInstance);
    }
}
