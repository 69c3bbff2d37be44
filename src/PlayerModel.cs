/*
 * Holds the player-side state for the selected save: spec, stats, talent trees, skill instances,
 * crafting and pet information, and UI flags. OnInit sets counters to zero, creates empty
 * collections and sets sentinel indices of -1. Spec, TalentTree, the career trees, the skill
 * instances, Trinket and StarMapTree are not assigned here and stay null after OnInit.
 */
using QFramework;
using System.Collections.Generic;

public class PlayerModel : AbstractModel
{
    public int SelectSaveIdx;
    public PlayerSpec Spec;
    public PlayerStats PlayerStats;
    public TalentTree TalentTree;
    public CareerTalentTree LevelOneCareerTalentTree;
    public Dictionary<int, AutoCastSkillEffectInstance> AutoCastSkillInstances;
    public int UsedSoulPoint;
    public CraftInfo CraftInfo;
    public CareerTalentTree LevelTwoCareerTalentTree; // 核心流派专精
    public MassarceModeInfo MassarceModeInfo;//神殿挑战
    public Pet CurrentObservePet;//我现在正在观察的史莱姆
    public SkillInstance ClickSkillInstance;
    public SkillInstance MainHandSkillInstance;
    public SkillInstance OffHandSkillInstance;
    public Difficulty WorldDifficulty;
    /// <summary>
    /// The field initializer is replaced by a new set in OnInit.
    /// </summary>
    public HashSet<StatsConditionType> AddedConditionStats = new HashSet<StatsConditionType>();//这个角色的特殊条件加成
    public HashSet<UIPanelType> ActivePanelSet;//当前打开的子面板集合
    public int CurRepositoryIdx;
    public int CurInventoryIdx;
    public PetShopInfo PetShopInfo;
    /// <summary>
    /// Three slots, filled only for display in the character statistics panel.
    /// </summary>
    public UnitStats[] EquippedPetStats;//这个数组只存放属性用于显示在角色统计界面
    public Equipment Trinket;
    public StarMapTree StarMapTree;
    /// <summary>
    /// Maps an int key to an inner map of int to StatsModifier, both starting empty.
    /// </summary>
    public Dictionary<int, Dictionary<int, StatsModifier>> GemsEffectDict;//宝石词缀效果存储
    public HashSet<PetProperty> PetProperty; //宠物的一些特殊属性
    public bool IsInputString;
    public DPSStatisticsManager DPSStatisticsManager;
    public bool IsOnStoneRepository; //工匠台:是否正在操作石头仓库
    public bool IsOnGemRepository;
    public bool IsRightClickCraft;  // 工匠台:是否右键合成
    public CloakInfo CloakInfo;
    protected override void OnInit()
    {
        SelectSaveIdx = 0;
        PlayerStats = new PlayerStats();
        AutoCastSkillInstances = new Dictionary<int, AutoCastSkillEffectInstance>();
        CraftInfo = new CraftInfo();
        UsedSoulPoint = 0;
        // A null ticket with index -1 marks that no temple ticket is selected.
        MassarceModeInfo = new MassarceModeInfo(null, -1);
        ActivePanelSet = new HashSet<UIPanelType>();
        CurRepositoryIdx = 0;
        CurInventoryIdx = 0;
        // Starts at -1, the same no-selection value used by MassarceModeInfo.
        PetShopInfo = new PetShopInfo(-1);
        AddedConditionStats = new HashSet<StatsConditionType>();
        EquippedPetStats = new UnitStats[3];
        GemsEffectDict = new Dictionary<int, Dictionary<int, StatsModifier>>();
        PetProperty = new HashSet<PetProperty>();
        IsInputString = false;
        DPSStatisticsManager = new DPSStatisticsManager();
        IsRightClickCraft = false;
        // DevourEquipIndex -1 marks that no equipment is chosen.
        CloakInfo = new CloakInfo()
        {
            DevourEquipIndex = -1,
        };
    }
}
