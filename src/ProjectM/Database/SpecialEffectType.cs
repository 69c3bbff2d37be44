namespace ProjectM.Database
{
    /// <summary>
    /// Kinds of special effect that items and talents can grant. No member sets a value, so each
    /// member's number is its position counted from None. Inserting, removing or reordering a
    /// member changes the number of every member after it. That breaks any stored or
    /// Unity-serialized field holding the number rather than the name. Renaming a member changes
    /// its ToString and Enum.Parse text, so names stored as text would stop matching.
    /// </summary>
    public enum SpecialEffectType
    {
        /// <summary>
        /// Holds 0, the default for any field of this type that was never assigned, so an unset
        /// field reads as no effect.
        /// </summary>
        None,
        /// <summary>
        /// Numbering runs 1, 2, 3 from here: this member is 1 and AutoCastClickAtk is 2.
        /// </summary>
        WearTwoHandWithOneHand, // 单双手互相穿戴
        AutoCastClickAtk,  // 自动释放触发攻击
        TerrainClickDmg, // 在地形上攻击有一定几率造成真实伤害
        NoEquipSkillDmg, // [裸体] 技能伤害提升
        MoreSkillSlot, // + 技能槽
        ActiveSkillLifeSteal, // 技能伤害转为生命
        BaseAtkMaxRage, // 普通攻击增加怒气上限
        ExtraArmorToCrit, // 额外护甲值转变为一定比例的暴击伤害
        THStunSplash, // 锤子击晕溅射
        StrIgnite, // 火力全开
        MoreBleedDmg, // 流血增效
        StrHp, // 霸体增效
        RageMagicRed, // 怒气降低魔法抗性
        StrPhyDmg, // 力拔增效
        EndlessRage, // 不死狂怒
        SweepRage, // 连环怒气
        BlockArmor, // 格挡护甲
        TerrainEcho, // 地形共鸣
        EquipHammerStunLonger, // [舒尔岳格] 效果延长
        THSwordCritSplash, // 重剑暴击溅射
        IgniteChest, // [烙印]火焰印记
        IgniteHelmet, // [烙印]烈焰印记
        BaseAtkKillFrozenIntant, // 被冰冻时普通攻击立即击杀目标
        FrostBiteAtk,   // 冰霜撕咬
        RageArmor, // 铁血护甲
        RageSkillDmg, // 怒意技警
        InjureAtkCstSpd, // [损伤] 每 {0:0.#} Prg 每失去 {1}% 生命值，施放速度加速 {2}%
        AddFireDmg, // [增幅] 获得储存的火焰伤害，提升持续时间 {0}s
        ClickAllDmgRed, // [鲁勃国]锁甲 每3秒内有10%几率未命中任何伤害; 否则减少d0%伤害
        BaseAtkFakeStun, // 击晕
        BlockStun, // 格挡击晕
        SpreadIgnite, // 火焰蔓延
        PetDieAttack, // 原始魔源
        ProjectileSpdDmg, // 速度回旋
        MagicShield, // 魔力护体
        CastSumAtkSpd, // 祝福之力
        IgniteExplode, // 业火灼灭
        SecondaryThunder, // 闪电余晕
        CstTrinketSecChance, // 火光！
        ActiveSkillMagicSteal, // 生命汲取
        CritManaRegen, // 极速汲取
        IntAcu, // 心灵之力
        MpMagicDmg, // 魔灵汇聚
        TakedmgShieldRegen, // 冰渊之泉
        SumMagicDmg, // 通灵契约
        SumShield, // 护佑之力
        SumBaseAtkIce, // 血脉瘟疫
        IceRegen, // 宛生回旋
        HpFireDmg, // 死亡之舞
        ExplodeIgnite, // 浴火重生
        ShieldUseHpRegen, // 力场激荡
        ElementRing, // 聚灵之力
        FewPhyDmg, // 四两拨千斤
        MagicSurgeAtkSpd, // [狂潮]基础攻击加速
        MagicSurgeCstSpd, // [狂潮]法术施放加速
        IgniteHugeDmg, // 暴燃
        FreezeSpread, // 霜雾弥漫
        ThunderStun, // 电闪雷鸣
        ThunderTwiceCrit, // 双重暴击
        AllDmgToChaos, // 混乱之力
        SumDmgRed, // 自我牺牲
        SumDmgEn, // 凝聚之力
        DiseaseDmgRed, // [疠疫]免疫 d0%疫病伤害(自动转换为魔法增幅)
        BaseUseCstSpd, // 弓手之速
        DarkClick, // 漆黑
        ClickLifeSteal, // 夺命
        PetAtkSpdBuff, // 宠物狂暴
        KeenEyePossibleKeep, // 重复之箭
        ClickCanCrit, // 射固气贯
        DodgeIgnite, // 点燃
        DexToAtkSpd, // 知晓攻击
        PhyMagicClick, // 弓箭是重点，挥砍是辅助
        PoisonCanCrit, // 有毒的
        /// <summary>
        /// Carries the same note as BaseUseCstSpd, but the two are separate members with different
        /// numbers. Only the name and position tell them apart; the note carries no value.
        /// </summary>
        AccuToCstSpd, // 弓手之速
        PenetrateStun, // 直击
        PhysicAsMagic, // 魔化之箭
        CritMoreNonCritLess, // 瞄准
        NoHpRegen, // [水滴]失去 {0} HP恢复
        CantDodgeToArmor, // [铁锤]力量转为护甲
        ThronsLifeSteal, // 折磨
        CritBleedDouble,  // 放血
        BAtkPoisonSpread, // 流毒扩散
        ExtraDark, // 黑暗双倍
        DodgeTwice,  // 闪避2次伤害
        CritWeak, // 弓弱
        PetLSShare,  // 宠物生命分享
        PetGetPlayerThorns,  // 分享荆棘反射伤害
        SkillThorns, //  技能荆棘
        HelmetShieldToArmor, // [高耸巨盔]护盾宽容
        BlockSkill, // 克梅法术格挡
        BlockMagicSurge, // 纯魔化
        ThunderThorns, // 闪电荆棘
        ArmorThunderDmg, // 闪电威吓
        RageMagicDmg, // 激愤之力
        PhyMagIncOther, // [甲卫]自身物攻增幅转移到其他装备
        NoOtherSweep, // 单体致命
        LessHpRegenEnMore, // [水晶角] 生命再生系数每{0}s降低1%
        LessMpRegenEnMore, // [苦泉]蓝量再生系数每{0}s降低1%
        ThornsIgnite, // 火焰反噬
        IgniteSelf, // 火烧过瘾
        BaseAtkAsFire, // 普通攻击变成火元素
        PetIgniteAsPlayerCast, // 宠物点燃视为玩家施放
        HpUseShieldRegen, // 力场涌动
        ManaCostDmg, // [憎恶子嗣]使用mp时提升 {0}%魔法伤害
        FireDmgIncThorns, //  [噬火蜥]火伤反射
        StrMagicDmg, //  力无穷
        ThunderAccuracy, // 闪电命中
        BlockCastSpd,  // 冥想
        RageHpRegen, // 怒意洗礼
        RageAttackPower, // 无谓反击
        LessHpMoreDmgRed, //  [澄澈之境]生命值较低有免伤
        BloodBullet, // 血弹
        BloodBulletEnhance, // 血弹增幅
        StrHpRegen, // 肯定术
        TerrainArmor, // 黑土护甲
        AllUnitSpdUpAura, // 枭首旗[光环 效果]所有单位攻击速度增加 {0}%, 冷却缩减 {0}%
        AnotherBanner, // [绷带] 可以同时拥有异源旗帜
        NoWasteSweep, // 横劈浪费
        SummonInhBaseAtk, // [强制封印]召唤物继承玩家 {0}%基础攻击
        SummonHealCharacter, // 成为鹰身女妖
        SummonArmorBreak, // [龙牙刺] 破甲弱点
        HitStunRegenHp, // 击晕恢复血量
        SpartanSoul, // 斯巴达之魂
        HitStunTargetExplode, // 高温爆炸
        /// <summary>
        /// Counting from None at 0, this member is 125.
        /// </summary>
        FireToIce, // 冰火

        /// <summary>
        /// The blank line above takes no number, so this member is 126, one past FireToIce.
        /// </summary>
        DodgeBaseAtk, // 急冲
        ChestArmorToShield, // [贵精咒甲] 护甲转化为射击护盾
        BaseAtkFreeze, // 极度冰冷
        ClickSweep, // 全方位攻击
        DodgeArmorMax, // 麻布破甲
        HpToAttack, // 血铸战力
        BleedSplash, // 纷升沓至
        BaseAtkAccuHit, // 盲攻命中
        SoloCanHasPet, // 召唤宠物
        BleedAttackSpeed, // 血性攻速
        ChaosClick, // 弓箭混沌
        SumASCSUseMax, //我是人材盔
        TerrainHitLessDodge, // 沾地的弓
        GlovesShieldToArmor, // [小绵绵布手巾] 射击护盾转化为护甲
        LowShieldHighAS, // 还手有力
        NonStopShield, // 有一个护盾就行.jpg
        MagicSurgeAP, // 额外魔化
        PetSkillMpSteal,  // 宠物技能法力偷取
        SumInhProj, // 界外之弓
        PoisonPen, // 我是谁笔
        StatsResistElement, // [血依恋] 自带性能随机元素抗性 28%~97%, 且转移到其他装备
        LowestStatsDmg, // [赤雷]显性強化
        NoWeaponReq, // 裸体卷轴
        NonConsistLowDmg, // [暴击常数]随机倍数扩大
        LockCirt, // [颅骨] 暴击概率强制为100 % and 暴击减半
        ChaosEleEffect, // 混沌之力
        RegenArmorShield, // 双抗再生
        NoBlock, // [破盾]阻止格挡盾牌持续时间
        PetDefen, // 考虑带个宠物栓狗?
        AttakBleedAs,
        KeenEyeCritDmg, // 瞄准增爆
        BleedCrit, // 流血增爆
        AllSkillDark, // 黑暗之力
        PoisonRegenMana, // 寒毒攻心
        PoisonRedAP, // 寒毒无法力
        PoisonLayerAddDmg, // 厄运缠绕
        PoisonBecomeArea, // 梭镖飞寒
        KeenEyeProjDmg, // 邪眸
        ProjMark, // 有来有回
        ProjMarkEnhance, // 有来有回Plus
        InspirePet, // 战宠共生
        InspirePetEnhance, // 战宠交融
        PetHunt, // 猎人战宠
        MagicSurgeThunder, // 雷浪
        MagicSurgeFire, // 炎浪
        MagicSurgeIce, // 冰浪
        IgniteFreezeThunder, // 元素引动
        RepeatCastEnhance, // 二元
        StaffGem, // 魔方聚核
        ElementPattern, // 魔文共鸣
        ElementPatternEnhance, //  魔文贯通
        ElementEffectRegenShield, // [元素速结] {0}% 给被施加的元素一层粒子
        BaseAtkSecCast, // [二重施法]
        HasShieldHpNoRed, // [硬弓玄甲]拥有盾牌时承受生命值伤害不会被减免
        HpToCritDmg, // [灭绝]血量转暴击伤害
        ChaosBleed, // 惊棘止战者
        SingleStrongSum, // 单体压制
        SummonAmountDmg, // 并肩作战
        SummonBaseAtkIgnite, // 灾厄
        SummonIgniteAsPlayer, // 火力兼备
        SummonDieIncPDmg, // 这个仇恨我们必须报!
        BaseAtkNoCostKeenEye, // 动惊风雨泣
        TorChestAscensionStone,
        TorChestLegend, // [Boss恩赐]
        ChaosMassac, // 无差别屠戮
        QuestEpicRef,
        QuestLegendRef,
        BossLegend, // 传说烙印
        TorAdvTicket, // 催化烙印
        MsSkillAccuHit, // 魔化恶灵
        RageBaseAtk, // 弩兵怒意
        HpNoRegen, // [缺血症]生命恢复-1%
        IgnoreDeath, // 猫猪不耻
        InjureRegenHpPotion, // 嗜血重伤
        CritRegenMaxHp, // [铁银甲胄]强行暴击触发生命再生
        StrNoHp, // [力霸码头]生命值降低，二级霸体降低更多
        StrToProjDmg, // [铁兀迈卡]力量加成增加弩矢伤害
        DeadGainArmor, // 死亡抵挡
        DoubleStunSplashDmg, //  重击增幅
        OverKillToTwoUnit, // [动怒]击杀单位溢出部分伤害伤害
        RogueBootsDodgeDark, // [生发水靴]闪避时获得黑暗
        PetSharePlayerTarget, // 宠物指引
        IgnorePoison, // 纯毒伤害无视
        EleToPoisonDmg, // 极性偶变
        ChargeRelese,
        CastRedCD, // [高能聚合器] 施法冷却减少
        GainArmorBaseOnMp,
        ShiledUseMpRegenEn,
        RegenMpPoitonCast,
        BaseAtkChaos, // 普攻变色
        BastAtkRandom,
        IgnoreFrozen,
        ReverseFreezeBuff,
        SumHpToShield, // 兀提献祭
        ShieldToSumMag, // 兀提共鸣
        SumGetPotionEffect, // 兀提结晶
        ThunderApplyFreeze, // 雷冻之力
        SkillRedDodge, // [闪餍之靴]技能返还闪避
        AccuIncProj,
        IgnoreDeathWithPet,
        PetAtkNoDodge,
        PotionKnife,
        StrExtraClick,
        CritThunder,
        ProjKillRegen,
        ProjPenCrit,
        SoulHarvest,
        SoulMag,
        DiseaseCrit,
        ProjSizeDmg,
        RemovePhyEle, // 纯粹的力量
        BlockBaseAtk, // 格挡普攻
        SplashStun, // 击靶
        BaseAtkDefHit, // 击其不备
        ClickPoisonDmg, // 用身上剧毒的武器打它
        ProjHuge,
        ClickEffectProj, // 扩射
        TakeSkillRegenHp,
        TakeSkillReduceAP,
        EquipOnly,
        StrToAp, // 力量转魔
        DexToAts, // 敏捷转速
        IntToAreaRange, // 感知转域
        ArmorThorn,
        PoisonEleResist, // 苦味终结
        SumTemSpd, // 驱策
        ExMpRegenHp, // 血脉打流[蓝量再生转生命再生]
        ExHpRegenMp, // 血脉打流[生命再生转蓝量再生]
        HpRengeEnTenS, // [学徒枕]后 每秒叠加力量 直到最多叠到30
        Tetanus, // 破伤风杆
        PotionSumWontDie, // 瀕死补救
        CastFreezeSelf, // 冻结施法者
        BaseAtkIncAp, // 「火力全开」的普通攻击还有 ___% 魔法攻击成分，「魔法之潮」增幅时，额外会获得 __% 魔法伤害。
        PetSkillBleed, // [战争寡妇] 宠物技能有 {0}% 概率点燃对方，造成 {1} 倍法术伤害，持续7秒
        IgniteIncIgnite, // [火光！]+[烈火增攻] 武器+[火光！]={0}
        PenIgniteTarget, // 穿透点燃
        SumAddAllFreeze,
        SkillStunCArmorBreak,
        RepeatSkillBaseOnShield, // 细鳞蜥[二元]触发盾牌量+【盾牌】[低盾高速]({0})
        ManaIncPetDmg, // 「魔宠战力」还有 ___% 魔法伤害成分，「魔法之潮」增幅时，额外会获得 __% 魔法攻击，若「魔宠战力」同时增幅，则有 _% 概率再造成 _% 额外魔法攻击。
        IgnoreIgnite, // 难点燃
        TriSumSkill, // 三重召唤
        BaseAtkCurMpDmg, // 「焦虑的旅行者」使用当前蓝量 +{0}% 基础攻击的魔法伤害
        AimingStanceOnBow, // 瞄准姿态
        SweepDmgEnh150, // 散射强化 • 增强
        PlagueDmgEnh50, // 瘟疫强化 • 增强
        MpIncByHpAmt, // 「丹砂轮」还有 {0}% 概率用 {1}% HP 代替 MP，增幅月 {2}% 的 MP，上限 {3}%
        IgnoreMpCost, // 「卡禅之愤」还有 {0}% 概率继续发射箭术技能，不消耗蓝量
        ExplodeDmgEnh50, // 爆破增强
        PoisonDmgEnh50PerStack, // 剧毒增强
        SweepDealIceMagDmg, // 「寒冰权柄」额外触发 1 次伤害相当于散射伤害 {0}% 的冰冷魔法伤害
        BaseAtkDealIgniteDmg, // 「烈火余晕」还有 ___% 概率受普攻施加的【点燃】总烧伤(低于 100层) × 0.5 充能加成(10s) - {1}% 基础攻伤。
        EatLegendItem, // 「魔源合合」额外吸收 1 个传说装备并逐个随机词缀数量 +x
        OathkeeperThunderInfusion,
        OathkeeperShieldStrike,
        LightbringerCycle,
        LightbringerConductiveShield,
        LightbringerShieldBreakMana,
        LightbringerCycleMastery,
        OathbreakerConversion,
        OathbreakerDarkConduct,
        OathbreakerShieldSacrifice,
        OathbreakerFalseShield,
        OathbreakerShieldBreakFrenzy,
        BulwarkWall,
        BulwarkWallCapacity,
        BulwarkSteelFaith,
        BulwarkHeavyBuffer,
        BulwarkBlockShield,
        BulwarkImmovable,
        ThornguardBlockScaling,
        ThornguardTotalDamage,
        ThornguardArmorBreak,
        ThornguardShieldLeech,
        ThornguardShieldDamage,
        ThornguardStunnedDamage,
        ThornguardCritical,
        WeakestTargetDefense,
        StrongestSelfDefense,
        TwinPotion,
        GreaterHitAegis,
        DoubleCastCharge,
        OverkillShield,
        SwapLifeShield,
        SteadyCritical,
        ExcessResistPenetration,
        ElementCycle,
        AzureScepterReprisal,
        VioletScepterOverkill,
        IroncladHeavyBuffer,
        DuelistPrecisionBlock,
        DuelistBlockCounter,
        GladiatorBlockCounter,
        DuelistDualSplash,
        GladiatorDualSplash,
        AlchemistGoldMastery,
        FighterArmorBreak,
        MonkAccuracyStrike,
        MartialAccuracyStrike,
        OmniarchEquipmentResonance,
        OmniarchTalentInsight,
        OmniarchTalentAscension,
        OmniarchMinorBalance,
        OmniarchBalance,
        PolymathGildedStrike,
        AlchemistGildedStrike,
        DuelistWarIntent,
        GladiatorDeathDance,
        OmniarchAgilityConversion,
        PolymathBalance,
        PolymathGoldQuickCast,
        PolymathGoldFastCast,
        AlchemistGoldFastCast,
        AlchemistValueBlast,
        PolymathValueBlast,
        FighterPrecisionDisrupt,
        PolymathGoldGuard,
        AlchemistGoldGuard,
        PolymathAttributeConversion,
        OmniarchAttributeConversion,
        DuelistCriticalHaste,
        MonkDodgeHaste,
        DuelistBlockGuard,
        FighterPursuit,
        FighterBlockFocus,
        FighterBlockMomentum,
        MonkCombo,
        MonkEighthStrike,
        MartialCombo,
        MonkUnarmoredDodge,
        MonkInsight,
        MonkWeakpoint,
        MartialInsight,
        DuelistCombo,
        GladiatorCombo,
        DuelistSwordDance,
        DuelistFollowUp,
        FighterPierce,
        MonkDodgeStrike,
        MonkForms,
        MonkFormCritBoost,
        MartialCrane,
        MartialForms,
        MonkDodgeReflect,
        MartialDodgeReflect,
        CultivatorIllusion,
        CultivatorResonance,
        CultivatorAfterimage,
        CultivatorCausality,
        CultivatorVolley,
        EngineerTurret,
        EngineerTurretCalibrate,
        EngineerTurretLink,
        EngineerTacticalBlast,
        ArtilleryTurret,
        ArtilleryExplosion,
        ArtilleryGiant,
        ArtilleryLink,
        ArtilleryVolley,
        ArtilleryAura,
        EngineerEmergency,
        EngineerMech,
        EngineerMechOverclock,
        ArtificerArmorForm,
        ArtificerShieldRebuild,
        ArtificerFlameCore,
        /// <summary>
        /// This member is 392. CareerTalentBalance, after the blank lines and the section note, is
        /// 393.
        /// </summary>
        ArtificerEmergencyDodge,


        // Class Refactor - Career Specialized Order Migration Effects
        CareerTalentBalance,
        /// <summary>
        /// This member is 394, and the numbering runs on through EchowoodLoneTargetDamage at 409.
        /// </summary>
        WindtrailInsight,
        WindtrailDesperateWind,
        WindtrailRelentlessBlades,
        WindtrailSunpiercer,
        WindtrailShadowCounter,
        WindtrailBloodDebt,
        StarweaveTriadCrown,
        StarweaveStarlitAegis,
        StarweaveElementalFission,
        StarweaveEternalField,
        StarweaveTwinCast,
        StarweaveMachineResonance,
        NightglassCriticalShieldBypass,
        BastionHalfArmor,
        DawnspikeHighHealthDamage,
        /// <summary>
        /// Last member, at 409. New effects appended after it leave every existing number
        /// unchanged.
        /// </summary>
        EchowoodLoneTargetDamage,
    }
}
