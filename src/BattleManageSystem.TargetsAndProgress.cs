/*
 * Chooses the grid cells that a skill or follow-up hit lands on, builds stats and levels for
 * spawned units, and handles the bookkeeping after a kill. Target selection works on one side's
 * unit array. The player side is PlayerUnits, read as a 3-wide grid. Any other side is a fresh
 * 17-slot copy of EnemyUnits, read as a 4-wide grid, with the dummy at index 16. The random
 * helpers return indices into that array, and callers turn them back into BattlePosition values.
 * When an enemy dies, DealWithDeadEnemyUnit updates counters and calls IncreasePlayerEXP and, for
 * non-boss units, IncreaseBattleProgress; a full progress bar can clear the remaining enemies
 * through RemoveAllEnemy and RemoveUnit. SpawnBoss takes its level from GenerateEnemyLevel, and
 * UpdateAllBattleCountDownTimers prunes and advances the timer collections held in the battle
 * model.
 */
using QFramework;
using System.Linq;
using UnityEngine;
using System.Collections.Generic;

public partial class BattleManageSystem : AbstractSystem
{
    //根据目标数量类型获取对应的目标位置
    public List<BattlePosition> GetBattlePositionsByTargetCountType(
        BattlePosition battlePosition
        , SkillConfigSO skillConfig
        , SkillInstance skillInstance
        , int extraTargetCount
        , TargetCountType targetCountType)
    {
        // allUnits is the array for the same side as battlePosition. Every index-based pick below
        // indexes into it, so indices returned by the helpers must be mapped back through this
        // array, not through the model.
        var allUnits = GetTargetBattleUnits(battlePosition.DisplayType == BattleUnitDisplayType.Player);
        var indexs = new List<BattlePosition>();

        //校验额外附加攻击
        if (targetCountType == TargetCountType.Single
            && skillConfig.TargetType == SkillTargetType.Enemy
            && !skillConfig.NoNeedTarget
            && skillInstance.ContainsSupportGem(SupportGemDB.ExtraAttackSup)
            && !allUnits.Any(unit => unit != null && unit.IsAlive && unit.BattlePosition == battlePosition))
        {
            // reIndexs holds array indices, not positions, and has at most one entry because the
            // count passed is 1.
            var reIndexs = GetNRandomActivePositionsExcludeTarget(1, allUnits, battlePosition);

            // 如果没有可选目标，返回空列表
            if (reIndexs.Length == 0)
            {
                // No live unit is left on that side, so the caller gets an empty list instead of a
                // position with nobody in it.
                return indexs;
            }

            battlePosition = allUnits[reIndexs[0]].BattlePosition;
        }

        switch (targetCountType)
        {
            case TargetCountType.Single:
                // Single puts the aimed position first. When no retargeting happened, it is added
                // as given, without an alive check.
                indexs.Add(battlePosition);
                // The extra-attack gem adds one more random target on top of extraTargetCount. For
                // example, extraTargetCount 0 with the gem gives the aimed cell plus one other
                // live unit, two entries in all.
                if (skillInstance.ContainsSupportGem(SupportGemDB.ExtraAttackSup))
                {
                    extraTargetCount++;
                }
                // Extras exclude the aimed position, so it cannot appear twice. When too few other
                // live units remain, fewer extras come back.
                var temps = GetNRandomActivePositionsExcludeTarget(extraTargetCount, allUnits, battlePosition);
                for (var i = 0; i < temps.Length; i++)
                {
                    indexs.Add(allUnits[temps[i]].BattlePosition);
                }
                break;
            // All takes every non-null live unit on the side, including the dummy slot on the
            // enemy side.
            case TargetCountType.All:
                for (var i = 0; i < allUnits.Length; i++)
                {
                    if (allUnits[i] != null && allUnits[i].IsAlive)
                    {
                        indexs.Add(allUnits[i].BattlePosition);
                    }
                }
                break;
            case TargetCountType.Multi:
                indexs.Add(battlePosition);
                // Multi adds the config's TargetCount to extraTargetCount. For example,
                // TargetCount 2 and extra 1 give the aimed cell plus up to 3 other live units.
                extraTargetCount += skillConfig.TargetCount;
                var temps1 = GetNRandomActivePositionsExcludeTarget(extraTargetCount, allUnits, battlePosition);
                for (var i = 0; i < temps1.Length; i++)
                {
                    indexs.Add(allUnits[temps1[i]].BattlePosition);
                }
                break;
            case TargetCountType.FirstInEveryRow:
                if (battlePosition.DisplayType == BattleUnitDisplayType.Player)
                {
                    // On the player side, each offset i from 0 to 2 scans the indices i + 3j with
                    // j running from 2 down to 0 and keeps the first live unit. For example, i = 1
                    // checks 7, then 4, then 1.
                    for (var i = 0; i < 3; i++)
                    {
                        for (var j = 2; j >= 0; j--)
                        {
                            if (allUnits[i + j * 3] != null && allUnits[i + j * 3].IsAlive)
                            {
                                indexs.Add(allUnits[i + j * 3].BattlePosition);
                                break;
                            }
                        }
                    }
                }
                else
                    for (var i = 0; i < 4; i++)
                    {
                        // On other sides the width is 4 and j runs upward, so i = 1 checks 1, 5, 9
                        // and 13. This scan never reaches index 16, the dummy.
                        for (var j = 0; j < 4; j++)
                        {
                            if (allUnits[i + j * 4] != null && allUnits[i + j * 4].IsAlive)
                            {
                                indexs.Add(allUnits[i + j * 4].BattlePosition);
                                break;
                            }
                        }
                    }
                var tempPoss = new List<BattlePosition>();
                // After one unit per offset, extraTargetCount more live units that are not yet
                // picked are drawn at random. This pool spans the whole array, so it can include
                // the dummy.
                for (var i = 0; i < allUnits.Length; i++)
                {
                    if (allUnits[i] != null && allUnits[i].IsAlive && !indexs.Contains(allUnits[i].BattlePosition))
                    {
                        tempPoss.Add(allUnits[i].BattlePosition);
                    }
                }
                var posArray = this.GetUtility<Utility>().GetMultiplyRandomFromArray(extraTargetCount, tempPoss);
                for (var i = 0; i < posArray.Length; i++)
                {
                    indexs.Add(posArray[i]);
                }
                break;

            // The buff-based cases (Ignite, Thunder, Bleed, Poison) keep each live unit carrying
            // that buff and ignore the aimed position entirely.
            case TargetCountType.IgniteTarget:
                for (var i = 0; i < allUnits.Length; i++)
                {
                    if (allUnits[i] != null && allUnits[i].IsAlive && allUnits[i].UnitBuffs.HasBuff(BuffDB.Ignite))
                    {
                        indexs.Add(allUnits[i].BattlePosition);
                    }
                }
                break;
            case TargetCountType.KylinTarget:
                for (var i = 0; i < allUnits.Length; i++)
                {
                    if (allUnits[i] != null && allUnits[i].IsAlive && allUnits[i].UnitBuffs.HasBuff(BuffDB.ThunderBuff))
                    {
                        indexs.Add(allUnits[i].BattlePosition);
                    }
                }
                break;
            case TargetCountType.AllExceptSelf:
                for (var i = 0; i < allUnits.Length; i++)
                {
                    // The unit at battlePosition is compared by reference, so only that exact unit
                    // is skipped.
                    if (allUnits[i] != null && allUnits[i].IsAlive && allUnits[i] != GetUnitBaseOnBattlePosition(battlePosition))
                    {
                        indexs.Add(allUnits[i].BattlePosition);
                    }
                }
                break;
            case TargetCountType.Around:
            case TargetCountType.FrontFourWay:
                // The width is 3 on the player side and 4 on any other side, including when the
                // aim is a dummy position.
                var width = battlePosition.DisplayType == BattleUnitDisplayType.Player ? 3 : 4;
                // For FrontFourWay, the line below filters these cells to those sharing the
                // target's row index (i / width) or column index (i % width), then puts the
                // target's own index first.
                var temps2 = this.GetUtility<BattleUtils>().GetExplodeIdxs(width, battlePosition.Position, 1);
                // FrontFourWay keeps the target and the four cells beside it in its row and column.
                if (targetCountType == TargetCountType.FrontFourWay) temps2 = temps2.Where(i => i / width == battlePosition.Position / width || i % width == battlePosition.Position % width).Prepend(battlePosition.Position).ToArray();
                // Empty cells and dead units among the candidate indices are dropped, so sparse
                // formations yield fewer positions.
                for (var i = 0; i < temps2.Length; i++)
                {
                    if (allUnits[temps2[i]] != null && allUnits[temps2[i]].IsAlive)
                    {
                        indexs.Add(allUnits[temps2[i]].BattlePosition);
                    }
                }
                break;
            case TargetCountType.MultiExceptTarget:
                // MultiExceptTarget draws the same number as Multi but never includes the aimed
                // cell.
                extraTargetCount += skillConfig.TargetCount;
                var temps3 = GetNRandomActivePositionsExcludeTarget(extraTargetCount, allUnits, battlePosition);
                for (var i = 0; i < temps3.Length; i++)
                {
                    indexs.Add(allUnits[temps3[i]].BattlePosition);
                }
                break;
            case TargetCountType.BackInEveryRow:
                if (battlePosition.DisplayType == BattleUnitDisplayType.Player)
                {
                    // BackInEveryRow mirrors FirstInEveryRow. On the player side j runs upward, so
                    // i = 1 checks 1, 4, 7.
                    for (var i = 0; i < 3; i++)
                    {
                        for (var j = 0; j < 3; j++)
                        {
                            if (allUnits[i + j * 3] != null && allUnits[i + j * 3].IsAlive)
                            {
                                indexs.Add(allUnits[i + j * 3].BattlePosition);
                                break;
                            }
                        }
                    }
                }
                else
                    for (var i = 0; i < 4; i++)
                    {
                        // On other sides j runs downward, so i = 1 checks 13, 9, 5, 1.
                        for (var j = 3; j >= 0; j--)
                        {
                            if (allUnits[i + j * 4] != null && allUnits[i + j * 4].IsAlive)
                            {
                                indexs.Add(allUnits[i + j * 4].BattlePosition);
                                break;
                            }
                        }
                    }
                // As in FirstInEveryRow, extraTargetCount further live units not yet chosen are
                // drawn from the whole array.
                var tempPoses = new List<BattlePosition>();
                for (var i = 0; i < allUnits.Length; i++)
                {
                    if (allUnits[i] != null && allUnits[i].IsAlive && !indexs.Contains(allUnits[i].BattlePosition))
                    {
                        tempPoses.Add(allUnits[i].BattlePosition);
                    }
                }
                var poses = this.GetUtility<Utility>().GetMultiplyRandomFromArray(extraTargetCount, tempPoses);
                for (var i = 0; i < poses.Length; i++)
                {
                    indexs.Add(poses[i]);
                }
                break;
            case TargetCountType.Random:
                extraTargetCount += skillConfig.TargetCount;
                // Random collects the index of every live unit, the aimed one included. It then
                // draws extraTargetCount plus TargetCount of them and maps the indices to
                // positions afterwards.
                var tempInts = new List<int>();
                for (var i = 0; i < allUnits.Length; i++)
                {
                    if (allUnits[i] != null && allUnits[i].IsAlive)
                    {
                        tempInts.Add(i);
                    }
                }
                var intArray = this.GetUtility<Utility>().GetMultiplyRandomFromArray(extraTargetCount, tempInts);
                for (var i = 0; i < intArray.Length; i++)
                {
                    indexs.Add(allUnits[intArray[i]].BattlePosition);
                }
                break;
            case TargetCountType.Player:
                // Player ignores the side and the aim and returns the player unit's position.
                indexs.Add(GetPlayerUnit().BattlePosition);
                break;
            case TargetCountType.SeismicPitTarget:
                for (var i = 0; i < allUnits.Length; i++)
                {
                    // A unit qualifies when its own cell holds at least one SeismicPit terrain
                    // instance.
                    if (allUnits[i] != null && allUnits[i].IsAlive && GetTerrainInstancesOfType(allUnits[i].BattlePosition, SkillDB.SeismicPit).Length != 0)
                    {
                        indexs.Add(allUnits[i].BattlePosition);
                    }
                }
                break;
            case TargetCountType.Boss:
                for (var i = 0; i < allUnits.Length; i++)
                {
                    // Boss and Pet filter live units by UnitType alone.
                    if (allUnits[i] != null && allUnits[i].IsAlive && allUnits[i].UnitType == BattleUnitType.Boss)
                    {
                        indexs.Add(allUnits[i].BattlePosition);
                    }
                }
                break;
            case TargetCountType.Pet:
                for (var i = 0; i < allUnits.Length; i++)
                {
                    if (allUnits[i] != null && allUnits[i].IsAlive && allUnits[i].UnitType == BattleUnitType.PlayerPet)
                    {
                        indexs.Add(allUnits[i].BattlePosition);
                    }
                }
                break;
            case TargetCountType.BleedTarget:
                for (var i = 0; i < allUnits.Length; i++)
                {
                    if (allUnits[i] != null && allUnits[i].IsAlive && allUnits[i].UnitBuffs.HasBuff(BuffDB.BleedBuff))
                    {
                        indexs.Add(allUnits[i].BattlePosition);
                    }
                }
                break;
            case TargetCountType.PoisonTarget:
                for (var i = 0; i < allUnits.Length; i++)
                {
                    if (allUnits[i] != null && allUnits[i].IsAlive && allUnits[i].UnitBuffs.HasBuff(BuffDB.PoisonBuff))
                    {
                        indexs.Add(allUnits[i].BattlePosition);
                    }
                }
                break;
        }

        // A target type without a case leaves the list empty.
        return indexs;
    }

