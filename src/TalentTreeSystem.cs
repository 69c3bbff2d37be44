/*
 * Keeps the player's four talent trees (common, level-one career, level-two career, star map) as
 * working copies in PlayerModel, commits them to the hero save data and restores them from it, and
 * rebuilds player stats from them. Edits such as LearnTalent and ResetTalent change only the
 * working tree. SetTalentTree writes that tree into the save, while RevertTalentTree and
 * InitTalentTree rebuild it from the save. Each stat refresh runs RemoveTalentStats, then the tree
 * change, then AddTalentStats, which reads the career trees from the save and re-applies equipment
 * on top of the talent stats. Career specs are integers grouped in sevens, and spec level, base
 * spec and level-one spec are all worked out from that grouping.
 */
using QFramework;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Localization;
public class TalentTreeSystem : AbstractSystem
{
    /// <summary>
    /// Both models are cached in OnInit, so the methods that read these fields need OnInit to have
    /// run first.
    /// </summary>
    private PlayerModel _PlayerModel;
    private GameCoreModel _GameCoreModel;

    protected override void OnInit()
    {
        _PlayerModel = this.GetModel<PlayerModel>();
        _GameCoreModel = this.GetModel<GameCoreModel>();
    }
    /// <summary>
    /// Learns a node in the working tree of the given type and sends a TalentNodeModifyEvent only
    /// when the node is actually unlocked. An optional attribute choice is stored alongside the
    /// node.
    /// </summary>
    public void LearnTalent(int talentID, TalentTreeType type, AttributeType attributeType = AttributeType.None)
    {
        // A tree whose used points equal its total can't learn more nodes.
        if (GetTalentTree(type).TotalPointsUsed == GetTalentTree(type).TotalPoints)
        {
            return;
        }
        var talentConfig = GetTalentNodeConfig(talentID);
        // A node that is already learned is ignored, so no event is sent and no stored pick is
        // overwritten.
        if (GetTalentTree(type).UnlockedNodeIDs.Contains(talentID))
        {
            return;
        }
        if (CanUnlockTalent(talentConfig, GetTalentTree(type)))
        {
            GetTalentTree(type).UnlockNode(talentID);
            // Picks are always stored in _PlayerModel.TalentTree.AttributePicks. AddTalentStats
            // reads them from there and uses each enum value as a stats modifier ID.
            if (attributeType != AttributeType.None)
            {
                _PlayerModel.TalentTree.AttributePicks[talentID] = attributeType;
            }

            this.SendEvent(new TalentNodeModifyEvent(talentID, type));
        }
    }
    /// <summary>
    /// Unlearns a learned node other than the start node, then unlearns every learned node that can
    /// no longer reach the start node through learned nodes. It sends one modify event per removed
    /// node and, unlike ResetTalent, does not ask ItemManageSystem.CanAdjust.
    /// </summary>
    public void ResetAttributePick(int talentID, TalentTreeType type)
    {
        if (GetTalentTree(type).UnlockedNodeIDs.Contains(talentID) && talentID != GetStartNodeID(type))
        {
            GetTalentTree(type).ResetNode(talentID);
            this.SendEvent(new TalentNodeModifyEvent(talentID, type));
            // The orphaned nodes are collected first and reset afterwards, because resetting
            // inside the scan would shrink UnlockedNodeIDs while the loop is indexing it.
            List<int> cutList = new List<int>();
            for (int i = 0; i < GetTalentTree(type).UnlockedNodeIDs.Count; i++)
            {
                if (CanUnlockTalentWithoutNode(GetTalentNodeConfig(GetTalentTree(type).UnlockedNodeIDs[i]), talentID, type) == false)
                {
                    cutList.Add(GetTalentTree(type).UnlockedNodeIDs[i]);
                }
            }
            for (int i = 0; i < cutList.Count; i++)
            {
                GetTalentTree(type).ResetNode(cutList[i]);
                this.SendEvent(new TalentNodeModifyEvent(cutList[i], type));
            }
        }
    }
    /// <summary>
    /// Same cascade as ResetAttributePick, with an extra gate. It returns without change when the
    /// node isn't learned, when ItemManageSystem.CanAdjust is false, or when the node is the start
    /// node.
    /// </summary>
    public void ResetTalent(int talentID, TalentTreeType type)
    {
        if (!GetTalentTree(type).UnlockedNodeIDs.Contains(talentID))
        {
            return;
        }
        if (this.GetSystem<ItemManageSystem>().CanAdjust() == false)
        {
            return;
        }
        if (talentID == GetStartNodeID(type))
        {
            return;
        }
        GetTalentTree(type).ResetNode(talentID);
        this.SendEvent(new TalentNodeModifyEvent(talentID, type));
        // Example: with learned chain Start–A–B where B connects only to A, resetting A leaves B
        // without a learned path to Start, so B is added here and reset below. A node that also
        // links directly to Start stays learned.
        List<int> checkList = new List<int>();
        for (int i = 0; i < GetTalentTree(type).UnlockedNodeIDs.Count; i++)
        {
            if (CanUnlockTalentWithoutNode(GetTalentNodeConfig(GetTalentTree(type).UnlockedNodeIDs[i]), talentID, type) == false)
            {
                checkList.Add(GetTalentTree(type).UnlockedNodeIDs[i]);
            }
        }
        for (int i = 0; i < checkList.Count; i++)
        {
            GetTalentTree(type).ResetNode(checkList[i]);
            this.SendEvent(new TalentNodeModifyEvent(checkList[i], type));
        }
    }
    public int GetStartNodeID(TalentTreeType type)
    {
        return GetTalentTree(type).StartNodeID;
    }
    /// <summary>
    /// Depth-first search from the config's node across learned neighbours, never stepping onto
    /// nodeID. It returns true as soon as the start node is popped, so the start node itself always
    /// yields true. The node the search begins from does not have to be learned.
    /// </summary>
    public bool CanUnlockTalentWithoutNode(TalentNodeConfigSO talentConfig, int nodeID, TalentTreeType type)
    {
        var talentTree = GetTalentTree(type);
        var visited = new HashSet<int>();
        var stack = new Stack<int>();
        stack.Push(talentConfig.NodeID);
        while (stack.Count > 0)
        {
            var currentID = stack.Pop();
            // The start-node check runs on pop, before the visited mark, so reaching Start by any
            // branch ends the search.
            if (currentID == GetStartNodeID(type)) { return true; }
            // The visited set stops cycles. A node can still be pushed twice before its first pop,
            // but the second visit only re-pushes neighbours not yet visited.
            visited.Add(currentID);
            var node = GetTalentNodeConfig(currentID);
            for (int i = 0; i < node.Connections.Count; i++)
            {
                if (node.Connections[i] != nodeID && !visited.Contains(node.Connections[i]) && talentTree.IsNodeUnlocked(node.Connections[i]))
                {
                    stack.Push(node.Connections[i]);
                }
            }
        }

        return false;
    }
    /// <summary>
    /// A node can be learned when no learned node shares its exclusive group and at least one of
    /// its connections is learned. CanAdjust is asked only after such a connection is found, so a
    /// node with no learned neighbour returns false without consulting it.
    /// </summary>
    public bool CanUnlockTalent(TalentNodeConfigSO talentConfig, BaseTalentTree talentTree)
    {
        if (HasExclusiveConflict(talentConfig, talentTree, GetTalentNodeConfig))
        {
            return false;
        }

        for (int i = 0; i < talentConfig.Connections.Count; i++)
        {
            if (talentTree.IsNodeUnlocked(talentConfig.Connections[i]))
            {
                if (this.GetSystem<ItemManageSystem>().CanAdjust() == false)
                {
                    return false;
                }

                return true;
            }
        }

        return false;
    }
    /// <summary>
    /// Exclusive group 0 means the node belongs to no group. The node's own ID is skipped so a
    /// learned node doesn't conflict with itself. The lookup is passed in, so this static check
    /// works with any ID-to-config source.
    /// </summary>
    public static bool HasExclusiveConflict(TalentNodeConfigSO node, BaseTalentTree tree, System.Func<int, TalentNodeConfigSO> lookup)
    {
        if (node.ExclusiveGroup == 0) return false;
        foreach (int id in tree.UnlockedNodeIDs)
        {
            if (id != node.NodeID && lookup(id).ExclusiveGroup == node.ExclusiveGroup)
                return true;
        }
        return false;
    }
    /// <summary>
    /// Strips all equipment stats first, then every recorded talent effect, then empties the list.
    /// It is meant to come before AddTalentStats, which adds both talent and equipment stats again.
    /// </summary>
    public void RemoveTalentStats()
    {
        this.GetSystem<ItemManageSystem>().RemoveAllEquipStats();
        for (int i = 0; i < _PlayerModel.PlayerStats.TalentStatsEntries.Count; i++)
        {
            StatsEntry statsEntry = _PlayerModel.PlayerStats.TalentStatsEntries[i];
            _PlayerModel.PlayerStats.RemoveEffect(statsEntry);
        }
        _PlayerModel.PlayerStats.TalentStatsEntries.Clear();
    }
    public AttributeType GetAttributeType(int talentID)
    {
        if (_PlayerModel.TalentTree.AttributePicks.ContainsKey(talentID))
        {
            return _PlayerModel.TalentTree.AttributePicks[talentID];
        }
        return AttributeType.None;
    }
    public void AddTalentStats()
    {
        // 第二条天赋树全局共享dip值收益
        HeroSaveData playerSaveData = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx];
        // Every learned level-two career node whose modifier has OmniarchTalentInsight adds 5, and
        // one with OmniarchTalentAscension adds 50. For example, two Insight nodes and one
        // Ascension node give 60. That total is passed into every AddTalentStats call below.
        float omniarChTalentShard = 0;
        foreach (int id in playerSaveData.LevelTwoCareerTalentTree.UnlockedNodeIDs)
        {
            // Negative node IDs are skipped in this pass and in the career and star map passes.
            if (id >= 0)
            {
                TalentNodeConfigSO talentNodeConfig = GetTalentNodeConfig(id);
                if (talentNodeConfig.StatsModifierID >= 0)
                {
                    SpecialEffectType specialEffectType = GetStatsModifierConfig(talentNodeConfig.StatsModifierID).SpecialEffect;
                    if (specialEffectType == SpecialEffectType.OmniarchTalentInsight)
                    {
                        omniarChTalentShard += 5;
                    }
                    if (specialEffectType == SpecialEffectType.OmniarchTalentAscension)
                    {
                        omniarChTalentShard += 50;
                    }
                }
            }
        }
        // 公共天赋树
        foreach (int talentID in _PlayerModel.TalentTree.UnlockedNodeIDs)
        {
            // The common tree is read from the working copy and skips only modifier ID -1, with no
            // check for other negative node IDs.
            TalentNodeConfigSO talentNodeConfig = GetTalentNodeConfig(talentID);
            if (talentNodeConfig.StatsModifierID != -1)
            {
                StatsModifierConfigSO statsModifierConfig = GetStatsModifierConfig(talentNodeConfig.StatsModifierID);
                _PlayerModel.PlayerStats.AddTalentStats(statsModifierConfig, omniarChTalentShard);
            }
        }

