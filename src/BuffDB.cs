/// <summary>
/// Ids are compared with BuffSO.Config.BuffID, and lookups return the first match, so each value
/// must name one effect.
/// </summary>
public class BuffDB
{
    //=============各类药水=========================================================================================================
    public const int HpPotionBuff = 0;                //大生命药水状态
    public const int MpPotionBuff = 1;                //大魔力药水状态
    //=============通用的状态效果定义============================================
    public const int StunBuff = 2;         //眩晕状态
    /// <summary>
    /// GetConditionLayer gives this id special handling through BuffSystem.IsArmorBreak.
    /// </summary>
    public const int ArmorBreak = 3;     //破甲状态
    public const int CompleteArmorBreak = 4; //完全破甲状态
    //=============普通dot============================================
    public const int BleedBuff = 5;     //【狂怒战士】类流血状态
    public const int Ignite = 6;   //【炎华术·引燃】燃烧状态
    //=====全局buff
    public const int CourageBuff = 7;//全局buff
    public const int OilBuff = 8;//油状（燃烧加强）
    public const int FreezeBuff = 9;//晕眩+1
    public const int FrozenBuff = 10;//冰冻状态
    public const int ThunderBuff = 11;//雷击状态
    public const int ThunderEnhance = 12;//雷击增强buff
    public const int FrozeEnhance = 13;//冰冻增强buff
//==================================战斗专精阶段buff===============================
    public const int FuryBuff = 14; // 凶化附魔buff
    public const int StrongBuff = 15; // 强化附魔buff
    public const int StickyBuff = 16; // 沾黏附魔buff
    public const int PlagueBuff = 17; // 瘟疫附魔buff

    public const int MoraleBuff = 18; // 士气buff
    public const int KeenEyeBuff = 19; // 敏锐之眼buff：命中、暴击增加，闪避降低
    public const int HuntingHornBuff = 20; // 猎角buff
    public const int AimingStanceEnhanceBuff = 21; // 将军瞄准架势
    //=====================各流派共性buff（职业武器）
    public const int DarkBuff = 22;// 暗蚀状态
    public const int PoisonBuff = 23; // 中毒状态
    
    public const int BeastChopBuff = 24; // 双手剑双击斩击标记
//====================猎人buff
    public const int FranticBuff = 25;
    
    public const int SecretRealmWeakBuff = 26; // 秘境虚弱BUFF
    public const int SecretRealmSuperDefenseBuff = 27; // 秘境版超级防御BUFF
    public const int SecretRealmSuperResistanceBuff = 28; // 秘境版超级抗性BUFF
    public const int SecretRealmSuperRage = 29; // 秘境版超级怒气BUFF
    public const int SecretRealmHuntingMarkBuff = 30; // 秘境版标记BUFF
    public const int RageBuff = 31; // 怒气BUFF
    
    //============================符文专用buff====================================
    public const int BlockArmorBuff = 32; // 格挡破甲buff
    public const int FireDmgRed = 33; // 火系伤害减免buff
    public const int FireDmgRedAura = 34; // 火系伤害减免aura buff
    public const int IgniteChest = 35; // 炎灵之心点燃状态
    public const int IgniteHelmet = 36; // 炎灵头盔点燃状态
    public const int AbsorbArmorBuff = 37; // 吸收破甲buff
    public const int BerserkerClickBuff = 38; // 狂战士的呐喊触发状态
    public const int CourageBannerAura = 39; // 勇气旗帜
    public const int BloodThirst = 40; // 嗜血状态
    public const int MonsPowerAscension = 41; // 魔王的力量
    public const int IceDmgRed = 42; // 冰系伤害减免buff
    public const int IceDmgRedAura = 43; // 冰系伤害减免aura buff
    public const int ThunderDmgRed = 44; // 雷系伤害减免buff
    public const int ThunderDmgRedAura = 45; // 雷系伤害减免aura buff
    public const int DarkDmgRed = 46; // 暗系伤害减免buff
    public const int DarkDmgRedAura = 47; // 暗系伤害减免aura buff
    public const int SecretRealmBothSidesSufferBuff = 48; // 两界之痛buff
    
