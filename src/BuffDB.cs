/// <summary>
/// Holds the numeric buff ids that the rest of the buff code compares against BuffSO.Config.BuffID.
/// UnitBuffs finds buffs by these numbers in GetBuffInstance, HasBuff, GetBuffLayer,
/// GetConditionLayer and RemoveBuff, and RefreshBuff tests one of them directly. Every member is a
/// public static int field with an initializer, and none is const or readonly. Matching is by
/// number alone, so a value here must equal the BuffID stored on the asset it names. Two assets
/// that share a value cannot be told apart by those lookups.
/// </summary>
public class BuffDB
{
    //=============各类药水=========================================================================================================
    public static  int HpPotionBuff = 0;                //大生命药水状态
    /// <summary>
    /// Values rise by one in declaration order from 0 through 228, then resume at 230 and again at
    /// 272, so a value shows where in the list an id sits rather than which heading it falls under.
    /// Each value here is distinct, and that matters because UnitBuffs returns the first active
    /// buff whose BuffID equals the number asked for.
    /// </summary>
    public static  int MpPotionBuff = 1;                //大魔力药水状态
    //=============通用的状态效果定义============================================
    public static  int StunBuff = 2;         //眩晕状态
    /// <summary>
    /// GetConditionLayer special-cases this id: when the unit carries any buff whose id
    /// BuffSystem.IsArmorBreak accepts, asking for this id returns at least 1, even if no buff with
    /// value 3 is active. For example, with only some other accepted armor-break id present,
    /// GetConditionLayer(3) gives 1 while GetBuffLayer(3) still gives 0.
    /// </summary>
    public static  int ArmorBreak = 3;     //破甲状态
    /// <summary>
    /// Unlike ArmorBreak, this id gets no minimum from GetConditionLayer; asking for it returns the
    /// plain layer count, 0 when absent, whatever other armor-break buffs are active.
    /// </summary>
    public static  int CompleteArmorBreak = 4; //完全破甲状态
    //=============普通dot============================================
    public static  int BleedBuff = 5;     //【狂怒战士】类流血状态
    /// <summary>
    /// Ids are not grouped by buff kind: a stats, periodic or event buff may hold any value,
    /// because UnitBuffs picks the handling from the instance's BuffType, not from the number.
    /// </summary>
    public static  int Ignite = 6;   //【炎华术·引燃】燃烧状态
    //=====全局buff
    public static  int CourageBuff = 7;//全局buff
    /// <summary>
    /// These are static fields rather than const, so none of them can be a case label in a switch
    /// statement; code that branches on them uses equality tests, as RefreshBuff and
    /// GetConditionLayer do.
    /// </summary>
    public static  int OilBuff = 8;//油状（燃烧加强）
    public static  int FreezeBuff = 9;//晕眩+1
    public static  int FrozenBuff = 10;//冰冻状态
    public static  int ThunderBuff = 11;//雷击状态
    public static  int ThunderEnhance = 12;//雷击增强buff
    public static  int FrozeEnhance = 13;//冰冻增强buff
//==================================战斗专精阶段buff===============================
    public static  int FuryBuff = 14; // 凶化附魔buff
    public static  int StrongBuff = 15; // 强化附魔buff
    public static  int StickyBuff = 16; // 沾黏附魔buff
    public static  int PlagueBuff = 17; // 瘟疫附魔buff

    /// <summary>
    /// None of these fields is readonly, so any code may assign one a new value at runtime. That
    /// would change which assets every later lookup by that field matches, for all units at once.
    /// </summary>
    public static  int MoraleBuff = 18; // 士气buff
    public static  int KeenEyeBuff = 19; // 敏锐之眼buff：命中、暴击增加，闪避降低
    public static  int HuntingHornBuff = 20; // 猎角buff
    public static  int AimingStanceEnhanceBuff = 21; // 将军瞄准架势
    //=====================各流派共性buff（职业武器）
    public static  int DarkBuff = 22;// 暗蚀状态
    public static  int PoisonBuff = 23; // 中毒状态
    