        foreach (int talentID in _PlayerModel.TalentTree.AttributePicks.Keys)
        {
            // The picked AttributeType is cast to int and used directly as the stats modifier ID.
            var statsModifierConfig = GetStatsModifierConfig((int)_PlayerModel.TalentTree.AttributePicks[talentID]);
            _PlayerModel.PlayerStats.AddTalentStats(statsModifierConfig, omniarChTalentShard);
        }

        // 一级专精天赋树
        foreach (int id in playerSaveData.LevelOneCareerTalentTree.UnlockedNodeIDs)
        {
            // Career trees are read from the save data, not from the working copies, so career
            // edits affect stats only after SetTalentTree has written them to the save.
            if (id >= 0)
            {
                TalentNodeConfigSO talentNodeConfig = GetTalentNodeConfig(id);
                if (talentNodeConfig.StatsModifierID != -1)
                {
                    var statsModifierConfig = GetStatsModifierConfig(talentNodeConfig.StatsModifierID);
                    _PlayerModel.PlayerStats.AddTalentStats(statsModifierConfig, omniarChTalentShard);
                }
            }
        }
        // 二级专精天赋树
        foreach (int id in playerSaveData.LevelTwoCareerTalentTree.UnlockedNodeIDs)
        {
            if (id >= 0)
            {
                TalentNodeConfigSO talentNodeConfig = GetTalentNodeConfig(id);
                if (talentNodeConfig.StatsModifierID != -1)
                {
                    var statsModifierConfig = GetStatsModifierConfig(talentNodeConfig.StatsModifierID);
                    _PlayerModel.PlayerStats.AddTalentStats(statsModifierConfig, omniarChTalentShard);
                }
            }
        }
        // 星图天赋树
        foreach (int id in _PlayerModel.StarMapTree.UnlockedNodeIDs)
        {
            // The star map, like the common tree, is read from the working copy in _PlayerModel.
            if (id >= 0)
            {
                TalentNodeConfigSO talentNodeConfig = GetTalentNodeConfig(id);
                if (talentNodeConfig.StatsModifierID != -1)
                {
                    var statsModifierConfig = GetStatsModifierConfig(talentNodeConfig.StatsModifierID);
                    _PlayerModel.PlayerStats.AddTalentStats(statsModifierConfig, omniarChTalentShard);
                }
            }
        }