    //hk
    
    public const int FireEnhance = 49; // 火系增幅buff
    public const int SwiftMagic = 50; // 魔法迅速buff
    public const int ThunderShield = 51; // 雷盾buff
    public const int Warcry = 52; // 战吼buff
    public const int BoilingBlood = 53; // 锅开血腾buff
    //==============各类法杖============================
    //透视法杖
    //风暴法杖
    public const int CastSumAtkSpd = 54; // 施法者增加攻速
    //火杖无
    //魔王法杖-
    //元素指环
    public const int ElementRingFire = 55; // 火系元素指环
    public const int ElementRingIce = 56; // 冰系元素指环
    public const int ElementRingThunder = 57; // 雷系元素指环
    public const int SecondaryThunder = 58; // 二次雷击buff
    public const int CastSumAtkSpdTrigger = 59; // 施法者增加攻速触发器
    public const int SecondaryThunderTrigger = 60; // 二次雷击触发器
    public const int CritManaRegenTrigger = 61; // 暴击回蓝Buff
    public const int TakeDmgShieldRegenTrigger = 62; // 受到伤害恢复护盾
    public const int SumBaseAtkIceTrigger = 63; // 施法者攻击冰冻触发器
    public const int IceRegenTrigger = 64; // 回血概率触发器
    public const int ExplodeIgniteTrigger = 65; // 爆裂火焰触发器
    public const int ElemRingFireTrigger = 66; // 元素戒指火系触发器
    public const int ElemRingThunderTrigger = 67; // 元素戒指雷系触发器
    public const int ElemRingIceTrigger = 68; // 元素戒指冰系触发器
    public const int MagicSurge = 69; // 魔法涌动触发器
    public const int ThunderStunTrigger = 70; // 雷击眩晕触发器
    public const int SumDmgCastSkillTrigger = 71; // 施法。。。。
    public const int SumDmgEn = 72;
    public const int SumDmgBaseAtkTrigger = 73;
    public const int SacrificeofWrath = 74;
    public const int PetAtkSpdTrigger = 75;
    public const int PetAtkSpd = 76;
    public const int CritWeakTrigger = 77;
    public const int CritWeak = 78;
    public const int ExtraDarkTrigger = 79;
    public const int VenominfusionTrigger = 80;
    public const int LightningInfusionTrigger = 81;
    public const int DarkInfusionTrigger = 82;
    
    //=======================================
    //侦察兵
    public const int Smoke = 83;
    public const int Bounty = 84;
    public const int BountyTrigger = 85;
    public const int PhyIncMagTrigger = 86;
    public const int MagIncPhyTrigger = 87;
    public const int PhyIncMag = 88;
    public const int MagIncPhy = 89;
    //泰坦行囊，火龙剑，元素披风，神滴大磨刀，被包围的剑，元素纹章
    public const int BlockMagicSurgeTrigger = 90;
    public const int BlockArmorTrigger = 91;
    //落冷霜
    public const int FrostPlague = 92;
    public const int HeatPlague = 93;
    //尸魂披风
    public const int StoreEnergy = 94;
    //混沌骰子
    public const int SoulMadness = 95;
    //先知披风
    public const int Vision = 96;
    // 巫毒精华: 树灵ap
    public const int SufferingChants = 97;
    //=============
    public const int SoulboundArmament = 98;
    //bat: 12
    public const int RotPlague = 99;
    //元素图腾，嗜雷图腾 - 长按右键施法
    public const int FireDmgIncThornsTrigger = 100;
    public const int FireDmgIncThorns = 101;