    /// <summary>
    /// Ids are plain ints with no type of their own, so any int, such as a layer count, can be
    /// passed where a buff id is expected and the compiler will accept it.
    /// </summary>
    public static  int BeastChopBuff = 24; // 双手剑双击斩击标记
//====================猎人buff
    public static  int FranticBuff = 25;
    
    public static  int SecretRealmWeakBuff = 26; // 秘境虚弱BUFF
    public static  int SecretRealmSuperDefenseBuff = 27; // 秘境版超级防御BUFF
    public static  int SecretRealmSuperResistanceBuff = 28; // 秘境版超级抗性BUFF
    public static  int SecretRealmSuperRage = 29; // 秘境版超级怒气BUFF
    public static  int SecretRealmHuntingMarkBuff = 30; // 秘境版标记BUFF
    /// <summary>
    /// Within UnitBuffs only ArmorBreak and ArtificerFireStorm are named directly; every other id
    /// here matters only through lookups by number.
    /// </summary>
    public static  int RageBuff = 31; // 怒气BUFF
    
    //============================符文专用buff====================================
    public static  int BlockArmorBuff = 32; // 格挡破甲buff
    public static  int FireDmgRed = 33; // 火系伤害减免buff
    public static  int FireDmgRedAura = 34; // 火系伤害减免aura buff
    public static  int IgniteChest = 35; // 炎灵之心点燃状态
    public static  int IgniteHelmet = 36; // 炎灵头盔点燃状态
    public static  int AbsorbArmorBuff = 37; // 吸收破甲buff
    public static  int BerserkerClickBuff = 38; // 狂战士的呐喊触发状态
    public static  int CourageBannerAura = 39; // 勇气旗帜
    public static  int BloodThirst = 40; // 嗜血状态
    public static  int MonsPowerAscension = 41; // 魔王的力量
    public static  int IceDmgRed = 42; // 冰系伤害减免buff
    public static  int IceDmgRedAura = 43; // 冰系伤害减免aura buff
    public static  int ThunderDmgRed = 44; // 雷系伤害减免buff
    public static  int ThunderDmgRedAura = 45; // 雷系伤害减免aura buff
    public static  int DarkDmgRed = 46; // 暗系伤害减免buff
    public static  int DarkDmgRedAura = 47; // 暗系伤害减免aura buff
    /// <summary>
    /// A single id can stack. GetBuffLayer reports the Layer of the first active instance holding
    /// it, and RefreshBuff raises that Layer on an existing instance rather than creating a second
    /// one.
    /// </summary>
    public static  int SecretRealmBothSidesSufferBuff = 48; // 两界之痛buff
    
    //hk
    