    public BattleUnit[] GetTargetBattleUnits(bool isPlayer)
    {
        if (isPlayer)
        {
            return _BattleStatsModel.PlayerUnits;
        }
        else
        {
            // Slots 0 to 15 take EnemyUnits and slot 16 takes the dummy. A new array is built on
            // each call, so writing into it does not change the model's arrays.
            var temp = new BattleUnit[17];
            _BattleStatsModel.EnemyUnits.CopyTo(temp, 0);
            temp[16] = _BattleStatsModel.DummyUnit;
            return temp;
        }
    }

    //随机获取N个有效的位置 且不是targetPosition
    public int[] GetNRandomActivePositionsExcludeTarget(int count, BattleUnit[] battleUnits, BattlePosition targetPosition)
    {
        // The list stores array indices, not BattlePosition values; callers map them back through
        // battleUnits.
        var battleUnitsPositionList = new List<int>();

        //获取不是targetPosition的有效列表
        for (var i = 0; i < battleUnits.Length; i++)
        {
            // Null slots, dead units and the unit standing on targetPosition are all left out.
            if (battleUnits[i] != null && battleUnits[i].BattlePosition != targetPosition && battleUnits[i].IsAlive)
            {
                battleUnitsPositionList.Add(i);
            }
        }

        //打乱后获取count个位置
        this.GetUtility<Utility>().ShuffleList(battleUnitsPositionList);

        // The result length is the smaller of count and the number eligible. For example, 5
        // eligible with count 3 gives 3, and with count 8 gives 5; count 0 gives an empty array.
        var result = battleUnitsPositionList.Count < count ? new int[battleUnitsPositionList.Count] : new int[count];
        for (var i = 0; i < result.Length; i++)
        {
            result[i] = battleUnitsPositionList[i];
        }

        return result;
    }