    //混沌心脏
    public const int HpPotionRegenShield = 102;
    //火焰皮肤
    public const int FlameSkin = 103;
    //下落虚弱剑匣
    public const int FranticRageLifeReduce = 104;
    //炎华杖
    public const int LifeFire = 105;
    //六阶暴击通用
    public const int FirePowerTrigger = 106;
    public const int IcePowerTrigger = 107;
    public const int ThunderPowerTrigger = 108;
    //炎华十字
    public const int FinalHope = 109;
    //蓄能之铠
    public const int AbsorbArmorTrigger = 110;
    //流光之剑
    public const int PneumaticsTrigger = 111;
    public const int Pneumatics = 112;
    //追猎双刃剑
    public const int BountyHunterTrigger = 113;
    public const int BountyHunter = 114;

    //流光之剑,影盾,眩晕之戒 - 长按右键施法
    public const int ShadowTrigger = 115;
    public const int BlockCastSpdTrigger = 116;
    public const int BlockCastSpd = 117;
    public const int AllUnitSpdUpAura = 118;
    public const int AllUnitSpdUp = 119;
    public const int SummonArmorBreakTrigger = 120;

    //混沌巨剑 - 长按右键施法
    public const int BaseAtkFreezeTrigger = 121;
    public const int SummonHealPlayerTrigger = 122;
    public const int TerrainArmorTrigger = 123;
    public const int TerrainArmor = 124;
    public const int SummonArmorBreak = 125;
    public const int BreakStrikeArmorBreak = 126;
    public const int BleedAttackSpeedTrigger = 127;
    public const int BleedAttackSpeed = 128;
    public const int TerrainHitLessDodgeTrigger = 129;
    public const int TerrainHitLessDodge = 130;
    public const int PenetrateStunTrigger = 131;
    public const int PoisonPenTrigger = 132;
    //矛阵
    public const int LanceTrustArmorBreak = 133;
    //鱼刺
    public const int AttakBleedAs = 134;
    public const int AllSkillDarkTrigger = 135;
    public const int PoisonRedAP = 136;
    public const int ProjMark = 137;
    public const int PetHunt = 138;
    public const int IgniteFreezeThunderTrigger = 139;
    public const int ElementPattern = 140;
    //弓系
    public const int SingleStrongSum = 141;
    //lol野牛Buff
    public const int SummonAmountDmg = 142;
    public const int SummonBaseAtkIgniteTrigger = 143;
    //lol墨鱼Buff
    public const int SummonDieIncPDmgTrigger = 144;
    public const int SummonDieIncPDmg = 145;
    //bat buff:激励
    public const int InspirePet = 146;
    //弓系 - 长按右键施法
    public const int ProjMarkTrigger = 147;
    public const int InspirePetTrigger = 148;
    public const int HellFireCast1 = 149;
    public const int ThunderBirdCast = 150;
    public const int SiphonBladeTrigger = 151;
    //元素裁决者
    public const int ArcaneCurse = 152;
    //死灵祭祀
    public const int DeadGainArmor = 153;
    //猎人靴子
    public const int RogueBootsDodgeDarkDodge = 154;
    public const int RogueBootsDodgeDarkDark = 155;
    public const int ThunderApplyFreezeTrigger = 156;
    //战士靴子
    public const int PetAtkNoDodge = 157;
    public const int SkillRedDodgeTrigger = 158;
    public const int SkillRedDodge = 159;
    //打断
    public const int SpellInterruption = 160;
    public const int CritRegenMaxHpTrigger = 161;

    //bat buff
    public const int HowlBuff = 162;
    public const int WolfAtkIncrease = 163;
    public const int BoneDragonDmgIncrease = 164;
    