    public static  int FireEnhance = 49; // 火系增幅buff
    public static  int SwiftMagic = 50; // 魔法迅速buff
    public static  int ThunderShield = 51; // 雷盾buff
    public static  int Warcry = 52; // 战吼buff
    public static  int BoilingBlood = 53; // 锅开血腾buff
    //==============各类法杖============================
    //透视法杖
    //风暴法杖
    public static  int CastSumAtkSpd = 54; // 施法者增加攻速
    //火杖无
    //魔王法杖-
    //元素指环
    public static  int ElementRingFire = 55; // 火系元素指环
    public static  int ElementRingIce = 56; // 冰系元素指环
    public static  int ElementRingThunder = 57; // 雷系元素指环
    public static  int SecondaryThunder = 58; // 二次雷击buff
    /// <summary>
    /// Many ids come in pairs, such as X and XTrigger, or X and XAura; the pairing exists only in
    /// the names, and nothing in this class or in UnitBuffs links one id of a pair to the other.
    /// </summary>
    public static  int CastSumAtkSpdTrigger = 59; // 施法者增加攻速触发器
    public static  int SecondaryThunderTrigger = 60; // 二次雷击触发器
    public static  int CritManaRegenTrigger = 61; // 暴击回蓝Buff
    public static  int TakeDmgShieldRegenTrigger = 62; // 受到伤害恢复护盾
    public static  int SumBaseAtkIceTrigger = 63; // 施法者攻击冰冻触发器
    public static  int IceRegenTrigger = 64; // 回血概率触发器
    public static  int ExplodeIgniteTrigger = 65; // 爆裂火焰触发器
    public static  int ElemRingFireTrigger = 66; // 元素戒指火系触发器
    public static  int ElemRingThunderTrigger = 67; // 元素戒指雷系触发器
    public static  int ElemRingIceTrigger = 68; // 元素戒指冰系触发器
    public static  int MagicSurge = 69; // 魔法涌动触发器
    public static  int ThunderStunTrigger = 70; // 雷击眩晕触发器
    public static  int SumDmgCastSkillTrigger = 71; // 施法。。。。
    /// <summary>
    /// From here on many fields carry no trailing note, so the only link to their asset is that the
    /// asset stores the same number as its BuffID.
    /// </summary>
    public static  int SumDmgEn = 72;
    public static  int SumDmgBaseAtkTrigger = 73;
    public static  int SacrificeofWrath = 74;
    public static  int PetAtkSpdTrigger = 75;
    public static  int PetAtkSpd = 76;
    public static  int CritWeakTrigger = 77;
    public static  int CritWeak = 78;
    public static  int ExtraDarkTrigger = 79;
    public static  int VenominfusionTrigger = 80;
    public static  int LightningInfusionTrigger = 81;
    public static  int DarkInfusionTrigger = 82;
    
    //=======================================
    //侦察兵
    public static  int Smoke = 83;
    public static  int Bounty = 84;
    public static  int BountyTrigger = 85;
    public static  int PhyIncMagTrigger = 86;
    public static  int MagIncPhyTrigger = 87;
    public static  int PhyIncMag = 88;
    public static  int MagIncPhy = 89;
    //泰坦行囊，火龙剑，元素披风，神滴大磨刀，被包围的剑，元素纹章
    public static  int BlockMagicSurgeTrigger = 90;
    public static  int BlockArmorTrigger = 91;
    //落冷霜
    public static  int FrostPlague = 92;
    public static  int HeatPlague = 93;
    //尸魂披风
    public static  int StoreEnergy = 94;
    //混沌骰子
    public static  int SoulMadness = 95;
    //先知披风
    public static  int Vision = 96;
    // 巫毒精华: 树灵ap
    public static  int SufferingChants = 97;
    //=============
    public static  int SoulboundArmament = 98;
    //bat: 12
    public static  int RotPlague = 99;
    //元素图腾，嗜雷图腾 - 长按右键施法
    public static  int FireDmgIncThornsTrigger = 100;
    public static  int FireDmgIncThorns = 101;


    //混沌心脏
    public static  int HpPotionRegenShield = 102;
    //火焰皮肤
    public static  int FlameSkin = 103;
    //下落虚弱剑匣
    public static  int FranticRageLifeReduce = 104;
    //炎华杖
    public static  int LifeFire = 105;
    //六阶暴击通用
    public static  int FirePowerTrigger = 106;
    /// <summary>
    /// The three PowerTrigger ids are consecutive (106, 107, 108), as are the element ring ids 55
    /// to 57 and their triggers 66 to 68. UnitBuffs still compares ids one at a time, never as a
    /// range.
    /// </summary>
    public static  int IcePowerTrigger = 107;
    public static  int ThunderPowerTrigger = 108;
    //炎华十字
    public static  int FinalHope = 109;
    //蓄能之铠
    public static  int AbsorbArmorTrigger = 110;
    //流光之剑
    public static  int PneumaticsTrigger = 111;
    public static  int Pneumatics = 112;
    //追猎双刃剑
    public static  int BountyHunterTrigger = 113;
    public static  int BountyHunter = 114;