    //获取额外攻击的所有目标
    public BattleUnit[] GetExtraAttackTargets(BattlePosition targetPos, ExtraAttackType extraAttackType, int extraAttackRange)
    {
        int[] battleUnits;

        // Each helper returns grid indices for the target's side, and the loop below turns them
        // into units.
        switch (extraAttackType)
        {
            case ExtraAttackType.Sweep:
                battleUnits = GetSweepUnits(targetPos, extraAttackRange);
                break;
            case ExtraAttackType.Splash:
                battleUnits = GetSplashTarget(targetPos, extraAttackRange);
                break;
            case ExtraAttackType.Explode:
                battleUnits = GetExlpodeTargets(targetPos, extraAttackRange);
                break;
            default:
                // An unhandled attack type yields no extra targets.
                return new BattleUnit[] { };
        }

        var result = new List<BattleUnit>();
        // On the player side, indices map into PlayerUnits. On any other side, index 16 stands for
        // the dummy. Units are added without a null check, so empty cells come back as null
        // entries.
        for (var i = 0; i < battleUnits.Length; i++)
        {
            if (targetPos.DisplayType == BattleUnitDisplayType.Player)
            {
                result.Add(_BattleStatsModel.PlayerUnits[battleUnits[i]]);
            }
            else
            {
                result.Add(battleUnits[i] == 16 ? _BattleStatsModel.DummyUnit : _BattleStatsModel.EnemyUnits[battleUnits[i]]);
            }
        }

        return result.ToArray();
    }