    // ====== BO1饰品效果 ======
    public const int CritThunderTrigger = 165; // 贪婪幼雏针：大魔力药水和大生命药水的领主Buff
    public const int ProjPenCritTrigger = 166;
    public const int ProjPenCrit = 167; // 旧梦手套
    public const int SoulHarvest = 168; // 猎魂手套
    // ====== 异变扭曲之环战斗专精效果 ======
    // 猎人
    public const int TakeSkillRegenHPTrigger = 169; // 生命汲取：受到技能伤害回血

    public const int TakeSkillReduceAPTrigger = 170; // 技能攻击施加神格减少
    public const int TakeSkillReduceAP = 171; // 神格减少
    public const int MagicalDamageReduce99Aura = 172; // 敌方光环近战伤害降低99%
    public const int PhysicalDamageReduce99Aura = 173; // 敌方光环魔法伤害降低99%
    // 物理 BUFF：50伤害降低，技能不移除，无限时长
    public const int MagicalDamageReduce99 = 174; // 魔法伤害降低99%
    public const int PhysicalDamageReduce99 = 175; // 物理伤害降低99%
    // 人偶师
    public const int PetCritAtkSpeedTrigger = 176; // 人偶师：暴击增益
    public const int PetCritAtkSpeed = 177; // 人偶师：暴击增加攻速

    public const int PetTakeDmgIncArmorTrigger = 178; // 人偶师近战伤害破甲
    public const int PetTakeDmgIncArmor = 179; // 近战伤害增加

    public const int PetNorAtkRegenMP = 180; // 人偶师回蓝
    public const int PetIgnoreEleResist = 181; // 符文：莱娜的狂怒
    public const int PetIncAtkSpdAura = 182; // 符文：司令之印
    public const int PetIncAtkSpd = 183; // 符文：司令之印攻击速度 BUFF

    public const int PetIncCastSpdAura = 184; // 符文：圣堂之夕攻击速度 BUFF
    public const int PetIncCastSpd = 185; // 符文：圣堂之夕施法速度 BUFF

    // 物理 BUFF：闪避提升（暂不设置层数）
    public const int PetDodgeInc = 186; // 人偶师闪避提升
    // 物理 BUFF：爆炸效果
    public const int PetDieRegenPlayer = 187; // 人偶师死亡回复
    public const int PetExtraNorAtkCnt = 188; // 人偶师90%额外普通攻击
    public const int PetNoMpConsume = 189; // 道具逆转：普通攻击不移除 BUFF
    public const int PetTakeDmgAtkTrigger = 190; // 触发向身上击中的敌人施加减攻 BUFF

    // 战士
    public const int PetBaseAtkStunTrigger = 191; // 战士：WolfAtkStunBuff
    // 战士：破甲降低近战攻击（数值按破甲值）
    // 战士：免疫中毒
    public const int PoisonEleResist = 192; // 人偶师免疫中毒
    public const int SumTemSpd = 193; // 塔内召唤物速度提高100%
    public const int HpRengeEnTenSTrigger = 194; // Hp<30%，回复太阳光玺
    public const int HpRengeEnTenS = 195; // HpRengeEnTenS
    public const int Tetanus = 196;

    public const int CastFreezeSelfTrigger = 197;
    public const int BaseAtkIncApTrigger = 198;
    public const int BaseAtkIncAp = 199;
    public const int IgniteIncIgniteTrigger = 200;
    public const int IgniteIncIgnite = 201;
    public const int DaggerComboArmorBreak = 202; // CDaggerComboArmorBreak,
    public const int ProtectiveWarCrySup = 203; // CProtectiveWarCrySup
    public const int AimingStanceProjDmg = 204;
    //m_ 巫医
    public const int DemonGas = 205;//m_ 魔瘴术
    public const int BlademailThorn = 206;
    public const int IronFilings = 207;
    public const int Provoke = 208;//m_ 挑衅
    public const int Bandage = 209;//m_ 绷带

    // Iron Armor stats (+1000 HP weak)
    public const int IronArmorStats = 210;
    public const int IronArmorTrigger = 211; // +50% Phy/Mag trigger
    //m_ 格挡等
    public const int Guard = 212;//m_ 格挡等
    public const int SpellCounter = 213;//m_ 咒术反弹格挡