    //流光之剑,影盾,眩晕之戒 - 长按右键施法
    public static  int ShadowTrigger = 115;
    public static  int BlockCastSpdTrigger = 116;
    public static  int BlockCastSpd = 117;
    public static  int AllUnitSpdUpAura = 118;
    public static  int AllUnitSpdUp = 119;
    public static  int SummonArmorBreakTrigger = 120;

    //混沌巨剑 - 长按右键施法
    public static  int BaseAtkFreezeTrigger = 121;
    public static  int SummonHealPlayerTrigger = 122;
    public static  int TerrainArmorTrigger = 123;
    public static  int TerrainArmor = 124;
    public static  int SummonArmorBreak = 125;
    public static  int BreakStrikeArmorBreak = 126;
    public static  int BleedAttackSpeedTrigger = 127;
    public static  int BleedAttackSpeed = 128;
    public static  int TerrainHitLessDodgeTrigger = 129;
    public static  int TerrainHitLessDodge = 130;
    public static  int PenetrateStunTrigger = 131;
    public static  int PoisonPenTrigger = 132;
    //矛阵
    public static  int LanceTrustArmorBreak = 133;
    //鱼刺
    public static  int AttakBleedAs = 134;
    public static  int AllSkillDarkTrigger = 135;
    public static  int PoisonRedAP = 136;
    public static  int ProjMark = 137;
    public static  int PetHunt = 138;
    public static  int IgniteFreezeThunderTrigger = 139;
    public static  int ElementPattern = 140;
    //弓系
    public static  int SingleStrongSum = 141;
    //lol野牛Buff
    public static  int SummonAmountDmg = 142;
    public static  int SummonBaseAtkIgniteTrigger = 143;
    //lol墨鱼Buff
    public static  int SummonDieIncPDmgTrigger = 144;
    public static  int SummonDieIncPDmg = 145;
    //bat buff:激励
    public static  int InspirePet = 146;
    //弓系 - 长按右键施法
    public static  int ProjMarkTrigger = 147;
    public static  int InspirePetTrigger = 148;
    public static  int HellFireCast1 = 149;
    public static  int ThunderBirdCast = 150;
    public static  int SiphonBladeTrigger = 151;
    //元素裁决者
    public static  int ArcaneCurse = 152;
    //死灵祭祀
    public static  int DeadGainArmor = 153;
    //猎人靴子
    public static  int RogueBootsDodgeDarkDodge = 154;
    public static  int RogueBootsDodgeDarkDark = 155;
    public static  int ThunderApplyFreezeTrigger = 156;
    //战士靴子
    public static  int PetAtkNoDodge = 157;
    public static  int SkillRedDodgeTrigger = 158;
    public static  int SkillRedDodge = 159;
    //打断
    public static  int SpellInterruption = 160;
    public static  int CritRegenMaxHpTrigger = 161;

    //bat buff
    public static  int HowlBuff = 162;
    public static  int WolfAtkIncrease = 163;
    public static  int BoneDragonDmgIncrease = 164;
    
    // ====== BO1饰品效果 ======
    public static  int CritThunderTrigger = 165; // 贪婪幼雏针：大魔力药水和大生命药水的领主Buff
    public static  int ProjPenCritTrigger = 166;
    public static  int ProjPenCrit = 167; // 旧梦手套
    public static  int SoulHarvest = 168; // 猎魂手套
    // ====== 异变扭曲之环战斗专精效果 ======
    // 猎人
    public static  int TakeSkillRegenHPTrigger = 169; // 生命汲取：受到技能伤害回血