    //获取横扫敌人
    public int[] GetSweepUnits(BattlePosition targetPos, int sweepCount)
    {
        // A sweep has no grid to spread across from the dummy position, so it returns nothing.
        if (targetPos.DisplayType == BattleUnitDisplayType.Dummy)
        {
            return new int[] { };
        }

        // The grid width is 4 for enemies and 3 for the player side.
        if (targetPos.DisplayType == BattleUnitDisplayType.Enemy)
            return this.GetUtility<BattleUtils>().GetSweepIdxs(4, targetPos.Position, sweepCount);
        else
            return this.GetUtility<BattleUtils>().GetSweepIdxs(3, targetPos.Position, sweepCount);

    }

    //获取溅射敌人
    public int[] GetSplashTarget(BattlePosition targetPosition, int splashRange, int extraSplashWidth = 0)
    {
        if (targetPosition.DisplayType == BattleUnitDisplayType.Dummy)
        {
            var list = new List<int>();
            // Inside this branch DisplayType is always Dummy, so maxRowNumber is 4 and splashRange
            // is capped at 4.
            var maxRowNumber = targetPosition.DisplayType == BattleUnitDisplayType.Player ? 2 : targetPosition.DisplayType == BattleUnitDisplayType.Enemy ? 3 : 4;
            splashRange = maxRowNumber > splashRange ? splashRange : maxRowNumber;
            // Each row i adds indices 4i to 4i+2, plus 4i+3 when extraSplashWidth is above 0. For
            // example, range 2 without extra width gives 0,1,2,4,5,6. A range of 0 or less gives
            // an empty array.
            for (var i = 0; i < splashRange; i++)
            {
                list.Add(i * 4);
                list.Add(i * 4 + 1);
                list.Add(i * 4 + 2);
                if (extraSplashWidth > 0) list.Add(i * 4 + 3);
            }
            return list.ToArray();
        }

        // On other sides the splash width is 3 plus extraSplashWidth, and the last flag is true
        // only on the enemy side.
        if (targetPosition.DisplayType == BattleUnitDisplayType.Enemy)
            return this.GetUtility<BattleUtils>().GetSplashIdxs(4, targetPosition.Position, 3 + extraSplashWidth, splashRange, true);
        else
            return this.GetUtility<BattleUtils>().GetSplashIdxs(3, targetPosition.Position, 3 + extraSplashWidth, splashRange, false);
    }

    //获取敌方爆炸敌人
    int[] GetExlpodeTargets(BattlePosition targetPosition, int explodeRange)
    {
        if (targetPosition.DisplayType == BattleUnitDisplayType.Dummy)
        {
            var list = new List<int>();
            // Here too maxRowNumber is always 4, because the branch only runs for Dummy.
            var maxRowNumber = targetPosition.DisplayType == BattleUnitDisplayType.Player ? 2 : targetPosition.DisplayType == BattleUnitDisplayType.Enemy ? 3 : 4;
            explodeRange = maxRowNumber > explodeRange ? explodeRange : maxRowNumber;
            // The first row adds 0 to 2, each later row adds all four cells, and index 3 is
            // appended last when range exceeds 1. Range 2 gives 0,1,2,4,5,6,7,3, and range 1 gives
            // 0,1,2.
            for (var i = 0; i < explodeRange; i++)
            {
                list.Add(i * 4);
                list.Add(i * 4 + 1);
                list.Add(i * 4 + 2);
                if (i > 0) list.Add(i * 4 + 3);
            }
            if (explodeRange > 1) list.Add(3);

            return list.ToArray();
        }

        if (targetPosition.DisplayType == BattleUnitDisplayType.Enemy)
        {
            var indexs = this.GetUtility<BattleUtils>().GetExplodeIdxs(4, targetPosition.Position, explodeRange);
            // leadingEdge is 2 for range 1 (4+2-4), 7 for range 2 (8+3-4) and 11 for range 3
            // (12+3-4). An enemy at or below that index also pulls in the dummy, index 16.
            var leadingEdge = explodeRange * 4 + Mathf.Min(1 + explodeRange, 3) - 4;
            if (targetPosition.Position <= leadingEdge)
            {
                indexs = indexs.Append(16).ToArray();
            }
            return indexs;
        }
        else
            return this.GetUtility<BattleUtils>().GetExplodeIdxs(3, targetPosition.Position, explodeRange);
    }