    public const int StabilizeFrontStats = 214;
    public const int StabilizeFrontTrigger = 215; // 参数配置用
    public const int Haozhenbafang = 216;
    public const int RadiantFrenzy = 217;
    public const int CrossSlashArmorBreak = 218;
    public const int CrossHowl = 219;

    public const int DodgeAndHpReInc = 220;
    public const int SpearTerrainArmorBreak = 221; // 地刺破甲
    public const int TearSpearArmorBreak = 222; // 破力之矛破甲
    public const int AtkBleedIncAcc = 223;    // 鲜血之眼提高命中
    public const int Linzhenyidai = 224;      // 回血无
    public const int AtkSpdIncTrigger = 225;  // 攻速提高
    public const int ChemicalRage = 226;      // 纯粹之恨
    public const int DarkRoseTrigger = 227;   // 毒
    public const int CorrosionArmorBreak = 228;   // 腐蚀星标15层额外破甲 第6层起+10%伤 
    /// <summary>
    /// No id uses 229.
    /// </summary>
    public const int TwiningVines = 230;      // 缠绕藤蔓

    public const int AtkSpdIncTriggerArmorBreak = 231; // 傲慢徽章：已两层，再-减少1%破甲，每秒生成一次，持续10seg
    public const int Silence = 232; // 禁魔之刃禁锢徽章沉默

    // 永恒之塔战斗专精
    // 铁壁
    public const int TempleIronWallStats = 233; // 铁壁自身：50%减伤 + 50%回血
    public const int TempleIronWallTrigger = 234; // 铁壁触发：1秒外壳层、1.5秒冲撞眩晕
    // 完美圣盾
    public const int TemplePerfectBlockStats = 235; // 完美圣盾：120%格挡值
    public const int TemplePerfectBlockRageTrigger = 236; // 完美圣盾格挡触发AoE 降低伤害

    // 圣埃德加的庇佑
    public const int TempleHolyCrossResistance = 237; // 圣光庇护：全抗提高10%，最多叠3层
    public const int TempleHolyCrossAura = 238; // 圣光光环：每次攻击命中叠加，最多3层

    // 裁决之链（重做：光环基础测试）
    public const int TempleJudgmentMark = 239; // 裁决标记光环：每秒-0.2%攻速，最高10层=-15%

    // 圣光结界（重做：光环与释放机制）
    public const int TempleHolyBarrierSlow = 240; // 圣光结界：范围内-10%攻速移速/10%闪避/20%会心

    // 圣光灌注（眩晕转伤替换光环）
    public const int TempleHolyInfusionStats = 241; // 圣光灌注自身加成
    public const int TempleHolyInfusionHitTrigger = 242; // 被击中时转化概率HP
    public const int TempleHolyInfusionPower = 243; // 自爆技能转化倍率

    // 噬咬之链
    public const int TempleStunLink = 244; // 噬咬之链BUFF
    public const int TempleDetonationVulnerability = 245; // 衰变易伤BUFF

    // 神盾术 - 欧米尼亚战斗专精
    // 奥姆尼亚；绝招致盲（跟随攻速）
    public const int TempleShieldDescentStats = 246; // 神盾下降自身buff
    public const int TempleShieldDescentBlockTrigger = 247; // 神盾下降被攻击时触发
    public const int TempleShieldDescentEnd = 248; // 神盾下降结束减速标记
    public const int TempleShieldDescentCounter = 249; // 神盾下降结束破防+反击标记