    public static  int TakeSkillReduceAPTrigger = 170; // 技能攻击施加神格减少
    public static  int TakeSkillReduceAP = 171; // 神格减少
    /// <summary>
    /// An Aura suffix in a name has no effect on how UnitBuffs treats the buff. RefreshBuff decides
    /// aura handling from each instance's IsAuraEffect flag, never from the id.
    /// </summary>
    public static  int MagicalDamageReduce99Aura = 172; // 敌方光环近战伤害降低99%
    public static  int PhysicalDamageReduce99Aura = 173; // 敌方光环魔法伤害降低99%
    // 物理 BUFF：50伤害降低，技能不移除，无限时长
    public static  int MagicalDamageReduce99 = 174; // 魔法伤害降低99%
    public static  int PhysicalDamageReduce99 = 175; // 物理伤害降低99%
    // 人偶师
    public static  int PetCritAtkSpeedTrigger = 176; // 人偶师：暴击增益
    public static  int PetCritAtkSpeed = 177; // 人偶师：暴击增加攻速

    public static  int PetTakeDmgIncArmorTrigger = 178; // 人偶师近战伤害破甲
    public static  int PetTakeDmgIncArmor = 179; // 近战伤害增加

    public static  int PetNorAtkRegenMP = 180; // 人偶师回蓝
    public static  int PetIgnoreEleResist = 181; // 符文：莱娜的狂怒
    public static  int PetIncAtkSpdAura = 182; // 符文：司令之印
    public static  int PetIncAtkSpd = 183; // 符文：司令之印攻击速度 BUFF

    public static  int PetIncCastSpdAura = 184; // 符文：圣堂之夕攻击速度 BUFF
    public static  int PetIncCastSpd = 185; // 符文：圣堂之夕施法速度 BUFF

    // 物理 BUFF：闪避提升（暂不设置层数）
    public static  int PetDodgeInc = 186; // 人偶师闪避提升
    // 物理 BUFF：爆炸效果
    public static  int PetDieRegenPlayer = 187; // 人偶师死亡回复
    public static  int PetExtraNorAtkCnt = 188; // 人偶师90%额外普通攻击
    public static  int PetNoMpConsume = 189; // 道具逆转：普通攻击不移除 BUFF
    public static  int PetTakeDmgAtkTrigger = 190; // 触发向身上击中的敌人施加减攻 BUFF

    // 战士
    public static  int PetBaseAtkStunTrigger = 191; // 战士：WolfAtkStunBuff
    // 战士：破甲降低近战攻击（数值按破甲值）
    // 战士：免疫中毒
    public static  int PoisonEleResist = 192; // 人偶师免疫中毒
    public static  int SumTemSpd = 193; // 塔内召唤物速度提高100%
    public static  int HpRengeEnTenSTrigger = 194; // Hp<30%，回复太阳光玺
    public static  int HpRengeEnTenS = 195; // HpRengeEnTenS
    public static  int Tetanus = 196;

    public static  int CastFreezeSelfTrigger = 197;
    public static  int BaseAtkIncApTrigger = 198;
    public static  int BaseAtkIncAp = 199;
    public static  int IgniteIncIgniteTrigger = 200;
    public static  int IgniteIncIgnite = 201;
    /// <summary>
    /// BuffSystem.IsArmorBreak decides from the number whether an id counts toward HasArmorBreak. A
    /// name ending in ArmorBreak, as here and in several other fields, does not by itself put the
    /// id in that set.
    /// </summary>
    public static  int DaggerComboArmorBreak = 202; // CDaggerComboArmorBreak,
    public static  int ProtectiveWarCrySup = 203; // CProtectiveWarCrySup
    public static  int AimingStanceProjDmg = 204;
    //m_ 巫医
    public static  int DemonGas = 205;//m_ 魔瘴术
    public static  int BlademailThorn = 206;
    public static  int IronFilings = 207;
    public static  int Provoke = 208;//m_ 挑衅
    public static  int Bandage = 209;//m_ 绷带

    // Iron Armor stats (+1000 HP weak)
    public static  int IronArmorStats = 210;
    public static  int IronArmorTrigger = 211; // +50% Phy/Mag trigger
    //m_ 格挡等
    public static  int Guard = 212;//m_ 格挡等
    public static  int SpellCounter = 213;//m_ 咒术反弹格挡