    //生成单位属性
    public UnitStats GenerateUnitStats(UnitConfigSO unitConfig, int unitLevel, bool IsEnemy = false)
    {
        // Stats begin from the config's values. Any stat not overwritten below keeps that value,
        // such as an enemy's MaxMP.
        var tempStats = new UnitStats(unitConfig.Stats);
        // The multiplier stays 1 for non-enemies and for unlisted difficulties. The Abyss check
        // runs last, so it forces 5 whatever the difficulty.
        float enemyDiff = 1;
        if (IsEnemy)
        {
            if (_PlayerModel.WorldDifficulty == Difficulty.Normal)
                enemyDiff = 1.2f;
            if (_PlayerModel.WorldDifficulty == Difficulty.Hard)
                enemyDiff = 1.5f;
            if (_PlayerModel.WorldDifficulty == Difficulty.Expert)
                enemyDiff = 2f;
            if (_PlayerModel.WorldDifficulty == Difficulty.Torture)
                enemyDiff = 5f;
            if (_BattleStatsModel.ChallengeType == ChallengeType.Abyss)
                enemyDiff = 5f;
        }

        //设置生命
        tempStats.SetStatsValue(StatsType.MaxHP,
        (SuperNumber)unitConfig.Stats.MaxHP
        * SuperNumber.FromDouble(1.09).Pow(unitLevel - 1)
        * (SuperNumber)enemyDiff
        * (SuperNumber)0.01f
        * (SuperNumber)Random.Range(90, 110));

        //设置攻击
        int attack = 0;
        // Enemy attack grows 3% per level, then is scaled by the difficulty multiplier and a
        // random 90–109% (Unity's int Random.Range excludes the upper bound). The result is
        // clamped to 1..1e9 and rounded up.
        if (IsEnemy)
        {
            // For example, attack 100 at level 11 on Hard gives 1.03^10 × 100 × 1.5 ≈ 201.6 before
            // the random factor. Past level 120, the growth freezes at 1.03^120 ≈ 34.7 times base,
            // and 2 flat points are added per level beyond 120.
            if (unitLevel <= 120)
                attack = Mathf.CeilToInt(Mathf.Clamp(Mathf.Pow(1.03f, unitLevel - 1) * unitConfig.Stats.AttackPower * enemyDiff * 0.01f * Random.Range(90, 110), 1, 1000000000));
            else
                attack = Mathf.CeilToInt(Mathf.Clamp((Mathf.Pow(1.03f, 120) * unitConfig.Stats.AttackPower + (unitLevel - 120) * 2) * enemyDiff * 0.01f * Random.Range(90, 110), 1, 1000000000));
        }
        else
        {
            // Player units gain 20% of base attack per level, with no randomness. For example,
            // attack 50 at level 6 becomes 100.
            attack = Mathf.CeilToInt(Mathf.Clamp(unitConfig.Stats.AttackPower * (1 + 0.2f * (unitLevel - 1)), 1, 1000000000));
            // Only player units get level-scaled MaxMP, at 2% compounding per level.
            tempStats.SetStatsValue(StatsType.MaxMP,
            (SuperNumber)unitConfig.Stats.MaxMP
            * SuperNumber.FromDouble(1.02).Pow(unitLevel - 1));
        }
        tempStats.SetStatsValue(StatsType.AttackPower, attack);
        // MaxShield, like MaxHP above, is base × 1.09^(level−1) × difficulty × a random 90–109%.
        // For example, 100 at level 11 with multiplier 1.5 gives about 355 before the random
        // factor. Player units go through this scaling too, with a multiplier of 1.
        tempStats.SetStatsValue(StatsType.MaxShield,
        (SuperNumber)unitConfig.Stats.MaxShield
        * SuperNumber.FromDouble(1.09).Pow(unitLevel - 1)
        * (SuperNumber)enemyDiff
        * (SuperNumber)0.01f
        * (SuperNumber)Random.Range(90, 110));

        //设置护甲
        tempStats.SetStatsValue(StatsType.Armor, CalculateTotalArmorValueForRate(unitConfig.Stats.Armor * 0.01f, unitLevel));

        //设置闪避
        tempStats.SetStatsValue(StatsType.DodgeValue, CalculateTotalDodgeValueForRate(unitConfig.Stats.DodgeValue * 0.01f, unitLevel));

        //设置攻速
        tempStats.SetStatsValue(StatsType.AttackSpeed_Percent, Mathf.CeilToInt(tempStats.GetStatsValue(StatsType.AttackSpeed_Percent) * Random.Range(90, 110) * 0.01f));

        //设置施法速度
        tempStats.SetStatsValue(StatsType.CastSpeed_Percent, Mathf.CeilToInt(tempStats.GetStatsValue(StatsType.CastSpeed_Percent) * Random.Range(90, 110) * 0.01f));

        //设置额外点燃伤害
        tempStats.SetStatsValue(StatsType.ExtraIgniteDmg, Mathf.CeilToInt(tempStats.GetStatsValue(StatsType.ExtraIgniteDmg) * (1 + (unitLevel - 1) * 0.1f)));

        // Armor and dodge above pass the config values times 0.01 to the rate converters along
        // with the level. Attack and cast speed get a random 90–109% and are rounded up.
        // ExtraIgniteDmg grows 10% per level above 1, so it doubles at level 11.
        return tempStats;
    }

    //生成敌方单位等级
    public int GenerateEnemyLevel(int standardLevel, BattleUnitType battleUnitType)
    {
        // Level offsets read the save slot of the currently selected hero.
        var heroSaveData = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx];

        // In Adventure, the passed standardLevel is replaced by the hero's level plus the chosen
        // offset. For example, hero level 30 on VeryLow gives 15.
        if (_BattleStatsModel.ChallengeType == ChallengeType.Adventure)
        {
            var offect = 0;

            switch (heroSaveData.AdventrueModeSaveInfo.AdventureMonsterLevel)
            {
                case AdventureMonsterLevelType.Normal:
                    offect = 0;
                    break;
                case AdventureMonsterLevelType.Low:
                    offect = -5;
                    break;
                case AdventureMonsterLevelType.VeryLow:
                    offect = -15;
                    break;
                case AdventureMonsterLevelType.Lowest:
                    offect = -25;
                    break;
                default:
                    break;
            }

            standardLevel = heroSaveData.HeroLevel.CurLevel + offect;
        }
        if (_BattleStatsModel.ChallengeType == ChallengeType.Abyss)
        {
            // Abyss adds 30 plus the selected floor, so floor 5 gives +35.
            standardLevel += 30 + heroSaveData.SelectedAbyssFloor;
        }
        if (_BattleStatsModel.ChallengeType == ChallengeType.DemonicAbyss)
        {
            // DemonicAbyss adds 230 plus three per floor, so floor 5 gives +245.
            standardLevel += 230 + heroSaveData.SelectedDemonAbyssFloor * 3;
        }