    // 以耀者
    public const int OathbreakerFalseShield = 250; // 虚假圣盾：以圣骑士专精伤害的 300%，持续 8 秒，冷却45秒
    public const int OathbreakerFrenzy = 251; // 幽暗神庙：使用以耀者武器的技能时进入狂热状态，收到的伤害增加 30%，持续 12 秒，冷却45秒
    public const int BulwarkWall = 252; // 铜墙铁壁
    public const int ThornguardArmorBreak = 253; // 棘刺护卫
    public const int LightbringerMorning = 254; // 拂晓使者
    public const int LightbringerEvening = 255; // 暮色使者
    public const int SpearArmorBreak = 256;
    public const int WarIntent = 257; // 战意
    public const int OmniarchAgility = 258; // 全能战士:更快的施法速度，头部格挡时，增加 60% 的物理和魔法伤害
    public const int GoldFastCast = 259; // 黄金决斗者：26、27和32层时:减少 5%的施法时间
    public const int GoldGuardShield = 260; // 黄金决斗者：25层:格挡额外增加25%的格挡值
    public const int GoldGuardDodge = 261; // 黄金决斗者：16层：格挡50%几率闪避
    public const int DuelistCriticalHaste = 262; // 胜利决斗者：暴击增幅10层，减少1%的施法时间
    public const int MonkDodgeHaste = 263; // 胜利决斗者：闪避增幅10层，减少5%的施法时间

    public const int DuelistBlockGuard = 264; // 胜利决斗者：格挡增幅10层，格挡额外增加1%的格挡值
    public const int MonkCombo = 265; // 武技，无
    public const int MonkInsight = 266;
    // 苦行者
    public const int AsceticIceArmor = 272; // 苦行者：伤害后破甲,冰系攻击使己方范围抗性增加
    public const int AsceticDarkErosion = 273; // 苦行者：暗凌波动 中多次造成伤害计数 - 暗凌波动 造成伤害 中侵蚀层数计数
    public const int AsceticRapidHits = 274; // 苦行者：落拳打击 中多次造成伤害计数
    public const int AsceticInnerEye = 275; // 苦行者：心眼 中多次造成伤害计数，无目标计数>=1时 未受到伤害计数
    public const int AsceticBoneCrush = 276; // 苦行者：碎骨伤：无层数，命中破甲
    public const int AsceticWeakness = 277; // 苦行者：玄冰击伤 中多次造成伤害计数，layer>=2，使己方范围抗性增加 2
    public const int AsceticShadowBreak = 278; // 苦行者：暗影拳击 中多次造成伤害计数，endTime时layer<3，随机取消一个伤害计数
    public const int AsceticVoidBody = 279; // 苦行者：虚空行者 中多次造成伤害计数
    public const int AsceticVoidSeal = 280; // 苦行者：虚空·封印之手 中多次造成伤害计数
    public const int AsceticPreciseStance = 281; // 苦行者：武者式 中多次造成伤害计数
    public const int AsceticJudgment = 282; // 苦行者：裁决之心 中多次造成伤害计数
    public const int AsceticAccuracyConversion = 283; // 苦行者：精准转化 中多次造成伤害计数
    public const int AsceticConversionHits = 284; // 苦行者：转化架式 中多次造成伤害计数
    public const int AsceticFinish = 285; // 苦行者：终结武道 中无伤害计数且，多词暴击计数
    // 奇术师
    public const int ArtificerRecycle = 286; // 重启程序 再生功效(无)
    public const int ArtificerEnhancedBarrel = 287; // 强化枪管 中施法加速计数
    public const int ArtificerElementalEmpower = 288; // 元素赋能 （无）
    public const int ArtificerLeak = 289; // 渗漏表层组件 中火F术达到5或10层后，额外命中负荷悬空会留下1bout buff
    public const int ArtificerSuperConduct = 290; // 超级导电装置 中雷闪触发3次后临时攻速buff
    /// <summary>
    /// RefreshBuff hands caster, skill and level to the newest application for this id, whatever
    /// its add type.
    /// </summary>
    public const int ArtificerFireStorm = 291; // 火焰风暴(绝技) 攻击速度临时buff

}