    public static  int StabilizeFrontStats = 214;
    public static  int StabilizeFrontTrigger = 215; // 参数配置用
    public static  int Haozhenbafang = 216;
    public static  int RadiantFrenzy = 217;
    public static  int CrossSlashArmorBreak = 218;
    public static  int CrossHowl = 219;

    public static  int DodgeAndHpReInc = 220;
    public static  int SpearTerrainArmorBreak = 221; // 地刺破甲
    public static  int TearSpearArmorBreak = 222; // 破力之矛破甲
    public static  int AtkBleedIncAcc = 223;    // 鲜血之眼提高命中
    public static  int Linzhenyidai = 224;      // 回血无
    public static  int AtkSpdIncTrigger = 225;  // 攻速提高
    public static  int ChemicalRage = 226;      // 纯粹之恨
    public static  int DarkRoseTrigger = 227;   // 毒
    public static  int CorrosionArmorBreak = 228;   // 腐蚀星标15层额外破甲 第6层起+10%伤 
    /// <summary>
    /// The value 229 is not assigned to any field; numbering continues at 230, so a BuffID of 229
    /// matches no name in this class.
    /// </summary>
    public static  int TwiningVines = 230;      // 缠绕藤蔓

    public static  int AtkSpdIncTriggerArmorBreak = 231; // 傲慢徽章：已两层，再-减少1%破甲，每秒生成一次，持续10seg
    public static  int Silence = 232; // 禁魔之刃禁锢徽章沉默

    // 永恒之塔战斗专精
    // 铁壁
    public static  int TempleIronWallStats = 233; // 铁壁自身：50%减伤 + 50%回血
    public static  int TempleIronWallTrigger = 234; // 铁壁触发：1秒外壳层、1.5秒冲撞眩晕
    // 完美圣盾
    public static  int TemplePerfectBlockStats = 235; // 完美圣盾：120%格挡值
    public static  int TemplePerfectBlockRageTrigger = 236; // 完美圣盾格挡触发AoE 降低伤害

    // 圣埃德加的庇佑
    public static  int TempleHolyCrossResistance = 237; // 圣光庇护：全抗提高10%，最多叠3层
    public static  int TempleHolyCrossAura = 238; // 圣光光环：每次攻击命中叠加，最多3层

    // 裁决之链（重做：光环基础测试）
    public static  int TempleJudgmentMark = 239; // 裁决标记光环：每秒-0.2%攻速，最高10层=-15%

    // 圣光结界（重做：光环与释放机制）
    public static  int TempleHolyBarrierSlow = 240; // 圣光结界：范围内-10%攻速移速/10%闪避/20%会心

    // 圣光灌注（眩晕转伤替换光环）
    public static  int TempleHolyInfusionStats = 241; // 圣光灌注自身加成
    public static  int TempleHolyInfusionHitTrigger = 242; // 被击中时转化概率HP
    public static  int TempleHolyInfusionPower = 243; // 自爆技能转化倍率

    // 噬咬之链
    public static  int TempleStunLink = 244; // 噬咬之链BUFF
    public static  int TempleDetonationVulnerability = 245; // 衰变易伤BUFF

    // 神盾术 - 欧米尼亚战斗专精
    // 奥姆尼亚；绝招致盲（跟随攻速）
    public static  int TempleShieldDescentStats = 246; // 神盾下降自身buff
    public static  int TempleShieldDescentBlockTrigger = 247; // 神盾下降被攻击时触发
    public static  int TempleShieldDescentEnd = 248; // 神盾下降结束减速标记
    public static  int TempleShieldDescentCounter = 249; // 神盾下降结束破防+反击标记