        standardLevel += this.GetSystem<InfoSystem>().GetPlayerStats().GetStatsValue(StatsType.ExtraEnemyLevel);
        // The floor of 1 is applied before the type bonuses, so a boss is at least level 3 and an
        // enhanced enemy at least level 2.
        standardLevel = standardLevel < 1 ? 1 : standardLevel;

        if (battleUnitType == BattleUnitType.Boss)
        {
            standardLevel += 2;
        }
        if (battleUnitType == BattleUnitType.EnhanceEnemy)
        {
            standardLevel += 1;
        }

        return standardLevel;
    }

    //击杀增加角色经验
    public void IncreasePlayerEXP(BattleUnit battleUnit)
    {
        var heroSaveData = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx];
        int baseEXP = 0;

        // Base experience is per unit level: 20 for Enemy, 32 for EnhanceEnemy and 64 for Boss. A
        // level-10 boss gives 640, or 768 with KillBossMoreExp.
        switch (battleUnit.UnitType)
        {
            case BattleUnitType.Enemy:
                baseEXP = 20 * battleUnit.Level;
                break;
            case BattleUnitType.EnhanceEnemy:
                baseEXP = 32 * battleUnit.Level;
                break;
            case BattleUnitType.Boss:
                baseEXP = 64 * battleUnit.Level;
                if (_PlayerModel.PetProperty.Contains(PetProperty.KillBossMoreExp))
                {
                    baseEXP = Mathf.RoundToInt(baseEXP * 1.2f);
                }
                break;
            default:
                // Any other unit type grants nothing, and no event is sent.
                return;
        }

        float playerAddition = 1;
        if (_PlayerModel.PetProperty.Contains(PetProperty.PlayerBattleMoreExp))
        {
            playerAddition = 1.05f;
        }

        // ExpGain_Percent scales the base and the result is rounded. For example, 768 at 150 gives
        // 1152.
        baseEXP = Mathf.RoundToInt(baseEXP * _PlayerModel.PlayerStats.GetStatsValue(StatsType.ExpGain_Percent) * 0.01f);

        // Only the hero's share gets the 5% pet bonus: 1152 × 1.05 = 1209.6, rounded to 1210. Pets
        // and cloaks receive the unbonused 1152.
        heroSaveData.HeroLevel.AddExp(Mathf.RoundToInt(baseEXP * playerAddition));

        //广播角色经验变化事件
        this.SendEvent<PlayerResourceModifyEvent>(new PlayerResourceModifyEvent(ResourceType.EXP));

        //增加宠物经验
        for (var i = 0; i < 3; i++)
        {
            // Each of the three pet slots grants experience only when its PetBattle slot is
            // available, it has a deploy position other than -1, and a live unit stands on that
            // player cell.
            if (this.GetSystem<ItemManageSystem>().GetInventory(InventoryType.PetBattle, 0).Slots[i].IsAvaliable)
            {
                var position = heroSaveData.DeployPositions[i];
                if (position != -1)
                {
                    var battleUnitOnPos = GetUnitBaseOnBattlePosition(new BattlePosition(BattleUnitDisplayType.Player, position));

                    if (battleUnitOnPos != null && battleUnitOnPos.IsAlive)
                    {
                        this.GetSystem<PetSystem>().AddPetExp(heroSaveData.PetDeployInventory.Slots[i].Item as Pet, (int)baseEXP);
                    }
                }
            }
        }

        //增加披风经验
        var itemManageSystem = this.GetSystem<ItemManageSystem>();
        var inventory = itemManageSystem.GetInventory(InventoryType.Equipment, 0);
        // Equipment slot 8 is read as the cloak slot, and its item is cast to Cloak.
        var slot = inventory.Slots[8];
        if (slot.Item != null)
        {
            (slot.Item as Cloak).AddExp((int)baseEXP, _BattleStatsModel.ChallengeType);
        }
        inventory = itemManageSystem.GetInventory(InventoryType.Inventory, 0);
        // Cloaks carried in the general inventory earn the same experience as the equipped one.
        for (var i = 0; i < inventory.Slots.Length; i++)
        {
            var item = inventory.Slots[i].Item;
            if (item != null)
            {
                if (itemManageSystem.GetItemConfig(item.ItemID).Type == ItemType.Equipment)
                {
                    if ((item as Equipment).EquipmentType == EquipmentType.Cloak)
                    {
                        (item as Cloak).AddExp((int)baseEXP, _BattleStatsModel.ChallengeType);
                    }
                }
            }
        }
    }

    public void IncreaseBattleProgress(BattleUnit battleUnit)
    {
        // Kills outside the Battle game state leave the progress unchanged.
        if (GameCore.GameState.Value != GameStates.Battle) return;

        if (_BattleStatsModel.ChallengeType == ChallengeType.Adventure
            || _BattleStatsModel.ChallengeType == ChallengeType.Abyss
            || _BattleStatsModel.ChallengeType == ChallengeType.DemonicAbyss)
        {
            // Once the bar is full, further kills add nothing.
            if (_BattleStatsModel.BattleProgress >= BattleManager.ABYSSMAXPROGRESS) return;

            //根据当前击杀的怪物的等级增长进度条
            var max = Mathf.RoundToInt(300 * Mathf.Exp(-0.05f * (battleUnit.Level - 1)) + 20);
            // The gain shrinks with the killed unit's level. At level 1 the minimum is round(300 +
            // 20) = 320, drawn from 320–349. At level 21 it is round(300·e^−1 + 20) = 130.
            var incre = Random.Range(max, max + 30);

            if (battleUnit.UnitType == BattleUnitType.EnhanceEnemy)
            {
                // An enhanced enemy fills the bar twice as fast.
                incre *= 2;
            }

            _BattleStatsModel.BattleProgress += incre;

            //广播战斗进度变化事件
            this.SendEvent<BattleProgressModifyEvent>(new BattleProgressModifyEvent(_BattleStatsModel.BattleProgress));

            if (_BattleStatsModel.BattleProgress >= BattleManager.ABYSSMAXPROGRESS)
            {
                // 广播战斗进度填满事件
                this.SendEvent<BattleProgressFullEvent>();

                // Filling the bar clears every live enemy and pauses the SpawnEnemy timer, so no
                // new waves arrive.
                RemoveAllEnemy();
                _BattleStatsModel.CountDownTimerDict[CountDownType.SpawnEnemy].Pause();
            }
        }

        if (_BattleStatsModel.ChallengeType == ChallengeType.SecretRealm &&
            _BattleStatsModel.SecretRealmModeInfo.ChallengeType == SecretRealmChallengeType.Massacre)
        {
            // Massacre counts kills one by one up to SECRETREALMPROGRESS, and the kill that
            // reaches it ends the round.
            if (_BattleStatsModel.BattleProgress >= BattleManager.SECRETREALMPROGRESS) return;

            _BattleStatsModel.BattleProgress += 1;
            this.SendEvent<BattleProgressModifyEvent>(new BattleProgressModifyEvent(_BattleStatsModel.BattleProgress));

            if (_BattleStatsModel.BattleProgress >= BattleManager.SECRETREALMPROGRESS)
            {
                SecretRealmRoundEnd();
            }
        }

    }

    public void UpdateAllBattleCountDownTimers(float deltaTime)
    {
        // The career talent tick runs first on every call, before any timer is pruned or advanced.
        this.GetSystem<CareerTalentSystem>().Tick(true);

        var tobeRemovList = new List<CountDownType>();
        // A timer is finished when it is not continued and its life has reached its duration, or
        // when it is marked destroyed.
        foreach (var countDownType in _BattleStatsModel.CountDownTimerDict.Keys)
        {
            if ((!_BattleStatsModel.CountDownTimerDict[countDownType].IsContinued
                && _BattleStatsModel.CountDownTimerDict[countDownType].LifeTimer
                >= _BattleStatsModel.CountDownTimerDict[countDownType].Duration)
                || _BattleStatsModel.CountDownTimerDict[countDownType].IsDestoryed)
            {
                tobeRemovList.Add(countDownType);
            }
        }
        // Removal happens after the scan, because changing a Dictionary while enumerating it
        // throws.
        foreach (var countDownType in tobeRemovList)
        {
            _BattleStatsModel.CountDownTimerDict.Remove(countDownType);
        }
        // Pruning comes before updating, so a timer that finishes during this update is removed on
        // the next call.
        foreach (var item in _BattleStatsModel.CountDownTimerDict.Values)
        {
            item.UpdateCountDownTimer(deltaTime);
        }

        var tobeRemovePetList = new List<CountDownTimer>();
        // Pet revive timers follow the same prune-then-update order, and are collected first so
        // the list is not changed during its own foreach.
        foreach (var timer in _BattleStatsModel.PetReviveCountDownTimers)
        {
            if ((!timer.IsContinued
                && timer.LifeTimer
                >= timer.Duration)
                || timer.IsDestoryed)
            {
                tobeRemovePetList.Add(timer);
            }
        }
        foreach (var countDownType in tobeRemovePetList)
        {
            _BattleStatsModel.PetReviveCountDownTimers.Remove(countDownType);
        }
        foreach (var item in _BattleStatsModel.PetReviveCountDownTimers)
        {
            item.UpdateCountDownTimer(deltaTime);
        }
    }

    //杀死所有敌方单位
    public void RemoveAllEnemy()
    {
        // Only EnemyUnits is walked, so the dummy at index 16 of the targeting array is not
        // removed here.
        var enemies = _BattleStatsModel.EnemyUnits;
        for (var i = 0; i < enemies.Length; i++)
        {
            if (enemies[i] != null && enemies[i].IsAlive)
            {
                RemoveUnit(enemies[i]);
            }
        }
    }

    public void RemoveUnit(BattleUnit battleUnit)
    {
        // HP is zeroed before the cleanup calls, so they all see a unit with no HP.
        battleUnit.CurHp = (SuperNumber)0;
        RemoveBuffs(battleUnit);
        RemoveDeadUnit(battleUnit);
        this.SendEvent<RemoveBattleUnitEvent>(new RemoveBattleUnitEvent(battleUnit));
        // The enemy count drops and targets are re-picked before the summon count is adjusted.
        ModifyEnemyAmount(-1, battleUnit);
        AutoPickUnitsTarget();
        ModifyPlayerSummonAmount(battleUnit, -1);
    }

    //死亡后额外触发
    public void DealWithDeadEnemyUnit(BattleUnit enemyUnit)
    {
        // On a kill, the player regains 15% of max shield with ArtificerShieldRebuild, plus
        // EngineerMechKillRestoreBonus_Percent of max shield. For example, max shield 1000 with
        // both effects and a bonus of 10 restores 150 + 100 = 250.
        if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ArtificerShieldRebuild) ||
            _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.EngineerMech))
        {
            //分配护盾
            var player = GetPlayerUnit();
            if (player != null && player.IsAlive)
            {
                DealResourceModifyValueToUnit(player, ResourceType.Shield,
                player.UnitStats.MaxShield * (SuperNumber)(_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ArtificerShieldRebuild) ? 0.15f : 0f)
                + player.UnitStats.MaxShield * (SuperNumber)player.UnitStats.GetStatsValue(StatsType.EngineerMechKillRestoreBonus_Percent) * (SuperNumber)0.01f);
            }
        }

        ModifyEnemyAmount(-1, enemyUnit);

        if (_BattleStatsModel.ChallengeType == ChallengeType.LimitTimeKill)
        {
            // This event is sent before the kill counter increments, so it carries the count
            // excluding this kill.
            this.SendEvent<BattleProgressModifyEvent>(new BattleProgressModifyEvent(_BattleStatsModel.KilledEnemyAmount));
        }

        _BattleStatsModel.KilledEnemyAmount++;

        IncreasePlayerEXP(enemyUnit);

        //增加战绩
        if (enemyUnit.UnitType != BattleUnitType.Boss)
        {
            // Boss kills skip IncreaseBattleProgress and count only toward the boss achievement.
            SystemManager.instance.steamAchievement.IncreaseEnemyKilled();
            IncreaseBattleProgress(enemyUnit);
        }
        else
        {
            SystemManager.instance.steamAchievement.IncreaseBossKilled();
        }

        //击杀boss战斗结束
        if (_BattleStatsModel.ChallengeType == default(ChallengeType)
            || _BattleStatsModel.ChallengeType == ChallengeType.Adventure
            || _BattleStatsModel.ChallengeType == ChallengeType.Abyss
            || _BattleStatsModel.ChallengeType == ChallengeType.BossChanllenge
            || _BattleStatsModel.ChallengeType == ChallengeType.DemonicAbyss)
        {
            // In the default, Adventure, Abyss, boss-challenge and DemonicAbyss modes, a boss kill
            // ends the battle as a win. Final-boss hands are spawned as Enemy, so killing them
            // does not.
            if (enemyUnit.UnitType == BattleUnitType.Boss)
            {
                this.SendEvent<BattleFinishedEvent>(new BattleFinishedEvent(true));
            }
        }

        //秘密领域规则处理
        if (_BattleStatsModel.ChallengeType == ChallengeType.SecretRealm)
        {
            // In Elite, a non-boss kill ends the round once the enemy count reaches zero.
            if (_BattleStatsModel.SecretRealmModeInfo.ChallengeType == SecretRealmChallengeType.Elite)
            {
                // If a boss is the last unit in Elite mode, only the boss check below calls
                // SecretRealmRoundEnd.
                if (_BattleStatsModel.CurrentEnemyAmount <= 0 && enemyUnit.UnitType != BattleUnitType.Boss)
                    SecretRealmRoundEnd();
            }

            if (enemyUnit.UnitType == BattleUnitType.Boss)
            {
                SecretRealmRoundEnd();
            }
        }

    }

    public int GenerateBossId()
    {
        // Boss-challenge mode takes the boss from its mode info. Every other mode uses the current
        // wave config.
        if (_BattleStatsModel.ChallengeType == ChallengeType.BossChanllenge)
        {
            return _BattleStatsModel.BossModeInfo.BossId;
        }

        return _BattleStatsModel.WaveDataConfig.WaveBoss;
    }

    public void SpawnBoss(int bossId)
    {
        var level = 0;

        if (_BattleStatsModel.ChallengeType == ChallengeType.BossChanllenge)
        {
            // The boss-challenge level is 60 plus 20 per difficulty step. For example, a
            // difficulty value of 2 gives 100, before GenerateEnemyLevel adds its offsets and the
            // +2 for bosses.
            level = 60 + (int)_BattleStatsModel.BossModeInfo.BossDifficulty * 20;
        }
        else if (_BattleStatsModel.WaveDataConfig != null)
        {
            level = _BattleStatsModel.WaveDataConfig.WaveEnemyLevel;
        }

        var pos = RandomEmptyEnemyPosition();
        var unitType = BattleUnitType.Boss;
        // The final-boss body and hands ignore the random cell and take fixed positions 9, 5 and
        // 13. The hands spawn with the Enemy type.
        if (bossId == UnitDB.FinalBoss_Body)
        {
            pos = 9;
        }
        if (bossId == UnitDB.FinalBoss_LeftHand)
        {
            pos = 5;
            unitType = BattleUnitType.Enemy;
        }
        if (bossId == UnitDB.FinalBoss_RightHand)
        {
            pos = 13;
            unitType = BattleUnitType.Enemy;
        }

        // A position of -1 means no cell was found, and the boss is not spawned.
        if (pos != -1)
        {
            //创建boss
            SpawnUnit(
            bossId,
            pos,
            unitType,
            GenerateEnemyLevel(level, unitType)
            );
        }

        // Targets are re-picked even when nothing spawned.
        AutoPickUnitsTarget();

        //重置刷怪
        if (_BattleStatsModel.ChallengeType == ChallengeType.Adventure || _BattleStatsModel.ChallengeType == ChallengeType.Abyss)
        {
            // Adventure and Abyss restart the SpawnEnemy timer after the boss appears.
            // DemonicAbyss does not.
            _BattleStatsModel.CountDownTimerDict[CountDownType.SpawnEnemy].Start();
        }
    }
}