        // 处理装备
        this.GetSystem<ItemManageSystem>().UpdateEquipItem();
        // For each occupied and available equipment slot, its stats are removed and then added
        // again, so each slot carries one current set after UpdateEquipItem.
        for (int i = 0; i < playerSaveData.EquippedInventory.Slots.Length; i++)
        {
            EquipmentSlot equipmentSlot = playerSaveData.EquippedInventory.Slots[i] as EquipmentSlot;
            if (equipmentSlot.Item != null && equipmentSlot.IsAvaliable)
            {
                _PlayerModel.PlayerStats.RemoveEquipmentStats(equipmentSlot);
                _PlayerModel.PlayerStats.AddEquipmentStats(equipmentSlot.Item as Equipment, equipmentSlot);
            }
        }
        // Pet slots are refreshed after talent and equipment stats are in place, so the ExtraPet
        // value it reads includes them. AddAllEquipStats then restores what RemoveTalentStats took
        // away.
        RefreshPetEquip();
        this.GetSystem<ItemManageSystem>().AddAllEquipStats();
    }

    /// <summary>
    /// The ID is used directly as an index into the database list, so it must be within range.
    /// GetTalentNodeConfig and GetPlayerSpecConfig index the same way.
    /// </summary>
    public StatsModifierConfigSO GetStatsModifierConfig(int statsModifierID)
    {
        return this.GetModel<GameDBModel>().StatsModifierDB.StatsModifiers[statsModifierID];
    }

    public TalentNodeConfigSO GetTalentNodeConfig(int talentID)
    {
        return this.GetModel<GameDBModel>().TalentDB.Nodes[talentID];
    }
    public PlayerSpecSO GetPlayerSpecConfig(PlayerSpec playerSpec)
    {
        return this.GetModel<GameDBModel>().playerSpecDB.Specs[(int)playerSpec];
    }
    /// <summary>
    /// Returns the working tree for the type. Any other type value gives null, and callers here
    /// dereference the result without checking.
    /// </summary>
    public BaseTalentTree GetTalentTree(TalentTreeType type)
    {
        return type switch
        {
            TalentTreeType.common => _PlayerModel.TalentTree,
            TalentTreeType.LevelOneCareer => _PlayerModel.LevelOneCareerTalentTree,
            TalentTreeType.LevelTwoCareer => _PlayerModel.LevelTwoCareerTalentTree,
            TalentTreeType.StarMap => _PlayerModel.StarMapTree,
            _ => null
        };
    }
    /// <summary>
    /// Returns the saved counterpart of GetTalentTree. For the common tree this is the currently
    /// selected preset, which GetSelectedPresetTree may create or reselect.
    /// </summary>
    public BaseTalentTree GetSavedTalentTree(TalentTreeType currentTalentTreeType)
    {
        return currentTalentTreeType switch
        {
            TalentTreeType.common => GetSelectedPresetTree(),
            TalentTreeType.LevelOneCareer => _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].LevelOneCareerTalentTree,
            TalentTreeType.LevelTwoCareer => _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].LevelTwoCareerTalentTree,
            TalentTreeType.StarMap => _GameCoreModel.GameSaveData.StarMap,
            _ => null
        };
    }
    /// <summary>
    /// Commits the working tree of the given type into the save data, then rebuilds stats, rechecks
    /// skill availability, sends TalentTreeSetEvent and tries to complete LearnTalent quests.
    /// </summary>
    public void SetTalentTree(TalentTreeType currentTalentTreeType)
    {
        RemoveTalentStats();
        switch (currentTalentTreeType)
        {
            case TalentTreeType.common:
                HeroSaveData saveData = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx];
                // The preset is read, given a new TalentTree built from the working tree, and
                // written back at the same index. Writing it back keeps the change whether
                // PresetTalent is a class or a struct.
                PresetTalent preset = saveData.PresetTalents[saveData.SelectPresetTreeIndex];
                preset.TalentTree = new TalentTree(_PlayerModel.TalentTree);
                saveData.PresetTalents[saveData.SelectPresetTreeIndex] = preset;
                break;
            case TalentTreeType.LevelOneCareer:
                _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].LevelOneCareerTalentTree = new CareerTalentTree(_PlayerModel.LevelOneCareerTalentTree);
                break;
            case TalentTreeType.LevelTwoCareer:
                _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].LevelTwoCareerTalentTree = new CareerTalentTree(_PlayerModel.LevelTwoCareerTalentTree);
                break;
            case TalentTreeType.StarMap:
                _GameCoreModel.GameSaveData.StarMap = new StarMapTree(_PlayerModel.StarMapTree);
                break;
            default:
                break;
        }

        // Stats are added only after the save is written, because AddTalentStats reads the career
        // trees from the save.
        AddTalentStats();
        this.GetSystem<SkillSystem>().CheckSkillInstanceAvailable();
        this.SendEvent(new TalentTreeSetEvent(currentTalentTreeType));
        this.GetSystem<QuestSystem>().TryCompleteMission(QuestType.LearnTalent);
    }

    /// <summary>
    /// Only the career tree matching the current spec level can be reset. A level-1 spec allows
    /// resetting LevelOneCareer, a level-2 spec allows LevelTwoCareer, and every other case returns
    /// false.
    /// </summary>
    public bool CanResetCareerTalentTree(TalentTreeType talentTreeType)
    {
        int specLevel = GetSpecLevel(GetPlayerSpec());
        return talentTreeType switch
        {
            TalentTreeType.LevelOneCareer => specLevel == 1,
            TalentTreeType.LevelTwoCareer => specLevel == 2,
            _ => false,
        };
        
    }

    /// <summary>
    /// Clears a career tree while keeping its total points, stores the empty tree in the save, and
    /// demotes the career by one tier. It then rebuilds stats and sends the tree, spec and reset
    /// events.
    /// </summary>
    public void ResetTalentTree(TalentTreeType talentTreeType)
    {
        if (!CanResetCareerTalentTree(talentTreeType))
        {
            return;
        }

        RemoveTalentStats(); 
        HeroSaveData saveData = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx];

        switch (talentTreeType)
        {
            case TalentTreeType.LevelOneCareer:
                _PlayerModel.LevelOneCareerTalentTree = new CareerTalentTree(saveData.LevelOneCareerTalentTree.TotalPoints);
                saveData.LevelOneCareerTalentTree = new CareerTalentTree(_PlayerModel.LevelOneCareerTalentTree);
                // Example: resetting the level-one tree with Career 8 gives GetBaseSpec(8) = 7.
                // Resetting the level-two tree with Career 9 gives GetLevelOneSpec(9) = 8.
                saveData.Career = GetBaseSpec(saveData.Career);
                _PlayerModel.Spec = saveData.Career;
                break;
            case TalentTreeType.LevelTwoCareer:
                _PlayerModel.LevelTwoCareerTalentTree = new CareerTalentTree(saveData.LevelTwoCareerTalentTree.TotalPoints);
                saveData.LevelTwoCareerTalentTree = new CareerTalentTree(_PlayerModel.LevelTwoCareerTalentTree);
                saveData.Career = GetLevelOneSpec(saveData.Career);
                _PlayerModel.Spec = saveData.Career;
                break;
            default:
                break;
        }

        AddTalentStats();

        this.SendEvent(new TalentTreeSetEvent(talentTreeType));
        this.GetSystem<SkillSystem>().CheckSkillInstanceAvailable();
        this.SendEvent(new SwitchPlayerSpecEvent());
        this.SendEvent(new UnlockPlayerSpecEvent());
        this.SendEvent(new ResetSpecTreeEvent());
    }
    /// <summary>
    /// Drops uncommitted edits by rebuilding the working tree from its saved counterpart, with
    /// stats removed and re-added around the change.
    /// </summary>
    public void RevertTalentTree(TalentTreeType currentTalentTreeType)
    {
        RemoveTalentStats();
        switch (currentTalentTreeType)
        {
            case TalentTreeType.common:
                _PlayerModel.TalentTree = new TalentTree(GetSelectedPresetTree());
                break;
            case TalentTreeType.LevelOneCareer:
                _PlayerModel.LevelOneCareerTalentTree = new CareerTalentTree(_GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].LevelOneCareerTalentTree);
                break;
            case TalentTreeType.LevelTwoCareer:
                _PlayerModel.LevelTwoCareerTalentTree = new CareerTalentTree(_GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].LevelTwoCareerTalentTree);
                break;
            case TalentTreeType.StarMap:
                _PlayerModel.StarMapTree = new StarMapTree(_GameCoreModel.GameSaveData.StarMap);
                break;
            default:
                break;
        }

        AddTalentStats();
        this.SendEvent(new TalentTreeSetEvent(currentTalentTreeType));
    }
    /// <summary>
    /// Rebuilds the working tree from the save like RevertTalentTree, but it doesn't touch stats or
    /// send events, so callers such as SwitchPlayerSpec handle those.
    /// </summary>
    public void InitTalentTree(TalentTreeType type)
    {
        switch (type)
        {
            case TalentTreeType.common:
                _PlayerModel.TalentTree = new TalentTree(GetSelectedPresetTree());
                break;
            case TalentTreeType.LevelOneCareer:
                _PlayerModel.LevelOneCareerTalentTree = new CareerTalentTree(_GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].LevelOneCareerTalentTree);
                break;
            case TalentTreeType.LevelTwoCareer:
                _PlayerModel.LevelTwoCareerTalentTree = new CareerTalentTree(_GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].LevelTwoCareerTalentTree);
                break;
            case TalentTreeType.StarMap:
                _PlayerModel.StarMapTree = new StarMapTree(_GameCoreModel.GameSaveData.StarMap);
                break;
            default:
                break;
        }
    }
    /// <summary>
    /// Grants points to the saved trees only, and for the common tree to every preset. The working
    /// copies in _PlayerModel are not changed here.
    /// </summary>
    public void AddTalentPoints(int points, TalentTreeType type)
    {
        switch (type)
        {
            case TalentTreeType.common:
                HeroSaveData saveData = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx];
                for (int i = 0; i < saveData.PresetTalents.Count; i++)
                {
                    saveData.PresetTalents[i].TalentTree.AddPoints(points);
                }
                break;
            case TalentTreeType.LevelOneCareer:
                _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].LevelOneCareerTalentTree.AddPoints(points);
                break;
            case TalentTreeType.LevelTwoCareer:
                _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].LevelTwoCareerTalentTree.AddPoints(points);
                break;
            case TalentTreeType.StarMap:
                _GameCoreModel.GameSaveData.StarMap.AddPoints(points);
                break;
            default:
                break;
        }
        this.SendEvent(new TalentTreeSetEvent(type));
    }
    /// <summary>
    /// Returns the selected preset's tree and repairs the save data when needed. With no presets,
    /// one is created around saveData.TalentTree with a localized name and selected.
    /// </summary>
    public TalentTree GetSelectedPresetTree()
    {
        HeroSaveData saveData = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx];
        if (saveData.PresetTalents == null || saveData.PresetTalents.Count == 0)
        {
            saveData.PresetTalents = new List<PresetTalent>
            {
                new PresetTalent { TreeName = new LocalizedString("GameInfoTable", "UnknownTree").GetLocalizedString(), TalentTree = saveData.TalentTree }
            };
            saveData.SelectPresetTreeIndex = 0;
        }
        if (saveData.PresetTalents.Count > 0)
        {
            // An out-of-range selection index falls back to the first preset, so the final
            // indexing stays within range.
            if (saveData.SelectPresetTreeIndex < 0 || saveData.SelectPresetTreeIndex >= saveData.PresetTalents.Count)
            {
                saveData.SelectPresetTreeIndex = 0;
            }
        }
        return saveData.PresetTalents[saveData.SelectPresetTreeIndex].TalentTree;
    }
    /// <summary>
    /// Maps twelve specs to their achievements. Only CheckSteamSpecAchievement reads it.
    /// </summary>
    private Dictionary<PlayerSpec, Achievement> _SpecAchievemntDict = new Dictionary<PlayerSpec, Achievement>() 
    { 
        { PlayerSpec.FrenzyLord, Achievement.ACHIEVEMENT_MAX_LEVEL_BERSERKER },
        { PlayerSpec.BloodmarchChampion, Achievement.ACHIEVEMENT_MAX_LEVEL_BLOODWARRIOR },
        { PlayerSpec.Warmaster, Achievement.ACHIEVEMENT_MAX_LEVEL_WARLORD },
        { PlayerSpec.Spartan, Achievement.ACHIEVEMENT_MAX_LEVEL_SPARTAN },
        { PlayerSpec.Deadeye, Achievement.ACHIEVEMENT_MAX_LEVEL_SHARPSHOOTER },
        { PlayerSpec.Beastmaster, Achievement.ACHIEVEMENT_MAX_LEVEL_BEASTMASTER },
        { PlayerSpec.VenomMaster, Achievement.ACHIEVEMENT_MAX_LEVEL_VENOMANCER },
        { PlayerSpec.Assassin, Achievement.ACHIEVEMENT_MAX_LEVEL_ASSASSIN },
        { PlayerSpec.ArcaneFusionMage, Achievement.ACHIEVEMENT_MAX_LEVEL_ARCANESAGE },
        { PlayerSpec.Spellblade, Achievement.ACHIEVEMENT_MAX_LEVEL_SPELLBLADE },
        { PlayerSpec.Necromancer, Achievement.ACHIEVEMENT_MAX_LEVEL_WARLOCK },
        { PlayerSpec.Lich, Achievement.ACHIEVEMENT_MAX_LEVEL_LICH },
    };
    /// <summary>
    /// Sets the career in both the save data and the model. For a level-1 or level-2 spec, it
    /// reloads that career tree from the save, starts it at the spec config's StartNodeId, commits
    /// it through SetTalentTree and unlocks the change-class achievement. A level-0 spec only
    /// updates the career and sends the event.
    /// </summary>
    public void SwitchPlayerSpec(PlayerSpec spec)
    {
        HeroSaveData saveData = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx];
        int specLevel = GetSpecLevel(spec);
        saveData.Career = spec;
        _PlayerModel.Spec = spec;
        if (specLevel == 1)
        {
            InitTalentTree(TalentTreeType.LevelOneCareer);
            _PlayerModel.LevelOneCareerTalentTree.SwitchPlayerSpec(GetPlayerSpecConfig(spec).StartNodeId, spec);
            SetTalentTree(TalentTreeType.LevelOneCareer);
            SystemManager.instance.steamAchievement.SetAchievementUnlock(Achievement.ACHIEVEMENT_COMPLETE_1CHANGECLASS);
        }
        else if (specLevel == 2)
        {
            InitTalentTree(TalentTreeType.LevelTwoCareer);
            _PlayerModel.LevelTwoCareerTalentTree.SwitchPlayerSpec(GetPlayerSpecConfig(spec).StartNodeId, spec);
            SetTalentTree(TalentTreeType.LevelTwoCareer);
            SystemManager.instance.steamAchievement.SetAchievementUnlock(Achievement.ACHIEVEMENT_COMPLETE_2CHANGECLASS);
            CheckSteamSpecAchievement(spec);
        }
        this.SendEvent(new SwitchPlayerSpecEvent());
    }
    /// <summary>
    /// Unlocks a spec achievement only for a level-2 spec listed in the dictionary, and only when
    /// the hero's current level is exactly 100.
    /// </summary>
    public void CheckSteamSpecAchievement(PlayerSpec spec)
    {
        if (GetSpecLevel(spec) != 2 || !_SpecAchievemntDict.TryGetValue(spec, out var achievement))
        {
            return;
        }
        if (_GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].HeroLevel.CurLevel == 100)
        {
            SystemManager.instance.steamAchievement.SetAchievementUnlock(achievement);
        }
    }

    /// <summary>
    /// The level comes from the spec value modulo 7. A remainder of 0 gives level 0, 1 or 4 gives
    /// level 1, and 2, 3, 5 or 6 gives level 2. For example, 9 % 7 = 2, so spec 9 is level 2.
    /// </summary>
    public int GetSpecLevel(PlayerSpec playerSpec)
    {
        if ((int)playerSpec % 7 == 0)
        {
            return 0;
        }
        if ((int)playerSpec % 7 == 1 || (int)playerSpec % 7 == 4)
        {
            return 1;
        }
        return 2;
    }

    public PlayerSpec GetPlayerSpec()
    {
        return _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].Career;
    }
    /// <summary>
    /// Integer division rounds down to the group's first value. For example, 12 / 7 * 7 = 7.
    /// </summary>
    public PlayerSpec GetBaseSpec(PlayerSpec spec)
    {
        return (PlayerSpec)(((int)spec) / 7 * 7);
    }

    /// <summary>
    /// Level-two remainders 2 and 3 map to base + 1, and 5 and 6 map to base + 4. For example, 12
    /// gives 7 + 4 = 11. Level-one and base specs are returned unchanged.
    /// </summary>
    public PlayerSpec GetLevelOneSpec(PlayerSpec spec)
    {
        int baseSpec = (int)GetBaseSpec(spec);
        int target = (int)spec % 7;
        if (target == 2 || target == 3)
        {
            return  (PlayerSpec)(baseSpec + 1);
        }
        if (target == 5 || target == 6)
        {
            return (PlayerSpec)(baseSpec + 4);
        }
        return spec;
    }
    /// <summary>
    /// Switching is only allowed on the main screen. A level-1 target needs any unlocked spec level
    /// and a current level-0 career. A level-2 target needs unlocked level 2 and a current career
    /// that is not level 2. A level-0 target always returns false.
    /// </summary>
    public bool CanSwitchToCareer(PlayerSpec targetPlayerSpec)
    {
        HeroSaveData heroSaveData = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx];
        if(heroSaveData == null || GameCore.GameState.Value != GameStates.MainScreen)
        {
            return false;
        }
        PlayerSpec curPlayerSpec = heroSaveData.Career;
        int maxUnlockedSpecLevel = GetUnlockedMaxSpecLevel();

        bool isUnlockable = false;
        int targetSpecLevel = GetSpecLevel(targetPlayerSpec);
        if (targetSpecLevel == 1)
        {
            isUnlockable =
                maxUnlockedSpecLevel != 0 && 
                GetSpecLevel(curPlayerSpec) == 0;
        }
        else if (targetSpecLevel == 2)
        {
            if (maxUnlockedSpecLevel == 2 && GetSpecLevel(curPlayerSpec) != 2)
            {
                int targetSubSpecLevel = (int)targetPlayerSpec % 7;
                int curSubSpecLevel = (int)curPlayerSpec % 7;

                // Remainder 1 may advance only to 2 or 3, and remainder 4 only to 5 or 6. A
                // current level-0 career has remainder 0, so it never qualifies here.
                isUnlockable =
                    (curSubSpecLevel == 1 &&
                    (targetSubSpecLevel == 2 || targetSubSpecLevel == 3))
                    ||
                    (curSubSpecLevel == 4 &&
                    (targetSubSpecLevel == 5 || targetSubSpecLevel == 6));
            }
            else
            {
                isUnlockable = false;
            }
        }
        return isUnlockable;
    }

    /// <summary>
    /// Derived from the highest unlocked secret realm level: 4 or more gives 2, 1 to 3 gives 1, and
    /// anything lower gives 0.
    /// </summary>
    public int GetUnlockedMaxSpecLevel()
    {
        int maxSpecLevel = 0;
        int maxSecretRealmLevel = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].UnlockedMaxSecretRealmLevel;
        // 返回maxSpecLevel
        if (maxSecretRealmLevel >= 4)
        {
            maxSpecLevel = 2;
        }
        else if (maxSecretRealmLevel >= 1)
        {
            maxSpecLevel = 1;
        }
        else
        {
            maxSpecLevel = 0;
        }
        return maxSpecLevel;
    }

    /// <summary>
    /// Builds the reward hint for a secret realm stone. It lists each career level the reward would
    /// newly unlock, then the career talent points it grants, each on a new line.
    /// </summary>
    public string GetSecretRealmTalentRewardsString(SharedCurrencyType secretRealmStoneType)
    {
        string str = "";
        int maxUnlockedSpecLevel;
        int avalivableLevelOneTalentPoints;
        int avalivableLevelTwoTalentPoints;
        this.GetSystem<BattleManageSystem>().GetSecretRealmRewardsInfo(
            secretRealmStoneType, 
            out maxUnlockedSpecLevel, 
            out avalivableLevelOneTalentPoints, 
            out avalivableLevelTwoTalentPoints
        );

        int unlockedMaxSpecLevel = GetUnlockedMaxSpecLevel();
        // Example: with current maximum 0 and reward maximum 2, the text becomes the unlock hint,
        // then level 1, a separator, then level 2. When the reward maximum is not above the
        // current one, nothing is appended and the text may start with a newline.
        for (int i = unlockedMaxSpecLevel + 1; i <= maxUnlockedSpecLevel; i++)
        {
            if(i == unlockedMaxSpecLevel + 1)
            {
                str += new LocalizedString("GameInfoTable", "UnlockCareerLevelHint").GetLocalizedString();
            }
            str += new LocalizedString("GameInfoTable", "CareerLevel").GetLocalizedString(i);
            if(i != maxUnlockedSpecLevel)
            {
                str += "、";
            }
        }
        if(avalivableLevelOneTalentPoints > 0)
        {
            str += "\n" + new LocalizedString("GameInfoTable", "GetLevelOneTalentPointsHint").GetLocalizedString() + avalivableLevelOneTalentPoints;
        }
        if (avalivableLevelTwoTalentPoints > 0)
        {
            str += "\n" + new LocalizedString("GameInfoTable", "GetLevelTwoTalentPointsHint").GetLocalizedString() + avalivableLevelTwoTalentPoints;
        }
        return str;
    }

    public void RefreshPetEquip()
    {
        Inventory succubusEquip = this.GetSystem<ItemManageSystem>().GetInventory(InventoryType.PetBattle);
        for (int i = 0; i < succubusEquip.Slots.Length; i++)
        {
            // Slot i is available when i is at most the ExtraPet stat. For example, ExtraPet 1
            // opens slots 0 and 1.
            succubusEquip.Slots[i].IsAvaliable = i <= _PlayerModel.PlayerStats.GetStatsValue(StatsType.ExtraPet);
        }
    }

    /// <summary>
    /// Replaces the working common tree with a new tree built from the chosen preset and records
    /// the selection, with stats rebuilt around the change. selectIdx must be a valid index into
    /// PresetTalents. The preset itself is not rewritten here.
    /// </summary>
    public void LoadPresetTree(int selectIdx)
    {
        RemoveTalentStats();
        HeroSaveData saveData = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx];
        TalentTree talentTree = saveData.PresetTalents[selectIdx].TalentTree;
        this.GetModel<PlayerModel>().TalentTree = new TalentTree(talentTree);
        saveData.SelectPresetTreeIndex = selectIdx;
        AddTalentStats();
        this.GetSystem<SkillSystem>().CheckSkillInstanceAvailable();
        this.SendEvent(new TalentTreeSetEvent(TalentTreeType.common));
    }

    /// <summary>
    /// Decodes a shared tree and applies as much of it as the player's current point total allows,
    /// then commits it through SetTalentTree. On failure it returns false with the decoder's
    /// message or the key ImportCareerDiff.
    /// </summary>
    public bool ImportTalentTree(string code, out string errorMessage)
    {
        var imported = TalentTreeSerializer.Decode(code, out errorMessage);
        if (imported == null)
        {
            return false;
        }

        var player = _PlayerModel.TalentTree;

        // 职业不同直接拒绝
        if (imported.StartNodeID != player.StartNodeID)
        {
            errorMessage = "ImportCareerDiff";
            return false;
        }
        // 总点数（含起始节点）
        int totalPoints = player.TotalPoints;
        // 部分导入：从 StartNodeID 沿连接前驱按顺序消耗剩余点数
        var importedNodeSet = new HashSet<int>(imported.UnlockedNodeIDs);
        var newNodeIDs = new List<int>();
        var visitedImported = new HashSet<int>();
        var importStack = new Stack<int>();
        importStack.Push(imported.StartNodeID);
        int remainingPoints = totalPoints;
        // Depth-first walk from the start node over the imported nodes only. Every node after the
        // start costs one point, and the walk stops once the points run out. With zero points only
        // the start node is kept. If the start node isn't among the imported nodes, nothing is
        // kept.
        while (importStack.Count > 0 && (newNodeIDs.Count == 0 || remainingPoints > 0))
        {
            int id = importStack.Pop();
            // A node can be pushed more than once before it is popped, so duplicates and nodes
            // outside the imported set are dropped here.
            if (visitedImported.Contains(id) || !importedNodeSet.Contains(id)) continue;
            visitedImported.Add(id);
            newNodeIDs.Add(id);
            if (id != imported.StartNodeID) remainingPoints--;
            var node = GetTalentNodeConfig(id);
            // Connections are pushed in reverse order so the first listed connection is popped,
            // and therefore spent on, first.
            for (int i = node.Connections.Count - 1; i >= 0; i--)
            {
                int conn = node.Connections[i];
                if (!visitedImported.Contains(conn) && importedNodeSet.Contains(conn))
                    importStack.Push(conn);
            }
        }
        // 清理 AttributePicks 中未包含在部分导入范围内的选择
        var newUnlockedSet = new HashSet<int>(newNodeIDs);
        // Attribute picks for nodes cut off by the point limit are removed so no stats are granted
        // for unlearned nodes.
        var picksToRemove = new List<int>();
        foreach (int pickKey in imported.AttributePicks.Keys)
        {
            if (!newUnlockedSet.Contains(pickKey))
                picksToRemove.Add(pickKey);
        }
        foreach (int key in picksToRemove)
            imported.AttributePicks.Remove(key);
        imported.UnlockedNodeIDs = newNodeIDs;
        // Example: with 2 points and an imported chain Start–A–B–C, the walk keeps Start, A and B,
        // drops C, and sets used points to 2, since the start node isn't counted.
        imported.TotalPointsUsed = newNodeIDs.Count > 0 ? newNodeIDs.Count - 1 : 0;
        imported.TotalPoints = totalPoints;
        _PlayerModel.TalentTree = imported;
        // SetTalentTree writes the imported tree into the selected preset and rebuilds stats, but
        // RemoveTalentStats runs only after the working tree has already been replaced.
        SetTalentTree(TalentTreeType.common);
        errorMessage = null;
        return true;
    }
}