    // 以耀者
    public static  int OathbreakerFalseShield = 250; // 虚假圣盾：以圣骑士专精伤害的 300%，持续 8 秒，冷却45秒
    public static  int OathbreakerFrenzy = 251; // 幽暗神庙：使用以耀者武器的技能时进入狂热状态，收到的伤害增加 30%，持续 12 秒，冷却45秒
    public static  int BulwarkWall = 252; // 铜墙铁壁
    public static  int ThornguardArmorBreak = 253; // 棘刺护卫
    public static  int LightbringerMorning = 254; // 拂晓使者
    public static  int LightbringerEvening = 255; // 暮色使者
    public static  int SpearArmorBreak = 256;
    public static  int WarIntent = 257; // 战意
    public static  int OmniarchAgility = 258; // 全能战士:更快的施法速度，头部格挡时，增加 60% 的物理和魔法伤害
    public static  int GoldFastCast = 259; // 黄金决斗者：26、27和32层时:减少 5%的施法时间
    public static  int GoldGuardShield = 260; // 黄金决斗者：25层:格挡额外增加25%的格挡值
    public static  int GoldGuardDodge = 261; // 黄金决斗者：16层：格挡50%几率闪避
    public static  int DuelistCriticalHaste = 262; // 胜利决斗者：暴击增幅10层，减少1%的施法时间
    public static  int MonkDodgeHaste = 263; // 胜利决斗者：闪避增幅10层，减少5%的施法时间

    public static  int DuelistBlockGuard = 264; // 胜利决斗者：格挡增幅10层，格挡额外增加1%的格挡值
    public static  int MonkCombo = 265; // 武技，无
    public static  int MonkInsight = 266;
    // 苦行者
    public static  int AsceticIceArmor = 272; // 苦行者：伤害后破甲,冰系攻击使己方范围抗性增加
    public static  int AsceticDarkErosion = 273; // 苦行者：暗凌波动 中多次造成伤害计数 - 暗凌波动 造成伤害 中侵蚀层数计数
    public static  int AsceticRapidHits = 274; // 苦行者：落拳打击 中多次造成伤害计数
    public static  int AsceticInnerEye = 275; // 苦行者：心眼 中多次造成伤害计数，无目标计数>=1时 未受到伤害计数
    public static  int AsceticBoneCrush = 276; // 苦行者：碎骨伤：无层数，命中破甲
    public static  int AsceticWeakness = 277; // 苦行者：玄冰击伤 中多次造成伤害计数，layer>=2，使己方范围抗性增加 2
    public static  int AsceticShadowBreak = 278; // 苦行者：暗影拳击 中多次造成伤害计数，endTime时layer<3，随机取消一个伤害计数
    public static  int AsceticVoidBody = 279; // 苦行者：虚空行者 中多次造成伤害计数
    public static  int AsceticVoidSeal = 280; // 苦行者：虚空·封印之手 中多次造成伤害计数
    public static  int AsceticPreciseStance = 281; // 苦行者：武者式 中多次造成伤害计数
    public static  int AsceticJudgment = 282; // 苦行者：裁决之心 中多次造成伤害计数
    public static  int AsceticAccuracyConversion = 283; // 苦行者：精准转化 中多次造成伤害计数
    public static  int AsceticConversionHits = 284; // 苦行者：转化架式 中多次造成伤害计数
    public static  int AsceticFinish = 285; // 苦行者：终结武道 中无伤害计数且，多词暴击计数
    // 奇术师
    public static  int ArtificerRecycle = 286; // 重启程序 再生功效(无)
    public static  int ArtificerEnhancedBarrel = 287; // 强化枪管 中施法加速计数
    public static  int ArtificerElementalEmpower = 288; // 元素赋能 （无）
    public static  int ArtificerLeak = 289; // 渗漏表层组件 中火F术达到5或10层后，额外命中负荷悬空会留下1bout buff
    public static  int ArtificerSuperConduct = 290; // 超级导电装置 中雷闪触发3次后临时攻速buff
    /// <summary>
    /// RefreshBuff names this id directly. When a new instance refreshes an active one, the active
    /// buff takes the newcomer's Caster, AddBuffSkill and BuffLevel. That is the same hand-over a
    /// Replace-type stat buff gets, and it happens even if this buff is not a stat buff.
    /// </summary>
    public static  int ArtificerFireStorm = 291; // 火焰风暴(绝技) 攻击速度临时buff

}
