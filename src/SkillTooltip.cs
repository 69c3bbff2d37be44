/*
 * Fills a skill tooltip from a SkillInstruction. SetContent looks up the skill's config through
 * SkillSystem and writes the name, level, description, icon, cost, cooldown, cast time and tags.
 * It then decides which requirement rows and warnings to show, and whether the enhance hint
 * appears. Last, it builds one extra-effect panel from the skill's preview buff or terrain effects
 * or from its auto-cast skill; a later match overwrites an earlier one. Costs, cooldown, cast time
 * and buff numbers use the player's stats unless the instruction carries its own.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.Localization;
using System.Collections.Generic;
using UnityEngine.Localization.Settings;
using QFramework;

public class SkillTooltip : CommonToolTip<SkillInstruction>
{
    public TextMeshProUGUI SkillNameText;
    public TextMeshProUGUI SkillLevel;
    public TextMeshProUGUI SkillDescriptionText;
    public Image SkillIcon;
    public TextMeshProUGUI CostText;
    public TextMeshProUGUI CooldownText;
    public TextMeshProUGUI CastTimeText;
    public TextMeshProUGUI SkillTagText;

    /// <summary>
    /// Parent rows for cooldown, cast time and cost; each is hidden when its value is zero or
    /// absent.
    /// </summary>
    public GameObject CooldownRoot;
    public GameObject CastTimeRoot;
    public GameObject SkillCostRoot;

    /// <summary>
    /// Shown when SkillSystem.IsResEnough reports false for the skill instance.
    /// </summary>
    public GameObject ResLackHint;

    [Header("RequireInfo")]
    public TextMeshProUGUI SkillAttrRequirementText;
    public TextMeshProUGUI SkillWeaponRequirementText;
    public GameObject AttributeRequirement;
    public GameObject WeaponRequirement;
    /// <summary>
    /// Shown whenever any requirement check below fails, except for trinket skills.
    /// </summary>
    public GameObject SkillEnhanceToolTip;
    public GameObject StoneLevelRequirement;
    public GameObject PlayerLevelRequirement;
    /// <summary>
    /// Shown only when a selected skill matches one that already exists with the same ID and level.
    /// </summary>
    public GameObject SameLevelSkillEquipedHint;
    public TextMeshProUGUI SkillRequireStoneLevelText;
    public TextMeshProUGUI PlayerLevelRequireText;


    [Header("ExtraEffectTip")]
    public TextMeshProUGUI ExtraEffectName;
    public TextMeshProUGUI ExtraEffectTags;
    public TextMeshProUGUI ExtraEffectDescription;
    public TextMeshProUGUI ExtraEffectCost;
    /// <summary>
    /// Only the auto-cast branch of SetContent turns this cost row on; it starts hidden on every
    /// call.
    /// </summary>
    public GameObject ExtraEffextCostRoot;
    public Image ExtraDisplayIcon;
    /// <summary>
    /// Shown only when at least one extra-effect branch filled the panel.
    /// </summary>
    public GameObject ExtraEffectRoot;

    /// <summary>
    /// Runs the sections in a fixed order: base texts, requirements, enhance hint, extra effect,
    /// then resource hint. isMeetRequirement is shared across the requirement section, so each
    /// failed check clears it and only the trinket rule can set it back.
    /// </summary>
    public override void SetContent(SkillInstruction content)
    {

        var itemManageSystem = this.GetSystem<ItemManageSystem>();
        var skillSystem = this.GetSystem<SkillSystem>();
        // ownerStats starts as the player's stats and is replaced below when the instruction
        // supplies its own; it drives the cost, cooldown, cast-time and buff figures.
        var ownerStats = this.GetSystem<InfoSystem>().GetPlayerStats();

        /// 如果指定使用某个stat作为计算
        if (content.OwnerStats != null)
        {
            ownerStats = content.OwnerStats;
        }

        // Both requirement rows start hidden, so a panel reused for another skill keeps no old
        // row; each is turned back on only when the config lists requirements.
        WeaponRequirement.SetActive(false);
        AttributeRequirement.SetActive(false);
        var skillConfig = skillSystem.GetSkillConfig(content.SkillInstance.SkillID);

        ///设置技能名称文本
        LocalizationSettings.StringDatabase.GetLocalizedStringAsync("SkillTable", $"{skillConfig.SkillName}_Name").Completed += (handle) =>
        {
            SkillNameText.text = handle.Result;
        };
        // RealLevel is displayed, while the requirement lookups below use Level.
        SkillLevel.text = content.SkillInstance.RealLevel.ToString();
        SkillDescriptionText.text = skillSystem.GetSkillInfo(content.SkillInstance, content.OwnerStats, content.IsPlayer);
        SkillIcon.sprite = skillConfig.SkillIcon;
        var skillCost = skillSystem.GetSkillCost(content.SkillInstance, ownerStats, true);
        SetSkillCostText(CostText, skillCost, SkillCostRoot);
        //展示技能的冷却时间和施法时间文本
        CooldownText.text = skillSystem.GetActualSkillCD(content.SkillInstance, ownerStats, true).ToString("N1")+"("+skillConfig.Cooldown.ToString("N1")+")";
        CooldownRoot.SetActive(skillConfig.Cooldown > 0);
        // Active skills scale with attack-speed percent and every other type with cast-speed
        // percent; the next line raises anything under 10 to 10, so a value of 4 is computed as
        // 10.
        var statsType = content.SkillInstance.SkillType == SkillType.ActiveSkill ? ownerStats.GetStatsValue(StatsType.AttackSpeed_Percent) : ownerStats.GetStatsValue(StatsType.CastSpeed_Percent);
        statsType = statsType < 10 ? 10 : statsType;
        // Uses the same "actual(base)" format as the cooldown text.
        CastTimeText.text = skillSystem.GetAttackInterval(content.SkillInstance, statsType).ToString("N1") + "(" + skillConfig.CastTime.ToString("N1") + ")";
        CastTimeRoot.SetActive(skillConfig.CastTime > 0);
        SkillTagText.text = GetTagsStr(skillConfig.Tags);


        //展示技能属性要求
        string attrRequireText = "";
        bool isMeetRequirement = true;
        if (skillConfig.AttributeRequirements.Length > 0)
        {
            AttributeRequirement.SetActive(true);
            // Requirements are scaled by the skill's Level. The text is built as "name value"
            // pairs joined by ", "; e.g. two entries give "A 20, B 15".
            var attrRequirement = itemManageSystem.GetSkillStoneAttributeRequirements(skillConfig, content.SkillInstance.Level);
            attrRequireText = new LocalizedString("AttributeTable", attrRequirement[0].AttributeType.ToString()).GetLocalizedString()+" "+ attrRequirement[0].RequiredValue.ToString();
            for (int i = 1; i < attrRequirement.Length; i++)
            {
                attrRequireText += ", "+ new LocalizedString("AttributeTable", attrRequirement[i].AttributeType.ToString()).GetLocalizedString() +" "+ attrRequirement[i].RequiredValue.ToString();
            }
            // When the requirements are met, the text is still written but the row is hidden
            // again; otherwise it stays visible in red and the flag is cleared.
            if (itemManageSystem.IsMeetAttributeRequirements(attrRequirement))
            {
                SkillAttrRequirementText.text = attrRequireText;
                AttributeRequirement.SetActive(false);
            }
            else
            {
                isMeetRequirement = false;
                SkillAttrRequirementText.text = "<color=Red>" + attrRequireText + "</color>";
            }
        }
        //展示武器要求
        if (skillConfig.EquipmentRequirements.Length > 0)
        {
            WeaponRequirement.SetActive(true);
            string equipReqText = "";
            // Each equipment name is followed by ", ". TrimEnd then strips all trailing spaces and
            // commas, so "X, Y, " becomes "X, Y".
            foreach (var equipType in skillConfig.EquipmentRequirements)
            {
                equipReqText += new LocalizedString("ItemTable", equipType.ToString()).GetLocalizedString()+", ";
            }
            equipReqText = equipReqText.TrimEnd(' ',',');
            if (itemManageSystem.IsMeetEquipmentRequirements(skillConfig.EquipmentRequirements))
            {
                SkillWeaponRequirementText.text = equipReqText;
                WeaponRequirement.SetActive(false);
            }
            else
            {
                isMeetRequirement = false;
                SkillWeaponRequirementText.text = "<color=Red>" + equipReqText + "</color>";
            }
        }
        // The stone-level and player-level rows are hidden by default and are checked only while a
        // skill stone is being picked with the mouse.
        StoneLevelRequirement.SetActive(false);
        PlayerLevelRequirement.SetActive(false);
        if (DragDisplay.instance.MouseData.SkillStoneStoneToPickSkill != null)
        {
            // Fails when the instruction needs a higher stone level than the picked stone's skill
            // level.
            if (content.ReqSkillStoneLevel > DragDisplay.instance.MouseData.SkillStoneStoneToPickSkill.skill.Level)
            {
                StoneLevelRequirement.SetActive(true);
                SkillRequireStoneLevelText.text = "<color=Red>" + content.ReqSkillStoneLevel.ToString() + "</color>";
                isMeetRequirement = false;
            }
            // Takes the larger of the instruction's player level and the level the stone's skill
            // level demands; e.g. 5 and 8 give 8, which is then compared with the current player
            // level.
            int requiredPlayerLv = Mathf.Max(
                content.ReqPlayerLevel,
                itemManageSystem.GetSkillStoneLevelRequirement(DragDisplay.instance.MouseData.SkillStoneStoneToPickSkill.skill.Level));
            if ( requiredPlayerLv> this.SendQuery(new PlayerLevelQuery()))
            {
                PlayerLevelRequirement.SetActive(true);
                PlayerLevelRequireText.text = "<color=Red>" + requiredPlayerLv + "</color>";
                isMeetRequirement = false;
            }
        }

        SameLevelSkillEquipedHint.SetActive(false);
        // Both conditions must hold, so the hint only appears when choosing a skill, not when
        // viewing one.
        if (skillSystem.IsSkillInstanceExistAndHasSameLevel(content.SkillInstance.SkillID, content.SkillInstance.Level)
            && content.IsSelectSkill)
        {
            SameLevelSkillEquipedHint.SetActive(true);
            isMeetRequirement = false;
        }

        // Trinket skills always count as meeting the requirements, which keeps the enhance hint
        // off; rows already turned on above still stay visible.
        if(content.SkillInstance.SkillType == SkillType.TrinketSkill)
        {
            isMeetRequirement = true;
        }
        SkillEnhanceToolTip.SetActive(!isMeetRequirement);

        /// 展示额外提示
        ExtraEffextCostRoot.SetActive(false);
        bool isExtraHint = false;
        //攻击技能额外展示buff或者地形
        if (skillConfig.EffectPrefab != null)
        {
            var skillEffects = skillSystem.GetSkillPreviewEffects(content.SkillInstance);
            ExtraEffectTags.text = "";
            for (int i = 0; i < skillEffects.Length; i++)
            {
                if (skillEffects[i] is AddBuffEffect addBuffEffect)
                {
                    // Buffs that are null or marked hidden for display add nothing and do not set
                    // isExtraHint.
                    if (addBuffEffect.Buff != null && !addBuffEffect.Buff.Config.IsHideOnDisplay)
                    {
                        ExtraEffectName.text = new LocalizedString("BuffTable", addBuffEffect.Buff.Config.BuffName + "_Name").GetLocalizedString();
                        ExtraDisplayIcon.sprite = addBuffEffect.Buff.Icon;
                        ExtraEffectDescription.text = new LocalizedString("BuffTable", addBuffEffect.Buff.Config.BuffName + "_Desc").GetLocalizedString();
                        // Stat buffs add green stat lines; the cast requires every StatsBuff-type
                        // buff to be a StatBuffSO, or it throws.
                        if (addBuffEffect.Buff.Config.BuffType == BuffType.StatsBuff)
                        {
                            ExtraEffectDescription.text += "\n";
                            var buffModifyValue = addBuffEffect.GetBuffModifyValue( content.SkillInstance.RealLevel);
                            StatBuffSO statsBuff = (StatBuffSO)addBuffEffect.Buff;
                            ExtraEffectDescription.text += "<color=Green>"+ GetStatsBuffText(statsBuff, ownerStats, content.IsPlayer
                                ,content.SkillInstance, buffModifyValue) +"</color>";
                        }

                        ///buff持续时间累加
                        var buffDuration = addBuffEffect.GetLevelDuration( content.SkillInstance.RealLevel);
                        if (addBuffEffect.Buff.Config.IsPermanent)
                        {
                            ExtraEffectDescription.text += new LocalizedString("BuffTable", "BuffDuration").GetLocalizedString()+" "+ new LocalizedString("BuffTable", "Permanent").GetLocalizedString();
                        }
                        else
                        {
                            ExtraEffectDescription.text += new LocalizedString("BuffTable", "BuffDuration").GetLocalizedString() + " " + this.GetSystem<BuffSystem>().GenerateBuffDuration(buffDuration,
                            addBuffEffect.Buff, content.IsPlayer, ownerStats,null, content.SkillInstance).ToString("N1") + "s";
                        }

                        ///buff层数
                        var buffLayer = this.GetSystem<BuffSystem>().GetBuffMaxLayer(addBuffEffect.Buff, ownerStats, content.IsPlayer);
                        if (buffLayer > 1)
                        {
                            ExtraEffectDescription.text += "\n"+ new LocalizedString("BuffTable", "MaxLayer").GetLocalizedString()+" "+ buffLayer.ToString();
                        }
                        isExtraHint = true;
                    }
                }
                else if (skillEffects[i] is AddTerrainEffect addTerrainEffect)
                {
                    // The terrain is previewed as an ActiveSkill instance of its own skill ID at
                    // this skill's RealLevel.
                    var terrainSkillConfig = skillSystem.GetSkillConfig(addTerrainEffect.TerrainSkillID);
                    ExtraEffectName.text = new LocalizedString("SkillTable", terrainSkillConfig.SkillName + "_Name").GetLocalizedString();
                    ExtraDisplayIcon.sprite = terrainSkillConfig.SkillIcon;
                    ExtraEffectDescription.text = skillSystem.GetSkillInfo(new SkillInstance(terrainSkillConfig.SkillID,
                        content.SkillInstance.RealLevel, SkillType.ActiveSkill),content.OwnerStats,content.IsPlayer);
                    ExtraEffectTags.text = GetTagsStr(terrainSkillConfig.Tags);
                    isExtraHint = true;
                }
            }
        }
        //辅助技能额外展示自动释放的攻击技能预览
        if ( content.SkillInstance.AutoCastSkill != null && skillConfig.IsNeedToInsertAutoSkill)
        {
            var autoSkillIns = content.SkillInstance.AutoCastSkill;
            var autoSkillConfig = skillSystem.GetSkillConfig(autoSkillIns.SkillID);
            ExtraEffectName.text = new LocalizedString("SkillTable", autoSkillConfig.SkillName + "_Name").GetLocalizedString();
            ExtraDisplayIcon.sprite = autoSkillConfig.SkillIcon;
            ExtraEffectDescription.text = skillSystem.GetSkillInfo(autoSkillIns, content.OwnerStats, content.IsPlayer);
            ExtraEffectTags.text = GetTagsStr(autoSkillConfig.Tags);
            var extraCost = skillSystem.GetSkillCost(autoSkillIns, ownerStats, true);
            SetSkillCostText(ExtraEffectCost, extraCost, ExtraEffextCostRoot);
            isExtraHint = true;
        }

        ExtraEffectRoot.SetActive(isExtraHint);

        // Uses SkillSystem's own resource check rather than the ownerStats chosen above.
        ResLackHint.SetActive(skillSystem.IsResEnough(content.SkillInstance) == false);
    }

    /// <summary>
    /// Clears the text and hides the given root, then appends each positive cost in the order MP,
    /// HP, Gold, SP, each in its own color; the root is shown if any cost is above 0. For example,
    /// 10 mana and 5 HP give the blue "10 MP " followed by the red "5 HP". The root used is the
    /// parameter, which hides the field of the same name.
    /// </summary>
    public void SetSkillCostText(TextMeshProUGUI costText, SkillCost skillCost,GameObject SkillCostRoot)
    {
        costText.text = "";
        SkillCostRoot.SetActive(false);
        if (skillCost.ManaCost>0)
        {
            costText.text += "<color=Blue>" + skillCost.ManaCost.ToString() + " MP </color>";
            SkillCostRoot.SetActive(true);
        }
        if (skillCost.HpCost > 0)
        {
            costText.text += "<color=Red>" + skillCost.HpCost.ToString() + " HP</color>";
            SkillCostRoot.SetActive(true);
        }
        if (skillCost.GoldCost > 0)
        {
            costText.text += "<color=#FFD900>" + skillCost.GoldCost.ToString() + " Gold</color>";
            SkillCostRoot.SetActive(true);
        }

        if (skillCost.SoulPointCost > 0)
        {
            costText.text += "<color=#D447FF>" + skillCost.SoulPointCost.ToString() + " SP</color>";
            SkillCostRoot.SetActive(true);
        }
    }

    /// <summary>
    /// Returns one line per stat modifier, laid out as condition + attribute + " " + modifier + " "
    /// + value. enhanceValue acts as a percentage multiplier, and modifiedValue comes from
    /// BuffSystem for the whole buff.
    /// </summary>
    public string GetStatsBuffText(StatBuffSO statsBuffSO, UnitStats casterStats, bool isCasterPlayer,SkillInstance addBuffSkill,int modifyValue = 0)
    {
        string result = "";
        int enhanceValue = this.GetSystem<BuffSystem>().GetBuffEnhanceValue(statsBuffSO, casterStats, isCasterPlayer,false, addBuffSkill);
        for (int i = 0; i < statsBuffSO.StatModifierConfigs.Count; i++)
        {
            var statsModifiyConfig = statsBuffSO.StatModifierConfigs[i];
            string statsCondition = "";
            if (statsModifiyConfig.StatsConditionType != StatsConditionType.None)
            {
                statsCondition = new LocalizedString("AttributeTable", statsModifiyConfig.StatsConditionType.ToString()).GetLocalizedString();
            }
            string attributeType = new LocalizedString("AttributeTable", statsModifiyConfig.AttributeType.ToString()).GetLocalizedString();
            string modifierTpye = new LocalizedString("AttributeTable", statsModifiyConfig.ModifierType.ToString()).GetLocalizedString();
            int modifiedValue = this.GetSystem<BuffSystem>().GetBuffModifiedValue(casterStats, statsBuffSO.Config.BuffID, addBuffSkill, modifyValue, null, isCasterPlayer);
            // ArmorBreak uses modifiedValue alone; every other buff uses base + perLevel ×
            // RealLevel + multiplier × modifiedValue. The result is then scaled by enhanceValue /
            // 100; e.g. base 10, perLevel 2, level 3, multiplier 0 and enhance 100 give 16.
            float actualValue = (statsBuffSO.Config.BuffID == BuffDB.ArmorBreak?
                modifiedValue :
                statsModifiyConfig.BaseValue + statsModifiyConfig.AddValuePerLevel * addBuffSkill.RealLevel + statsModifiyConfig.ModifyValueMultiplier * modifiedValue) * enhanceValue * 0.01f;
            // Percentage armor break is floored at -0.95 divided by the max layer count (at least
            // 1); with 5 layers the floor is -0.19.
            if(BuffSystem.IsPercentageArmorBreak( statsBuffSO.Config.BuffID))
            {
                actualValue = Mathf.Max(-0.95f / Mathf.Max(1, this.GetSystem<BuffSystem>().
                    GetBuffMaxLayer(statsBuffSO, casterStats, isCasterPlayer)), actualValue);
            }
            // Negative values switch to the modifier key prefixed with "N", and only the absolute
            // value is printed.
            if (actualValue<0)
            {
                modifierTpye = new LocalizedString("AttributeTable", "N" +statsModifiyConfig.ModifierType.ToString()).GetLocalizedString();
            }
            // The default is a whole number. Multiply types are fractions, so they are scaled by
            // 100; e.g. 0.15 becomes "15".
            string valueStr = Mathf.Abs( actualValue).ToString("N0");
            //意味着x%提升某个属性
            if(statsModifiyConfig.ModifierType == ModifierType.Multiply|| statsModifiyConfig.ModifierType == ModifierType.MultiplySeperate)
            {
                valueStr = Mathf.Abs(actualValue*100).ToString("N0");
            }
            // An Add to a non-Percent attribute prints a plain number, and "TenTimes" attributes
            // are divided by 10 with one decimal (25 gives "2.5"). Every other case, including all
            // Multiply types, gets "%" appended, so 0.15 becomes "15%".
            if(statsModifiyConfig.ModifierType == ModifierType.Add && !statsModifiyConfig.AttributeType.ToString().Contains("Percent"))
            {
                if (statsModifiyConfig.AttributeType.ToString().Contains("TenTimes"))
                {
                    valueStr = Mathf.Abs(actualValue*0.1f).ToString("N1");
                }
            }
            else
            {
                valueStr += "%";
            }
            result += statsCondition + attributeType + " " + modifierTpye + " " + valueStr + "\n";
        }
        return result;
    }

    /// <summary>
    /// Prefixes the localized tag hint to the tag list that SkillSystem formats.
    /// </summary>
    public string GetTagsStr(List<SkillTag> skillTags)
    {
        string result = new LocalizedString("GameInfoTable", "SkillTagsHint").GetLocalizedString();
        result += this.GetSystem<SkillSystem>().GetSkillTags(skillTags);
        return result;
    }
}
