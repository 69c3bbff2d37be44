/*
 * Rebuilds the player's runtime state from the loaded hero save. It first normalizes stored items,
 * then resets battle data and recreates the PlayerModel containers. After that it reapplies soul
 * skills, difficulty, equipped gear and potions, story progress, deployed pets, skill-gem effects
 * and talent stats. It ends by refreshing the shops when needed and sending BaseSkillModifyEvent
 * for both hands. The model containers are recreated before anything is equipped or applied
 * further down.
 */
using QFramework;
using UnityEngine;

/// <summary>
/// 初始化玩家属性
/// </summary>
public class InitCharacterCommand : AbstractCommand
{
    protected override void OnExecute()
    {
        PlayerModel playerModel = this.GetModel<PlayerModel>();
        ItemManageSystem itemManageSystem = this.GetSystem<ItemManageSystem>();
        TalentTreeSystem talentTreeSystem = this.GetSystem<TalentTreeSystem>();

        HeroSaveData heroSaveData = this.SendQuery(new HeroSaveQuery());
        // The hero's inventory, potion inventory, shop items and the shared chest all get the same
        // pass; any that are null are skipped.
        foreach (Inventory inventory in new Inventory[]
        {
            heroSaveData.Inventory,
            heroSaveData.PotionInventory,
            heroSaveData.ShopItems,
            this.GetModel<GameCoreModel>().GameSaveData.Chest
        })
        {
            if (inventory == null)
            {
                continue;
            }

            foreach (InventorySlot slot in inventory.Slots)
            {
                Equipment equipment = slot.Item as Equipment;
                // An item stored as plain Equipment whose config is a PotionConfigSO is replaced
                // in its slot by a Potion built from it.
                if (equipment != null && !(equipment is Potion))
                {
                    PotionConfigSO potionConfig = itemManageSystem.GetItemConfig(equipment.ItemID) as PotionConfigSO;
                    if (potionConfig != null)
                    {
                        slot.Item = Potion.CopyFrom(equipment, potionConfig);
                    }
                }

                // Read again because the slot may now hold the new Potion.
                equipment = slot.Item as Equipment;
                if (equipment == null)
                {
                    continue;
                }

                // Only items whose config is an EquipmentConfigSO get their skill synced.
                EquipmentConfigSO equipmentConfig = itemManageSystem.GetItemConfig(equipment.ItemID) as EquipmentConfigSO;
                if (equipmentConfig != null)
                {
                    itemManageSystem.SyncEquipmentSkill(equipment, equipmentConfig);
                }
            }
        }

        //重设战斗数据
        this.GetModel<BattleStatsModel>().Reset();

        // Assigning replaces any callback from an earlier load instead of adding a second one.
        heroSaveData.HeroLevel.OnLevelUp = () =>
        {
            // Each hero level gives the common talent tree a point.
            talentTreeSystem.AddTalentPoints(1, TalentTreeType.common);
            this.SendEvent<LevelUpEvent>(new LevelUpEvent(DeployUnitType.Player));
        };


        playerModel.Spec = heroSaveData.Career;
        playerModel.TalentTree = new TalentTree(talentTreeSystem.GetSelectedPresetTree());
        playerModel.LevelOneCareerTalentTree = new CareerTalentTree(heroSaveData.LevelOneCareerTalentTree);
        playerModel.LevelTwoCareerTalentTree = new CareerTalentTree(heroSaveData.LevelTwoCareerTalentTree);
        playerModel.PlayerStats = new PlayerStats();
        playerModel.PlayerStats.SetStatsValue(StatsType.SoulPoint, heroSaveData.AcquiredSoulPoints);
        playerModel.AutoCastSkillInstances = new System.Collections.Generic.Dictionary<int, AutoCastSkillEffectInstance>();
        playerModel.MainHandSkillInstance = heroSaveData.BaseMainHandSkill;
        playerModel.OffHandSkillInstance = null;
        playerModel.ClickSkillInstance = heroSaveData.BaseClickSkill;
        // A selected-ticket index of -1 means no Massarce ticket is chosen, the same value
        // SetMassarceTicketCommand uses to clear it.
        playerModel.MassarceModeInfo = new MassarceModeInfo(null,-1);
        playerModel.CurrentObservePet = null;
        playerModel.UsedSoulPoint = 0;
        playerModel.CraftInfo = new CraftInfo();
        // Holds the stats of three pets.
        playerModel.EquippedPetStats = new UnitStats[3];
        playerModel.StarMapTree = new StarMapTree(this.GetModel<GameCoreModel>().GameSaveData.StarMap);
        playerModel.AddedConditionStats = new System.Collections.Generic.HashSet<StatsConditionType>();
        playerModel.DPSStatisticsManager = new DPSStatisticsManager();
        playerModel.GemsEffectDict = new System.Collections.Generic.Dictionary<int, System.Collections.Generic.Dictionary<int, StatsModifier>>();
        playerModel.PetShopInfo = new PetShopInfo(-1);
        for (int i = 0; i < heroSaveData.ActiveSoulSkills.Count; i++)
        {
            this.GetSystem<SkillSystem>().ActiveSoulSkill(heroSaveData.ActiveSoulSkills[i]);
        }

        itemManageSystem.ModifyWorldDifficulty(heroSaveData.SelectedDifficulty);

        // Each occupied slot is cast to EquipmentSlot, so EquippedInventory and PotionInventory
        // must hold EquipmentSlot objects or the cast throws.
        for (int i = 0; i < heroSaveData.EquippedInventory.Slots.Length; i++)
        {
            if (heroSaveData.EquippedInventory.Slots[i].Item != null)
            {
                this.GetSystem<ItemManageSystem>().EquipItem(heroSaveData.EquippedInventory.Slots[i].Item as Equipment
                    , (EquipmentSlot)heroSaveData.EquippedInventory.Slots[i]);
            }
        }

        for (int i = 0; i < heroSaveData.PotionInventory.Slots.Length; i++)
        {
            if (heroSaveData.PotionInventory.Slots[i].Item != null)
            {
                this.GetSystem<ItemManageSystem>().EquipItem(heroSaveData.PotionInventory.Slots[i].Item as Equipment
                    , (EquipmentSlot)heroSaveData.PotionInventory.Slots[i]);
            }
        }

        GameCoreModel gameCoreModel = this.GetModel<GameCoreModel>();
        // The chapter command resets the stage to 0 by itself, so the stage command must come
        // after it to restore the saved stage.
        this.SendCommand(new SetStoryChapterCommand(gameCoreModel.GameSaveData.GameUnlockInfo.UnlockedStoryChapter));
        this.SendCommand(new SetStoryStageCommand(gameCoreModel.GameSaveData.GameUnlockInfo.UnlockedStoryStage));


        //init deployed pet
        for (int i = 0; i < heroSaveData.PetDeployInventory.Slots.Length; i++)
        {
            // The slot index becomes the pet's DeployUnitType. It is copied into a per-iteration
            // local, so each callback reports its own slot rather than the loop's final index.
            Pet pet = heroSaveData.PetDeployInventory.Slots[i].Item as Pet;
            if (pet != null)
            {
                var deployUnitType = (DeployUnitType)i;
                pet.Level.OnLevelUp = () =>
                {
                    this.SendEvent<LevelUpEvent>(new LevelUpEvent(deployUnitType));
                };
            }
        }
        // The deployed pets' stats, which the battle gives them when it spawns them.
        this.GetSystem<PetSystem>().UpdateEquippedPet();

        //init skill stone
        SkillSystem skillSystem = this.GetSystem<SkillSystem>();
        // Soul-skill stones are skipped because their skills were activated above; an occupied
        // slot here must hold a SkillStone.
        for (int i = 0;i < heroSaveData.SkillInventory.Slots.Length; i++)
        {
            if (heroSaveData.SkillInventory.Slots[i].Item != null && 
                (heroSaveData.SkillInventory.Slots[i].Item as SkillStone).skill.SkillType != SkillType.SoulSkill)
            {
                skillSystem.CalSkillGemsEffect((heroSaveData.SkillInventory.Slots[i].Item as SkillStone).skill);
            }
        }

        talentTreeSystem.AddTalentStats();

        Inventory shopInventory = itemManageSystem.GetInventory(InventoryType.Shop, 0);
        // The shop is rerolled when it is empty or when it holds any legendary equipment;
        // otherwise its saved stock is kept.
        bool needsShopRefresh = shopInventory.ItemCount == 0;
        if (!needsShopRefresh)
        {
            foreach (InventorySlot slot in shopInventory.Slots)
            {
                if (slot.Item != null
                    && itemManageSystem.GetItemConfig(slot.Item.ItemID) is EquipmentConfigSO equipmentConfig
                    && equipmentConfig.IsLegendary)
                {
                    needsShopRefresh = true;
                    break;
                }
            }
        }

        if (needsShopRefresh)
        {
            itemManageSystem.RefreshShop();
        }

        // The pet shop is refilled only when it is empty.
        if (itemManageSystem.GetInventory(InventoryType.PetShop, 0).ItemCount == 0)
        {
            itemManageSystem.RefreshEggs();
        }

        // The loaded hero's base skills replace the previous ones, so both hand slots redraw.
        this.SendEvent(new BaseSkillModifyEvent(true));
        this.SendEvent(new BaseSkillModifyEvent(false));
    }
}
