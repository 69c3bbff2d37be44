/*
 * Drives the battle scene's view layer: Start fetches the models and systems from the game
 * architecture, then subscribes to battle events for as long as the game object lives and turns
 * them into unit displays, skill effects, projectiles, loot and UI state. A skill cast goes from
 * an event into the CastSkillEffect coroutine, which works out how many repeats to run and calls
 * GenerateSkillEffect for each one; that method adjusts a per-cast SkillInstance, resolves the
 * targets and spawns effects or projectiles. Update ticks the battle and buff systems every frame
 * and times the running battle. When a battle ends, BattleFinish records rewards, unlocks and
 * achievements for the current challenge type. For several modes it then calls
 * DealWithBattleEndOperation, which either shows the repeat and next buttons or starts a countdown
 * that calls RepeatStage or EnterNextStage, both of which lead to ReEnterBattle.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using DamageNumbersPro;
using UnityEngine;
using QFramework;
using TMPro;
using UnityEngine.Localization;
using UnityEngine.UI;


/// <summary>
/// Implements IController so that the framework extension calls used throughout (GetModel,
/// GetSystem, SendCommand, SendQuery, RegisterEvent) resolve against the architecture returned by
/// GetArchitecture.
/// </summary>
public class BattleManager : MonoBehaviour, IController
{
    //Constant
    public const float STORYWAVEINTERVAL = 3;
    public const float BATTLEENDINTERVAL = 5;
    /// <summary>
    /// Used as the spawn timer bar's maximum in both Abyss and DemonicAbyss modes.
    /// </summary>
    public const float ABYSSWAVEINTERVAL = 5;
    /// <summary>
    /// Maximum value of the progress bar in Adventure and DemonicAbyss modes, and of the dedicated
    /// Abyss progress slider.
    /// </summary>
    public const float ABYSSMAXPROGRESS = 10000;
    /// <summary>
    /// Progress bar maximum for a Massacre secret realm round, applied when the selection event
    /// fires.
    /// </summary>
    public const float SECRETREALMPROGRESS = 50;

    //UI
    //Battle
    public BattleUnitDisplay[] PlayerUnitDisplays;
    /// <summary>
    /// Both display arrays are indexed by BattlePosition.Position. InitBattleUI writes each
    /// element's own index and side into its BattlePosition, so a position read back from a display
    /// maps to the same element in GetBattleUnitDisplay.
    /// </summary>
    public BattleUnitDisplay[] EnemyUnitDisplays;
    /// <summary>
    /// A single display, returned by GetBattleUnitDisplay for every position whose side is neither
    /// Player nor Enemy.
    /// </summary>
    public BattleUnitDisplay DummyUnitDisplays;
    /// <summary>
    /// Its slider maximum is set per challenge type in InitBattleUI and by the Survive secret realm
    /// selection. It is hidden when a boss is due, when the spawn timer finishes, and in
    /// ResetBattleUI.
    /// </summary>
    public ProgressBar EnemySpawnTimerBar;
    /// <summary>
    /// Shared progress bar for Adventure, LimitTimeKill, Massacre secret realm and DemonicAbyss.
    /// Story and Abyss progress go to their own sliders, and the progress handler returns early for
    /// those two modes.
    /// </summary>
    public Slider BattleProgress;
    public GameObject StoryModeUI;
    public Slider StoryBattleProgress;
    public GameObject DropItemPrefab;
    public GameObject PlayerPrefab;
    /// <summary>
    /// Whether this button is active is also read in DealWithBattleEndOperation, where it sets the
    /// visibility of the matching auto-next button.
    /// </summary>
    public Button NextStageButton;
    public Animator BossBattleBtnAnim;
    public Button RepeatStageButton;
    /// <summary>
    /// Three chests. ActiveMassarceTreasures reveals element 0, 1 and 2 at 100, 500 and 1000 kills.
    /// </summary>
    public GameObject[] TreasureChests;
    /// <summary>
    /// Shows the remaining time with one decimal in LimitTimeKill and SecretRealm modes. It is
    /// hidden again by ResetBattleUI.
    /// </summary>
    public TextMeshProUGUI CountDownText;
    public GameObject ReturnHint;

    /// <summary>
    /// Filled with the remaining time in Abyss mode; its maximum is BattleManageSystem.ABYSSTIMER.
    /// </summary>
    public Slider AbyssModeCountDownSlider;
    public Slider AbyssModeProgressSlider;
    /// <summary>
    /// Slot i is shown only while (AbyssEffectType)i is among the active abyss effects, so the slot
    /// order must follow the enum order.
    /// </summary>
    public AbyssEffectSlotView[] AbyssEffectSlots;

    /// <summary>
    /// Start installs on and off actions that show and hide IdlePanel.
    /// </summary>
    public SwitchBtn IdleBtn;
    public GameObject IdlePanel;

    public GameObject EnemySpawnEffect;
    public GameObject BattleEndObject;
    public TextMeshProUGUI EndText;

    /// <summary>
    /// Activated only when a secret realm battle ends in success.
    /// </summary>
    public GameObject SecretRealmTreasure;

    /// <summary>
    /// In GenerateSecretRealmSelections, view i reads element i of the two-item challenge and
    /// negative draws. In the SecretRealmSelectedEvent handler, all of them are hidden once a
    /// choice is made.
    /// </summary>
    public SecretRealmSelectionView[] SecretRealmSelectionViews;
    public GameObject TreasureIconsRoot;
    /// <summary>
    /// Tinted opaque white one by one as the kill count passes 100, 500 and 1000 in LimitTimeKill
    /// mode.
    /// </summary>
    public Image[] TreasureIcons;

    /// <summary>
    /// Created in Start. A spawn effect is taken from it for each enemy or dummy spawn and returned
    /// one second later; returning an object runs the pool's reset callback, which deactivates it.
    /// </summary>
    public SimpleObjectPool<GameObject> EnemySpawnEffectPool;

    /// <summary>
    /// Displays _AdventureLifeTimer as minutes and seconds; ReEnterBattle resets the text.
    /// </summary>
    public TextMeshProUGUI AdventureTimer;

    /// <summary>
    /// Shown by GenerateBoss for STORYWAVEINTERVAL seconds, with the boss sprite and localized
    /// name, before the boss spawns.
    /// </summary>
    [Header("Boss提示信息")] public GameObject BossAlert;
    public SpriteRenderer BossIncomingSprite;
    public TextMeshProUGUI BossIncomingText;

    /// <summary>
    /// Shown while the automatic repeat or next-stage countdown runs. The left-time text is updated
    /// on each timer tick.
    /// </summary>
    public GameObject AutoEnterNextStageHint;
    public TextMeshProUGUI AutoEnterNextStageLeftTimeHint;
    public TextMeshProUGUI AutoNextStageHintText;

    public GameObject LevelUpEffect;

    /// <summary>
    /// The two auto buttons appear only when the end-of-battle operation is None, and each mirrors
    /// whether its plain counterpart is visible.
    /// </summary>
    public GameObject SetAutoRepeatButton;
    public GameObject SetAutoNextButton;
    /// <summary>
    /// Appears once 1000 kills are reached in LimitTimeKill mode and is hidden again in
    /// BattleFinish.
    /// </summary>
    public GameObject LimitTimeFinishButton;
    /// <summary>
    /// Enabled only for DemonicAbyss battles in InitBattleUI.
    /// </summary>
    public GameObject DemonAbyssEffect;

    //System
    private BattleManageSystem _BattleManageSystem;
    /// <summary>
    /// These service references are assigned once in Start and read by every handler and public
    /// method afterwards, so those methods assume Start has already run.
    /// </summary>
    private BuffSystem _BuffSystem;
    private BattleStatsModel _BattleStatsModel;
    private PlayerModel _PlayerModel;
    private SkillSystem _SkillSystem;
    private ItemManageSystem _ItemManagerSystem;
    private GameCoreModel _GameCoreModel;
    private QuestSystem _QuestSystem;

    //Timer Entity
    private CountDownTimer _AutoEnterNextStageCountDownTimer;

    //Variable
    private bool _IsSuccess;
    /// <summary>
    /// Maps each boss unit id to a base achievement. BattleFinish adds offsets of i * 6 and 18 + i
    /// * 6 to the base value, and it indexes the dictionary directly, so the boss id of a won boss
    /// challenge must be one of these keys.
    /// </summary>
    private Dictionary<int, Achievement> _BossAchieveDict = new Dictionary<int, Achievement>()
    {
        { UnitDB.GoblinKingZombie, Achievement.ACHIEVEMENT_COMPLETE_BOSS_GOBLIN_BASIC },
        { UnitDB.WereWolfBoss, Achievement.ACHIEVEMENT_COMPLETE_BOSS_WEREWOLF_BASIC },
        { UnitDB.BossBoneDragon, Achievement.ACHIEVEMENT_COMPLETE_BOSS_BONEDRAGON_BASIC },
        { UnitDB.BossFireDragon, Achievement.ACHIEVEMENT_COMPLETE_BOSS_FIREDRAGON_BASIC },
        { UnitDB.BossMummyKing, Achievement.ACHIEVEMENT_COMPLETE_BOSS_MUMMYKING_BASIC },
        { UnitDB.FinalBoss_Body, Achievement.ACHIEVEMENT_COMPLETE_BOSS_STARDEVOURER_BASIC },
    };

    /// <summary>
    /// Seconds spent in the Battle state since the last ReEnterBattle. It drives the on-screen
    /// timer and the 15-second Adventure achievement check.
    /// </summary>
    private float _AdventureLifeTimer;

    /// <summary>
    /// The architecture instance that every GetModel, GetSystem and event call on this controller
    /// resolves against.
    /// </summary>
    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }

    /// <summary>
    /// Order matters: services are fetched first, then the stats command and UI setup run, every
    /// event handler is registered, and InitBattle runs last. Any event raised while the battle is
    /// initialising therefore already has its listener.
    /// </summary>
    private void Start()
    {
        _PlayerModel = this.GetModel<PlayerModel>();
        _BattleStatsModel = this.GetModel<BattleStatsModel>();
        _BattleManageSystem = this.GetSystem<BattleManageSystem>();
        _BuffSystem = this.GetSystem<BuffSystem>();
        _SkillSystem = this.GetSystem<SkillSystem>();
        _ItemManagerSystem = this.GetSystem<ItemManageSystem>();
        _GameCoreModel = this.GetModel<GameCoreModel>();
        _QuestSystem = this.GetSystem<QuestSystem>();

        IdleBtn.SetOnAction = new Action(() => { IdlePanel.SetActive(true); });
        IdleBtn.SetOffAction = new Action(() => { IdlePanel.SetActive(false); });

        // The pool's factory instantiates a new copy of EnemySpawnEffect when the pool is empty.
        // Its reset callback deactivates the object when it is recycled.
        EnemySpawnEffectPool = new SimpleObjectPool<GameObject>(() => Instantiate(EnemySpawnEffect),
            ((gameObject => gameObject.SetActive(false))));

        this.SendCommand(new InitBattleStatsCommand());

        // Reset here, before any cast can reach HybridLegendaryEffects.Cast or Order in
        // GenerateSkillEffect.
        HybridLegendaryEffects.Reset();

        InitBattleUI();

        this.RegisterEvent<CareerTalentParticleEvent>(e => { CareerTalentParticles.Play(this, e); })
            .UnRegisterWhenGameObjectDestroyed(gameObject);

        // Each cast runs as its own coroutine so that the repeat delays in CastSkillEffect do not
        // block other casts.
        this.RegisterEvent<UnitCastEvent>(e =>
        {
            StartCoroutine(CastSkillEffect(e.Caster, GetBattleUnitDisplay(e.TargetPosition), e.SkillInstance,
                e.ExtraValue));
        }).UnRegisterWhenGameObjectDestroyed(gameObject);

        // Fires the Measured Fate trinket's skill. The checks, in order, are: the trinket is
        // equipped and has a skill, the caster is alive, the caster can pay the cost, and a roll
        // at 5 plus the caster's trinket skill rate stat succeeds. For example, a stat of 10 gives
        // a roll at 15.
        this.RegisterEvent<MeasuredFateCriticalEvent>(e =>
        {
            // Reads the trinket slot of equipment inventory 0. The `as` cast yields null when the
            // slot holds no Equipment, and the next check handles that case.
            var trinket = _ItemManagerSystem.GetInventory(InventoryType.Equipment, 0).Slots[(int)EquipmentSlotType.Trinket]
                .Item as Equipment;
            if (trinket == null || trinket.ItemID != ItemDB.MeasuredFate || trinket.EquipmentSkill == null) return;
            if (!e.Caster.IsAlive) return;
            if (!_BattleManageSystem.IsAbleToCast(e.Caster, trinket.EquipmentSkill)) return;
            if (!RollTrinketTrigger(5 + e.Caster.UnitStats.GetStatsValue(StatsType.TrinketSkillRateEnhance_Percent)))
                return;

            var target = GetBattleUnitDisplay(e.TargetPosition);
            // The `?.IsAlive != true` test covers both an empty slot and a dead unit. In either
            // case the cast goes to a random living enemy, or it is dropped if none is left.
            if (target == null || target.GetUnitInstance()?.IsAlive != true)
            {
                var aliveEnemy = _BattleManageSystem.GetRandomAliveEnemy();
                if (aliveEnemy == null) return;
                target = GetBattleUnitDisplay(aliveEnemy.BattlePosition);
            }

            StartCoroutine(CastSkillEffect(e.Caster, target, trinket.EquipmentSkill));
            // StartCoroutine runs CastSkillEffect synchronously up to its first yield, so the
            // first cast is generated before ConsumeResource deducts the cost.
            _BattleManageSystem.ConsumeResource(e.Caster, trinket.EquipmentSkill);
        }).UnRegisterWhenGameObjectDestroyed(gameObject);

        this.RegisterEvent<ReviveUnitEvent>(e => { GetBattleUnitDisplay(e.BattleUnitPosition).Revive(); })
            .UnRegisterWhenGameObjectDestroyed(gameObject);

        // Builds the visual side of a newly spawned unit, plays a pooled spawn effect for enemies
        // and dummies, and then casts the unit's passive skills straight away.
        this.RegisterEvent<SpawnUnitEvent>(e =>
        {
            var unitDisplay = GetBattleUnitDisplay(e.BattleUnitPosition);
            // Only the slot holding the player's character gets a fresh instance of PlayerPrefab;
            // its UnitAnimController becomes the display's animator.
            if (unitDisplay.BattlePosition == _BattleManageSystem.GetPlayerUnit().BattlePosition)
            {
                var playerUnit = Instantiate(PlayerPrefab, unitDisplay.UnitTransform);
                unitDisplay.UnitAnimCtr = playerUnit.GetComponent<UnitAnimController>();
            }

            // For other slots, UnitAnimCtr must already be assigned on the display, because Parent
            // is set on it without a null check.
            unitDisplay.Init();
            unitDisplay.UnitAnimCtr.Parent = unitDisplay;

            if (e.BattleUnitPosition.DisplayType == BattleUnitDisplayType.Enemy 
                || e.BattleUnitPosition.DisplayType == BattleUnitDisplayType.Dummy)
            {
                var enemySpawnEffect = EnemySpawnEffectPool.Allocate();
                enemySpawnEffect.transform.position = unitDisplay.UnitTransform.position;
                enemySpawnEffect.SetActive(true);
                // The spawn effect prefab must have a ParticleSystem on its first child.
                enemySpawnEffect.transform.GetChild(0).GetComponent<ParticleSystem>().Play();

                // The effect goes back to the pool after one second; the pool's reset callback
                // deactivates it.
                this.Delay(1, (() => { EnemySpawnEffectPool.Recycle(enemySpawnEffect); })).Start(this);
            }

            var battleUnit = _BattleManageSystem.GetUnitBaseOnBattlePosition(e.BattleUnitPosition);
            // Null skill slots are skipped. Only skills whose config is marked passive are cast
            // here, once per spawn.
            for (var i = 0; i < battleUnit.ActiveSkills.Length; i++)
            {
                if (battleUnit.ActiveSkills[i] == null) continue;
                if (!(_SkillSystem.GetSkillConfig(battleUnit.ActiveSkills[i].SkillID)).IsPassiveSkill) continue;
                // Units on the Player side aim their passives at the Enemy side, and all other
                // units aim at the Player side. Position 0 of that side is the default unless the
                // unit already has a target.
                var targetDisplayType = battleUnit.GetDisplayType(battleUnit.UnitType) == BattleUnitDisplayType.Player
                    ? BattleUnitDisplayType.Enemy
                    : BattleUnitDisplayType.Player;
                var passivTargetPosition = new BattlePosition(targetDisplayType, 0);
                if (battleUnit.Target != null)
                {
                    passivTargetPosition = battleUnit.Target.BattlePosition;
                }
                
                StartCoroutine(CastSkillEffect(battleUnit,
                    GetBattleUnitDisplay(passivTargetPosition),
                    battleUnit.ActiveSkills[i]));
            }
        }).UnRegisterWhenGameObjectDestroyed(gameObject);

        // In Story mode, a full progress bar starts the boss button animation and spawns a boss.
        // Adventure, Abyss and DemonicAbyss hide the spawn timer and spawn a boss. Other modes
        // ignore the event.
        this.RegisterEvent<BattleProgressFullEvent>(e =>
        {
            if (_BattleStatsModel.ChallengeType == ChallengeType.Story)
            {
                BossBattleBtnAnim.SetTrigger("Active");
                GenerateBoss();
            }

            if (_BattleStatsModel.ChallengeType == ChallengeType.Adventure
                || _BattleStatsModel.ChallengeType == ChallengeType.Abyss
                || _BattleStatsModel.ChallengeType == ChallengeType.DemonicAbyss)
            {
                EnemySpawnTimerBar.gameObject.SetActive(false);
                GenerateBoss();
            }
        }).UnRegisterWhenGameObjectDestroyed(gameObject);

        // Deaths are handled only in the Battle state. An enemy death sends the kill calculation
        // and a drop at the dead enemy's slot. Massacre secret realms and LimitTimeKill also
        // schedule a replacement enemy.
        this.RegisterEvent<BattleUnitDieEvent>((e =>
        {
            if (GameCore.GameState.Value != GameStates.Battle) return;
            if (e.BattleUnit.BattlePosition.DisplayType == BattleUnitDisplayType.Enemy)
            {
                this.SendCommand(new KillEnemyCalculateCommand(e.BattleUnit));
                this.SendCommand(new DropItemCommand(EnemyUnitDisplays[e.BattleUnit.BattlePosition.Position].UnitTransform.position,
                    e.BattleUnit.UnitType, e.BattleUnit.Level, e.BattleUnit.UnitId));

                if ((_BattleStatsModel.ChallengeType == ChallengeType.SecretRealm
                     && _BattleStatsModel.SecretRealmModeInfo.ChallengeType == SecretRealmChallengeType.Massacre)
                    || (_BattleStatsModel.ChallengeType == ChallengeType.LimitTimeKill))
                {
                    // The replacement spawns one second later, in the same slot, only if the
                    // battle is still running and nothing has filled that slot in the meantime.
                    this.Delay(1f, (() =>
                    {
                        if(GameCore.GameState.Value != GameStates.Battle) return;
                        if (_BattleManageSystem.GetUnitBaseOnBattlePosition(e.BattleUnit.BattlePosition) != null) return;
                        var waveData = _BattleStatsModel.WaveDataConfig;
                        // The integer Random.Range excludes its upper bound, so any entry of the
                        // wave enemy pool can be picked.
                        var waveEnemyType = waveData.WaveEnemyPool[UnityEngine.Random.Range(0, waveData.WaveEnemyPool
                            .Length)];
                        _BattleManageSystem.SpawnUnit(
                            waveEnemyType,
                            e.BattleUnit.BattlePosition.Position,
                            BattleUnitType.Enemy,
                            _BattleManageSystem.GenerateEnemyLevel(
                                waveData.WaveEnemyLevel, BattleUnitType.Enemy));
                    })).Start(this);
                }
            }
        })).UnRegisterWhenGameObjectDestroyed(gameObject);

        this.RegisterEvent<DropItemEvent>(e => { SpwanLoot(e.DropItem, e.BattleUnitPosition); })
            .UnRegisterWhenGameObjectDestroyed(gameObject);

        // The terrain effect comes from the skill effect pool. It is parented to the target slot's
        // transform and placed on it, so it stays with that slot.
        this.RegisterEvent<GenerateTerrainEffectEvent>(e =>
        {
            var skillEffectObj = SkillEffectPoolManager.Instance.GetSkillEffect(e.TerrainInstance.TerrianConfig.SkillID);
            skillEffectObj.transform.SetParent(GetBattleUnitDisplay(e.TerrainPosition).UnitTransform);
            skillEffectObj.transform.position = GetBattleUnitDisplay(e.TerrainPosition).UnitTransform.position;
            skillEffectObj.SetActive(true);
            var terrainView = skillEffectObj.GetComponent<TerrainView>();
            terrainView.InitTerrain(GetBattleUnitDisplay(e.TerrainPosition), e.TerrainInstance);
            terrainView.SetCaster(e.Caster);
        }).UnRegisterWhenGameObjectDestroyed(gameObject);

        this.RegisterEvent<SpawnTimerBarFinishEvent>(e => { EnemySpawnTimerBar.gameObject.SetActive(false); })
            .UnRegisterWhenGameObjectDestroyed(gameObject);
        this.RegisterEvent<BattleFinishedEvent>(e => { BattleFinish(e.IsSuccess); })
            .UnRegisterWhenGameObjectDestroyed(gameObject);
        this.RegisterEvent<ProjectileTargetModifyEvent>(e =>
            {
                e.ProjectileView.SetTarget(GetBattleUnitDisplay(e.TargetBattleUnit.BattlePosition));
            }).UnRegisterWhenGameObjectDestroyed(gameObject);
        
        // Ends a secret realm round: the game goes back to PrepareBattle, and the field and the UI
        // are reset. Rounds below 3 offer new selections; round 3 and later spawn the boss, whose
        // delayed spawn sets the state back to Battle.
        this.RegisterEvent<SecretRealmRoundEndEvent>((e =>
        {
            GameCore.GameState.Value = GameStates.PrepareBattle;
            _BattleManageSystem.ResetField();
            ResetBattleUI();
            if (_BattleStatsModel.SecretRealmModeInfo.Round >= 3)
            {
                GenerateBoss();
            }
            else
            {
                GenerateSecretRealmSelections();
            }
        })).UnRegisterWhenGameObjectDestroyed(gameObject);

        // Plays the level-up effect for any deploy type. For a deployed pet, it then regenerates
        // the pet's stats, copies its level to the battle unit, builds new UnitStats from the
        // model's pet stats, refills HP, MP and shield, and refreshes that slot's display.
        this.RegisterEvent<LevelUpEvent>(e =>
        {
            var petSystem = this.GetSystem<PetSystem>();
            var battlePosition = petSystem.GetDeployPosition(e.DeployUnitType);
            var battleUnit = _BattleStatsModel.PlayerUnits[battlePosition];
            Instantiate(LevelUpEffect, GetBattleUnitDisplay(battleUnit.BattlePosition).UnitTransform);
            // None and Player stop here. Only pet deploy types index the pet deploy inventory
            // below.
            if(e.DeployUnitType == DeployUnitType.None || e.DeployUnitType == DeployUnitType.Player) return;
            var equippedPet = this.SendQuery(new HeroSaveQuery()).PetDeployInventory.Slots[((int)e.DeployUnitType)]
                .Item as Pet;
            petSystem.GeneratePetStats(equippedPet);
            battleUnit.Level = equippedPet.Level.CurLevel;
            petSystem.UpdateEquippedPet();
            battleUnit.UnitStats = new UnitStats(_PlayerModel.EquippedPetStats[((int)e.DeployUnitType)]);
            battleUnit.CurHp = battleUnit.UnitStats.MaxHP;
            battleUnit.CurMp = battleUnit.UnitStats.MaxMP;
            battleUnit.CurShield = battleUnit.UnitStats.MaxShield;
            PlayerUnitDisplays[battlePosition].UpdateUnitDisplay();
        }).UnRegisterWhenGameObjectDestroyed(gameObject);

        // Re-applies the end-of-battle operation when auto farming is toggled, but only once the
        // battle has already ended.
        this.RegisterEvent<AutoFarmToggleEvent>(e =>
        {
            if(GameCore.GameState.Value != GameStates.BattleEnd) return;
            DealWithBattleEndOperation();
        }).UnRegisterWhenGameObjectDestroyed(gameObject);

        this.RegisterEvent<GenerateProjectileEvent>(e =>
        {
            // Passing false for needExtraCnt means the event produces exactly one projectile.
            GenerateProjectile(e.CasterPosition, e.TargetPosition, e.SkillInstance, e.SkillConfig, false);
        }).UnRegisterWhenGameObjectDestroyed(gameObject);

        _BattleManageSystem.InitPlayerUnits();
        // InitSoulSkill registers its KillEvent handlers before the general KillEvent handler
        // below.
        InitSoulSkill();

        // A positive overkill on an enemy chains into the OverKillToTwoUnit skill when the player
        // has that effect. The overkill damage becomes the extra value, which sets ModifyVaule.
        // Kills made by OverKillToTwoUnit or FireOverKill are excluded, so a chain cannot trigger
        // itself.
        this.RegisterEvent<KillEvent>(e =>
        {
            if(e.Target.BattlePosition.DisplayType == BattleUnitDisplayType.Player) return;
            if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.OverKillToTwoUnit)
                && e.OverKillDamage > 0
                && e.KillSkill.SkillID != SkillDB.OverKillToTwoUnit
                && e.KillSkill.SkillID != SkillDB.FireOverKill)
            {
                StartCoroutine(CastSkillEffect(e.Caster, GetBattleUnitDisplay(e.Target.BattlePosition), new SkillInstance(SkillDB.OverKillToTwoUnit, 1,
                        SkillType.ExtraSkill),
                    e.OverKillDamage));
            }
        }).UnRegisterWhenGameObjectDestroyed(gameObject);

        InitBattle();
    }

    /// <summary>
    /// _IsSuccess is stored first because DealWithBattleEndOperation reads it. The mode-specific
    /// blocks run in a fixed order. Boss challenge handling and its end operation happen before
    /// ConcludeBattle, while the other modes handle rewards afterwards. ResetBattleUI runs at the
    /// very end.
    /// </summary>
    public void BattleFinish(bool isSuccess)
    {
        _IsSuccess = isSuccess;

        // LimitTimeKill clears the remaining enemies, reveals the chests earned by the kill count,
        // and hides the early finish button.
        if (_BattleStatsModel.ChallengeType == ChallengeType.LimitTimeKill)
        {
            _BattleManageSystem.RemoveAllEnemy();
            ActiveMassarceTreasures();
            LimitTimeFinishButton.SetActive(false);
        }

        if (_BattleStatsModel.ChallengeType == ChallengeType.BossChanllenge)
        {
            if (isSuccess)
            {
                // Boss tickets are deducted only when the boss is beaten; RepeatStage only checks
                // that enough tickets are held.
                _ItemManagerSystem.ModifySharedCurrency(_BattleStatsModel.BossModeInfo.RequiredTicketType,
                    -_BattleStatsModel.BossModeInfo.RequiredTicketCount, true, true);
                var heroSaveData = this.SendQuery(new HeroSaveQuery());
                // TryGetValue leaves the default BossDiffGrad when no record exists. The clamp
                // raises the stored level to the beaten difficulty plus one, never lowers it below
                // the previous value, and caps it at 2. For example, beating difficulty index 2
                // stores clamp(3, previous, 2) = 2.
                heroSaveData.BossMaxLevel.TryGetValue(_BattleStatsModel.BossModeInfo.BossId, out var selectedbossMaxLevel);
                heroSaveData.BossMaxLevel[_BattleStatsModel.BossModeInfo.BossId] = 
                    (BossDiffGrad)Mathf.Clamp((int)_BattleStatsModel.BossModeInfo.BossDifficulty + 1, (int)selectedbossMaxLevel, 2);

                // Unlocks one achievement for each difficulty up to the one beaten, at base + i *
                // 6. For example, difficulty index 2 unlocks base, base + 6 and base + 12.
                for (int i = 0; i <= (int)_BattleStatsModel.BossModeInfo.BossDifficulty; i++)
                {
                    // 击败挑战Boss
                    SystemManager.instance.steamAchievement.SetAchievementUnlock(_BossAchieveDict[_BattleStatsModel.BossModeInfo.BossId] + i * 6);
                }

                if (_BattleStatsModel.BossModeInfo.BossDifficulty == BossDiffGrad.BossDiffGradThird)
                {
                    // Runs only for the third boss difficulty. It unlocks base + 18 + i * 6 for i
                    // from 0 to the selected difficulty index minus 3; below index 3 the loop body
                    // never runs. For example, index 4 unlocks base + 18 and base + 24.
                    for (int i = 0; i <= (int)this.SendQuery(new HeroSaveQuery()).SelectedDifficulty - 3; i++)
                    {
                        // 击败Boss噩梦
                        SystemManager.instance.steamAchievement.SetAchievementUnlock(_BossAchieveDict[_BattleStatsModel.BossModeInfo.BossId] + 18 + i * 6);
                    }
                } 
            }

            DealWithBattleEndOperation();
        }

        _BattleManageSystem.ConcludeBattle();

        ReturnHint.SetActive(true);

        BattleEndObject.SetActive(true);

        // In LimitTimeKill, 100 or more kills always shows the success text, whatever isSuccess
        // holds.
        if(_BattleStatsModel.ChallengeType == ChallengeType.LimitTimeKill
           && _BattleStatsModel.KilledEnemyAmount >= 100)
        {
            EndText.text = new LocalizedString("GameInfoTable", "BattleEndSuccess").GetLocalizedString();
        }
        else
        {
            EndText.text = isSuccess
                  ? new LocalizedString("GameInfoTable", "BattleEndSuccess").GetLocalizedString()
                  : new LocalizedString("GameInfoTable", "BattleEndFailed").GetLocalizedString();
        }

        var heroData = this.SendQuery(new HeroSaveQuery());
        var saveData = _GameCoreModel.GameSaveData;
        if (_BattleStatsModel.ChallengeType == ChallengeType.Story)
        {
            if (isSuccess)
            {
                //章节通关成就
                if (_BattleStatsModel.StoryModeInfo.CurrentStoryStage == 4)
                {
                    //击败章节首领
                    SystemManager.instance.steamAchievement.SetAchievementUnlock(Achievement.ACHIEVEMENT_COMPLETE_STORY_1_ADV + _BattleStatsModel.StoryModeInfo.CurrentStoryChapter);

                    // The chapter achievement is offset by the chapter number. The second unlock
                    // applies when the world difficulty index is 4 or higher.
                    if ((int)_PlayerModel.WorldDifficulty >= 4)
                    {
                        //击败章节噩梦
                        SystemManager.instance.steamAchievement.SetAchievementUnlock(Achievement.ACHIEVEMENT_COMPLETE_STORY_1_TOR + _BattleStatsModel.StoryModeInfo.CurrentStoryChapter);
                    }
                }

                _QuestSystem.TryCompleteMission(QuestType.CompleteStory);

                // Progress advances only when the beaten stage is exactly the furthest unlocked
                // one and is not the final stage. Chapter 2, stage 4 additionally requires the
                // selected difficulty to be at least Adept.
                if (_BattleStatsModel.StoryModeInfo.CurrentStoryChapter == saveData.GameUnlockInfo.UnlockedStoryChapter
                    && _BattleStatsModel.StoryModeInfo.CurrentStoryStage == saveData.GameUnlockInfo.UnlockedStoryStage
                    && !IsMaxStoryStage())
                {
                    var isSuccessUnlock = true;
                    if (_BattleStatsModel.StoryModeInfo.CurrentStoryChapter ==
                        2 && _BattleStatsModel.StoryModeInfo.CurrentStoryStage == 4
                        && heroData.SelectedDifficulty < Difficulty.Adept)
                    {
                        isSuccessUnlock = false;
                    }

                    if (isSuccessUnlock)
                    {
                        // Stage 4 is the last stage of a chapter. Clearing it moves to stage 0 of
                        // the next chapter, with the chapter clamped to 0..4. Otherwise the stage
                        // number goes up by one.
                        if (saveData.GameUnlockInfo.UnlockedStoryStage == 4)
                        {
                            saveData.GameUnlockInfo.UnlockedStoryChapter++;
                            saveData.GameUnlockInfo.UnlockedStoryChapter =
                                Mathf.Clamp(saveData.GameUnlockInfo.UnlockedStoryChapter, 0, 4);
                            saveData.GameUnlockInfo.UnlockedStoryStage = 0;
                        }
                        else
                        {
                            saveData.GameUnlockInfo.UnlockedStoryStage++;
                            saveData.GameUnlockInfo.UnlockedStoryStage =
                                Mathf.Clamp(saveData.GameUnlockInfo.UnlockedStoryStage, 0, 4);
                        }
                    }
                }

                // Stages are compared as chapter * 5 + stage. For example, clearing chapter 1,
                // stage 4 (9) while chapter 2, stage 0 (10) is unlocked shows the Next button.
                if (_BattleStatsModel.StoryModeInfo.CurrentStoryChapter * 5 +
                    _BattleStatsModel.StoryModeInfo.CurrentStoryStage <
                    saveData.GameUnlockInfo.UnlockedStoryChapter * 5 +
                    saveData.GameUnlockInfo.UnlockedStoryStage)
                {
                    NextStageButton.gameObject.SetActive(true);
                }
            }

            // These difficulty unlocks sit outside the success check, so they run whether or not
            // the battle was won.
            if (_BattleStatsModel.StoryModeInfo.CurrentStoryChapter == 2
                && _BattleStatsModel.StoryModeInfo.CurrentStoryStage == 4
                && _PlayerModel.WorldDifficulty >= Difficulty.Expert)
            {
                heroData.UnlockedDifficultyLevels[((int)Difficulty.Adept)] = true;
            }

            if (_BattleStatsModel.StoryModeInfo.CurrentStoryChapter == 4
                && _BattleStatsModel.StoryModeInfo.CurrentStoryStage == 4
                && _PlayerModel.WorldDifficulty >= Difficulty.Torture)
            {
                heroData.UnlockedDifficultyLevels[((int)Difficulty.Gladiator)] = true;
            }

            RepeatStageButton.gameObject.SetActive(true);
        }

        if (_BattleStatsModel.ChallengeType == ChallengeType.Abyss)
        {
            if (isSuccess)
            {
                // In Abyss mode, a win completes the floor quest, unlocks the Abyss difficulty
                // from floor 20, and advances the unlocked floor only when the cleared floor was
                // the furthest one. From floor 200 it also unlocks DemonicAbyss and grants star
                // map points.
                _QuestSystem.TryCompleteMission(QuestType.CompleteAbyss, heroData.SelectedAbyssFloor);
                _QuestSystem.UpdateQuestProgress(QuestType.CompleteAbyss, heroData.SelectedAbyssFloor);

                if (heroData.SelectedAbyssFloor >= 20)
                {
                    heroData.UnlockedDifficultyLevels[((int)Difficulty.Abyss)] = true;
                }

                if (heroData.SelectedAbyssFloor == heroData.UnlockedAbyssFloor)
                {
                    heroData.UnlockedAbyssFloor++;
                }

                if (heroData.SelectedAbyssFloor >= 200)
                {
                    _QuestSystem.UnlockChallenge(ChallengeType.DemonicAbyss);
                }

                if (_GameCoreModel.GameSaveData.StarMap.TotalPoints < 20)
                {
                    // Tops star map points up to floor / 5 (integer division), never above 20 in
                    // total. For example, floor 37 with 4 points gives clamp(7 - 4, 0, 16) = 3,
                    // for a total of 7.
                    var addCnt = Mathf.Clamp(heroData.SelectedAbyssFloor / 5
                                             - _GameCoreModel.GameSaveData.StarMap.TotalPoints, 0,
                        20 - _GameCoreModel.GameSaveData.StarMap.TotalPoints);

                    this.GetSystem<TalentTreeSystem>().AddTalentPoints(addCnt,
                        TalentTreeType.StarMap);
                }

                // The thresholds add up, so floor 100 unlocks all four floor achievements.
                if (heroData.SelectedAbyssFloor >= 1)
                {
                    SystemManager.instance.steamAchievement.SetAchievementUnlock(Achievement.ACHIEVEMENT_COMPLETE_WASTELAND_1);
                }

                if (heroData.SelectedAbyssFloor >= 10)
                {
                    SystemManager.instance.steamAchievement.SetAchievementUnlock(Achievement.ACHIEVEMENT_COMPLETE_WASTELAND_10);
                }

                if (heroData.SelectedAbyssFloor >= 50)
                {
                    SystemManager.instance.steamAchievement.SetAchievementUnlock(Achievement.ACHIEVEMENT_COMPLETE_WASTELAND_50);
                }

                if (heroData.SelectedAbyssFloor >= 100)
                {
                    SystemManager.instance.steamAchievement.SetAchievementUnlock(Achievement.ACHIEVEMENT_COMPLETE_WASTELAND_100);
                }
            }

            DealWithBattleEndOperation();
        }

        if (_BattleStatsModel.ChallengeType == ChallengeType.Adventure)
        {
            if (isSuccess)
            {
                // In Adventure mode, a win at Disaster world difficulty or above unlocks Abyss
                // mode.
                if (_PlayerModel.WorldDifficulty >= Difficulty.Disaster)
                {
                    _QuestSystem.UnlockChallenge(ChallengeType.Abyss);
                }
                _QuestSystem.TryCompleteMission(QuestType.CompleteAdventure);
                _QuestSystem.UpdateQuestProgress(QuestType.CompleteAdventure);

                // 激情探险主挑战成就
                SystemManager.instance.steamAchievement.IncreaseAdvCom();

                // 激情探险速通成就
                if (_AdventureLifeTimer <= 15)
                {
                    var difficulty = (int)this.SendQuery(new HeroSaveQuery()).SelectedDifficulty;
                    if (difficulty - 2 >= 0)
                    {
                        SystemManager.instance.steamAchievement.SetAchievementUnlock(Achievement.ACHIEVEMENT_COMPLETE_ADVEN_15S_HARD + (difficulty - 2));
                    }
                }
            }

            DealWithBattleEndOperation();
        }

        if (_BattleStatsModel.ChallengeType == ChallengeType.SecretRealm)
        {
            if (isSuccess)
            {
                // Secret realm rewards are shown here, and this mode does not call
                // DealWithBattleEndOperation.
                SecretRealmTreasure.SetActive(true);

                // 机关通关成就
                var achieveOffset = (int)_BattleStatsModel.SecretRealmModeInfo.SecretRealmStoneType - (int)SharedCurrencyType.SecretRealmStone1;
                SystemManager.instance.steamAchievement.SetAchievementUnlock(Achievement.ACHIEVEMENT_COMPLETE_1STAR_REALM + (achieveOffset));

                // 酷刑达到5星通关
                if (this.SendQuery(new HeroSaveQuery()).SelectedDifficulty == Difficulty.Torture)
                {
                    if (achieveOffset == 4)
                    {
                        SystemManager.instance.steamAchievement.SetAchievementUnlock(Achievement.ACHIEVEMENT_COMPLETE_5STAR_REALM_TORTURE);
                    }
                }
            }
        }

        if (_BattleStatsModel.ChallengeType == ChallengeType.DemonicAbyss)
        {
            // Clearing the furthest unlocked demon abyss floor unlocks the next one, clamped to
            // 1..100.
            if (isSuccess && heroData.SelectedDemonAbyssFloor == heroData.UnlockedDemonAbyssFloor)
            {
                heroData.UnlockedDemonAbyssFloor =
                    Mathf.Clamp(heroData.UnlockedDemonAbyssFloor + 1, 1, 100);
            }

            DealWithBattleEndOperation();
        }

        ResetBattleUI();
    }

    /// <summary>
    /// Registers one KillEvent handler for each active soul skill with a kill condition. The
    /// loop-local skillInstance is a new variable on each pass, so each handler captures its own
    /// skill.
    /// </summary>
    public void InitSoulSkill()
    {
        var heroSaveData = this.SendQuery(new HeroSaveQuery());
        for (int i = 0; i < heroSaveData.ActiveSoulSkills.Count; i++)
        {
            var skillInstance = heroSaveData.ActiveSoulSkills[i];
            var skillConfig = _SkillSystem.GetSkillConfig(skillInstance.SkillID);
            // Among these handlers, only a FireOverKill soul skill can fire. It needs a kill on a
            // non-player target that involved fire damage and left positive overkill. Kills made
            // by FireOverKill itself are ignored, so the skill cannot chain off itself.
            if (skillConfig.ConditionCastType == ConditionCastType.OverKillEnemy)
            {
                this.RegisterEvent<KillEvent>(e =>
                {
                    if (e.Target.BattlePosition.DisplayType == BattleUnitDisplayType.Player) return;
                    if (e.KillSkill.SkillID == SkillDB.FireOverKill) return;
                    if (skillInstance.SkillID == SkillDB.FireOverKill && e.ElementDamageTypes.Contains(ElementDamageType.Fire) && e.OverKillDamage > 0)
                    {
                        StartCoroutine(CastSkillEffect(e.Caster,
                            GetBattleUnitDisplay(e.Target.BattlePosition), skillInstance,
                            e.OverKillDamage));
                    }
                }).UnRegisterWhenGameObjectDestroyed(gameObject);
            }

            // Casts the soul skill from the player unit when a player character kills an enemy
            // while injured. Kills made by this same skill or by FireOverKill do not retrigger it.
            if (skillConfig.ConditionCastType == ConditionCastType.KillEnemyWhenInjured)
            {
                this.RegisterEvent<KillEvent>(e =>
                {
                    if(e.KillSkill.SkillID == skillInstance.SkillID) return;
                    if (e.KillSkill.SkillID == SkillDB.FireOverKill) return;
                    if (e.Target.BattlePosition.DisplayType == BattleUnitDisplayType.Enemy
                        && _BattleManageSystem.IsPlayerCharacterUnit(e.Caster)
                        && e.Caster.IsInjured())
                    {
                        StartCoroutine(CastSkillEffect(_BattleManageSystem.GetPlayerUnit(),
                            GetBattleUnitDisplay(e.Target.BattlePosition), skillInstance));
                    }
                }).UnRegisterWhenGameObjectDestroyed(gameObject);
            }
        }
    }

    /// <summary>
    /// Produces one iteration of a cast. It resets and derives the per-cast fields on the shared
    /// SkillInstance, resolves the target positions, and spawns an effect, projectile or pooled
    /// effect for each living target. After that it fires the cast-related buff events, support
    /// gems, trinkets and player special effects. repeatCount is the index of this repeat, starting
    /// at 0.
    /// </summary>
    public void GenerateSkillEffect(
        BattleUnit caster,
        BattleUnitDisplay targetDisplay, 
        SkillInstance skillInstance, 
        SkillConfigSO skillConfig,
        int repeatCount,
        SuperNumber extraValue)
    {
        // Repeats scheduled by CastSkillEffect stop here once the battle has left the Battle state
        // or the caster has died.
        if (GameCore.GameState.Value != GameStates.Battle) return;

        if(caster == null || !caster.IsAlive) return;

        // ModifyVaule is cleared on every repeat, so a value set on an earlier repeat does not
        // carry over. A non-default extraValue, such as overkill damage, replaces it.
        skillInstance.ModifyVaule = 0;
        if (extraValue != default)
        {
            skillInstance.ModifyVaule = extraValue;
        }

        // The damage multiplier goes back to 1 unless the instance carries a turret command.
        // Duelist follow-ups are then halved to 0.5.
        if (skillInstance.CareerAction?.TurretCommand != true)
        {
            skillInstance.ExtraDmgMultiplier = 1;
        }

        if (skillInstance.DuelistFollowUp)
        {
            skillInstance.ExtraDmgMultiplier = 0.5f;
        }
        
        // This runs after those resets. It can replace ModifyVaule and can set ExtraDmgMultiplier
        // to 1.3 outright for ForgedFury.
        CalculateModifyValueFromBuff(caster, skillConfig, skillInstance);

        var targetPositions = _BattleManageSystem.GetSkillTargetPositions(caster, targetDisplay, skillInstance, skillConfig);

        // Marks a normal attack that resolved to exactly one target.
        skillInstance.EchowoodLoneTarget = skillInstance.SkillType == SkillType.NormalAttack 
                                           && targetPositions.Count == 1;

        var needToInstantiate = skillConfig.IsNeedToInstantiateEffect;

        var isPlayerUnit = _BattleManageSystem.IsPlayerCharacterUnit(caster);

        if (isPlayerUnit && repeatCount == 0)
        {
            HybridLegendaryEffects.Cast(caster, skillInstance, skillConfig);
        }

        if (isPlayerUnit)
        {
            // Lightbringer cycle, first repeat only. An active skill consumes Morning and grants
            // Evening, and a normal attack does the reverse. Consuming the held buff sets the
            // multiplier to 1.1, or to 1.35 with mastery, and mastery also restores 3% of max
            // shield. Other skill types get -1 for both ids, so nothing changes.
            if (repeatCount == 0)
            {
                skillInstance.LightbringerCycleMultiplier = 1f;
                if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.LightbringerCycle))
                {
                    var primaryBuffId = skillInstance.SkillType == SkillType.ActiveSkill
                        ? BuffDB.LightbringerMorning
                        : skillInstance.SkillType == SkillType.NormalAttack
                            ? BuffDB.LightbringerEvening
                            : -1;
                    var secondaryBuffId = skillInstance.SkillType == SkillType.ActiveSkill
                        ? BuffDB.LightbringerEvening
                        : skillInstance.SkillType == SkillType.NormalAttack
                            ? BuffDB.LightbringerMorning
                            : -1;
                    if (primaryBuffId != -1 && caster.UnitBuffs.HasBuff(primaryBuffId))
                    {
                        skillInstance.LightbringerCycleMultiplier = _PlayerModel.PlayerStats.SpecialEffects
                            .Contains(SpecialEffectType.LightbringerCycleMastery)
                            ? 1.35f
                            : 1.1f;
                        _BuffSystem.RemoveBuff(caster, primaryBuffId);

                        if (_PlayerModel.PlayerStats.SpecialEffects
                            .Contains(SpecialEffectType.LightbringerCycleMastery))
                        {
                            _BattleManageSystem.UnitRegen(caster,
                                caster.UnitStats.MaxShield * (SuperNumber)0.03f,
                                ResourceType.Shield);
                        }
                    }

                    if (secondaryBuffId != -1)
                    {
                        _BuffSystem.AddBuff(caster, caster, secondaryBuffId, skillInstance, 0f, 1, 0,
                            true,
                            false, false);
                    }
                }
            }

            // The multiplier stored on the first repeat is reapplied on every later repeat. For
            // example, 1.35 from mastery and 1.3 from an Oathbreaker sacrifice give 1.755.
            skillInstance.ExtraDmgMultiplier *= skillInstance.LightbringerCycleMultiplier;

            if (skillInstance.OathbreakerSacrificeApplied)
            {
                skillInstance.ExtraDmgMultiplier *= 1.3f;
            }

            if (skillInstance.SkillType == SkillType.NormalAttack
                && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.OathkeeperShieldStrike))
            {
                // The consumed bonus is a percentage. For example, a bonus of 20 multiplies damage
                // by 1.2.
                skillInstance.ExtraDmgMultiplier *= 1f
                                                    + _BattleStatsModel.ConsumeOathkeeperShieldAttackBonus()
                                                    * 0.01f;
            }

            if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.PoisonBecomeArea)
                && skillInstance.SkillID == SkillDB.Poison)
            {
                // This forces Poison onto one of the instantiated-effect paths instead of the
                // direct prefab call.
                needToInstantiate = true;
            }
            
            if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.RepeatCastEnhance))
            {
                // Each repeat compounds 5%. For example, repeat index 2 multiplies damage by 1.05
                // squared, which is 1.1025.
                skillInstance.ExtraDmgMultiplier *= Mathf.Pow(1.05f, repeatCount);
            }
        }

        // The extra turret volley applies once per cast, to the first projectile target of the
        // first repeat, and only for player summons.
        var needExtraTurretVolley = repeatCount == 0 && caster.UnitType == BattleUnitType.PlayerSummon;

        for (var i = 0; i < targetPositions.Count; i++)
        {
            // The loop stops as soon as the battle ends or the caster dies. Empty slots and dead
            // targets are skipped.
            if (GameCore.GameState.Value != GameStates.Battle || !caster.IsAlive) break;
            var target = GetBattleUnitDisplay(targetPositions[i]);
            if (target == null || target.GetUnitInstance() == null || !target.GetUnitInstance().IsAlive) continue;
            if (!needToInstantiate)
            {
                // Without instantiation, the effect runs through the component on the prefab asset
                // itself, and nothing is spawned.
                skillConfig.EffectPrefab.GetComponent<SkillEffectView>().CastSkillEffect(caster, target, skillInstance, target.UnitTransform, 0, 0);
            }
            else if (skillConfig.IsProjectile)
            {
                GenerateProjectile(caster.BattlePosition,
                    targetPositions[i], skillInstance, skillConfig);

                if (needExtraTurretVolley)
                {
                    needExtraTurretVolley = false;
                    var extraVolley = this.GetSystem<CareerTalentSystem>().CountTurretVolley(caster, skillInstance);
                    if (extraVolley > 0)
                    {
                        // The extra volley is folded into one extra projectile whose multiplier is
                        // scaled. For example, a multiplier of 1.1 and a volley count of 2 give
                        // one projectile at 2.2.
                        var extraSkillInstance = new SkillInstance(skillInstance)
                        {
                            ExtraDmgMultiplier = skillInstance.ExtraDmgMultiplier * extraVolley
                        };
                        GenerateProjectile(caster.BattlePosition,
                            targetPositions[i], extraSkillInstance, skillConfig);
                    }
                }
            }
            else
            {
                // Pooled effects are parented to the target slot so they stay with it; Init
                // receives the repeat index.
                var skillEffectObj = SkillEffectPoolManager.Instance.GetSkillEffect(skillInstance.SkillID);
                skillEffectObj.transform.SetParent(target.UnitTransform);
                skillEffectObj.transform.position = target.UnitTransform.position;
                skillEffectObj.SetActive(true);
                skillEffectObj.GetComponent<SkillEffectView>().Init(caster, target, skillInstance,
                    repeatCount);
            }
        }

        // For each AddTerrainEffect on the skill's prefab, spawns ExtraTerrainCnt additional
        // terrains at random enemy slots. For example, a count of 2 with one terrain effect adds
        // two terrains.
        if (skillConfig.Tags.Contains(SkillTag.CreateTerrian))
        {
            if (caster.UnitStats.GetStatsValue(StatsType.ExtraTerrainCnt) != 0)
            {
                var skillEffect = skillConfig.EffectPrefab.GetComponent<SkillEffectView>();
                for (int i = 0; i < skillEffect.Effects.Length; i++)
                {
                    if (skillEffect.Effects[i] is AddTerrainEffect addTerrainEffect)
                    {
                        var terrainSkillConfig = _SkillSystem.GetSkillConfig(addTerrainEffect.TerrainSkillID);
                        for (int j = 0; j < caster.UnitStats.GetStatsValue(StatsType.ExtraTerrainCnt); j++)
                        {
                            _BattleManageSystem.GenerateTerrainEffect(caster, _BattleManageSystem.GetRandomEnemySlotPosition(), terrainSkillConfig, skillInstance);
                        }
                    }
                }
            }
        }

        // The active skill and normal attack buff events use the caster's current Target, not the
        // displayed target.
        if (skillInstance.SkillType == SkillType.ActiveSkill)
        {
            _BuffSystem.TriggerBuffEvent(caster, caster.Target, EventBuffTriggerType.CastActiveSkill, SkillType.None);
        }

        if (isPlayerUnit && repeatCount == 0)
        {
            HybridLegendaryEffects.Order(caster, skillConfig, targetDisplay?.GetUnitInstance());
        }

        if (skillInstance.SkillType == SkillType.NormalAttack)
        {
            _BuffSystem.TriggerBuffEvent(caster, caster.Target, EventBuffTriggerType.CastBaseAttack, SkillType.None);
        }

        if (skillInstance.SkillType == SkillType.ActiveSkill &&
            this.GetUtility<Utility>().IsSuccessTrigger(caster.UnitStats.GetStatsValue(StatsType.CastGetMagicSurge_Percent)))
        {
            _BuffSystem.AddBuff(caster, caster, BuffDB.MagicSurge, null);
        }

        if (skillInstance.ContainsSupportGem(SupportGemDB.AddRageSup))
        {
            _BuffSystem.AddBuff(caster, caster, BuffDB.RageBuff, null, 0, 2);
        }

        if (skillInstance.ContainsSupportGem(SupportGemDB.ControlAngerSup))
        {
            _BuffSystem.AddBuff(caster, caster, BuffDB.RageBuff, null, 0, 3);
        }

        // The aftershock is started as its own cast coroutine, at the same real level as this
        // skill and with its auto-release flag.
        if (skillInstance.ContainsSupportGem(SupportGemDB.AftershockSup))
        {
            StartCoroutine(CastSkillEffect(caster, targetDisplay, new SkillInstance(SkillDB.AfterShock, skillInstance.RealLevel, SkillType.ExtraSkill,skillInstance.IsAutoRelease)));
        }

        // The ArcaneCurse skill is excluded so that it does not add the curse again through its
        // own gem.
        if (skillInstance.ContainsSupportGem(SupportGemDB.ArcaneCurseSup) && skillInstance.SkillID != SkillDB.ArcaneCurse)
        {
            var aliveEnemy = _BattleManageSystem.GetRandomAliveEnemy();
            if (aliveEnemy != null)
            {
                _BuffSystem.AddBuff(caster, aliveEnemy, BuffDB.ArcaneCurse, skillInstance);
            }
        }

        if (isPlayerUnit)
        {
            var trinket = _ItemManagerSystem.GetInventory(InventoryType.Equipment, 0).Slots[(int)EquipmentSlotType.Trinket]
                .Item as Equipment;
            // Each trinket reacts to one skill type: click trinkets to click attacks, attack
            // trinkets to normal attacks, and skill trinkets to active skills. Each rolls with its
            // own rate stat. As with Measured Fate, the first trinket cast is generated before its
            // cost is consumed.
            if (trinket != null && _BattleManageSystem.IsAbleToCast(caster, trinket.EquipmentSkill))
            {
                if ((skillInstance.SkillType == SkillType.ClickAttack && trinket.ItemID == ItemDB.ClickTrinket && this.RollTrinketTrigger(caster.UnitStats.GetStatsValue(StatsType.TrinketClickRateEnhance_Percent)))
                    || (skillInstance.SkillType == SkillType.NormalAttack && trinket.ItemID == ItemDB.AtkTrinket && this.RollTrinketTrigger(caster.UnitStats.GetStatsValue(StatsType.TrinketAtkRateEnhance_Percent)))
                    || (skillInstance.SkillType == SkillType.ActiveSkill && trinket.ItemID == ItemDB.SkillTrinket && this.RollTrinketTrigger(caster.UnitStats.GetStatsValue(StatsType.TrinketSkillRateEnhance_Percent))))
                {
                    StartCoroutine(CastSkillEffect(caster, targetDisplay, trinket.EquipmentSkill));
                    _BattleManageSystem.ConsumeResource(caster, trinket.EquipmentSkill);
                }
            }

            // Takes 2 off the cooldown of one random skill that is still cooling down. For
            // example, with two skills on cooldown, one of them drops from 5 to 3.
            if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.CastRedCD) &&
                skillInstance.SkillType == SkillType.ActiveSkill)
            {
                List<SkillInstance> _tempList = new List<SkillInstance>();
                for (int i = 0; i < caster.ActiveSkills.Length; i++)
                {
                    if (caster.ActiveSkills[i] != null && caster.ActiveSkills[i].CurrentCooldown > 0)
                    {
                        _tempList.Add(caster.ActiveSkills[i]);
                    }
                }

                if (_tempList.Count > 0)
                {
                    _tempList[UnityEngine.Random.Range(0, _tempList.Count)].CurrentCooldown -= 2;
                }
            }

            if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.RegenMpPoitonCast) 
                && skillInstance.SkillType == SkillType.ActiveSkill)
            {
                // Charges the potion by 10% of its maximum, rounded. For example, a maximum charge
                // of 40 adds 4.
                int regenPotionCharge = Mathf.RoundToInt(_BattleManageSystem.GetPotion(false).MaxCharge *
                                                         0.1f);
                _BattleManageSystem.ChargePotion(regenPotionCharge, 1);
            }
        }
    }

    /// <summary>
    /// Makes a first roll at the given chance. With CstTrinketSecChance, a failed first roll gets a
    /// second roll at the same chance.
    /// </summary>
    public bool RollTrinketTrigger(int chance)
    {
        if (this.GetUtility<Utility>().IsSuccessTrigger(chance)) return true;

        return _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.CstTrinketSecChance)
               && this.GetUtility<Utility>().IsSuccessTrigger(chance);
    }

    /// <summary>
    /// Fires projectiles from the caster's slot toward the target's slot. The count is 1 plus
    /// extras, the projectiles fan out 15 degrees apart around the aim line, and split-out
    /// projectiles take a random direction instead. Nothing is fired if the caster is missing or
    /// dead.
    /// </summary>
    public void GenerateProjectile(
        BattlePosition casterPosition, 
        BattlePosition targetPosition, 
        SkillInstance skillInstance, 
        SkillConfigSO skillConfig,
        bool needExtraCnt = true)
    {
        var targetDir = GetBattleUnitDisplay(targetPosition).UnitTransform.position -
                        GetBattleUnitDisplay(casterPosition).UnitTransform.position;

        var caster = _BattleManageSystem.GetUnitBaseOnBattlePosition(casterPosition);
        if(caster == null || !caster.IsAlive) return;
        // AddAllTempStats below receives this local UnitStats built from the caster's, not
        // caster.UnitStats itself.
        var casterStats = new UnitStats(caster.UnitStats);
        var isTracingEffect = skillConfig.EffectPrefab.GetComponent<ProjectileView>().IsTracing;

        var targetUnit = _BattleManageSystem.GetUnitBaseOnBattlePosition(targetPosition);

        if (_BattleManageSystem.IsPlayerCharacterUnit(caster))
        {
            _BattleManageSystem.AddAllTempStats(ref casterStats, skillInstance, targetUnit);

            if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.BloodBulletEnhance) &&
                skillInstance.SkillID == SkillDB.BloodBullet)
            {
                isTracingEffect = true;
            }
        }

        var projectileCnt = 1;
        // Scatter can make the extras negative. A total of 0 or less means the loop below fires
        // nothing.
        projectileCnt += needExtraCnt ? GetExtraProjectileCnt(caster, skillInstance, casterStats) : 0;

        // Aiming Stance turns extra projectiles into damage. For example, 3 projectiles become a
        // single shot with 2 added to the multiplier.
        if (skillConfig.SkillID == SkillDB.AimingStanceOnBow)
        {
            skillInstance.ExtraDmgMultiplier += projectileCnt - 1;
            projectileCnt = 1;
        }

        // Integer half of the count, used as the centre index of the fan. For example, a count of
        // 3 gives angles of -15, 0 and 15 degrees, and a count of 4 gives -30, -15, 0 and 15.
        var middleScatterNum = projectileCnt / 2;

        for (int i = 0; i < projectileCnt; i++)
        {
            var dir = Quaternion.Euler(0, 0, 15 * (i - middleScatterNum)) * targetDir;
            var projectileObj = SkillEffectPoolManager.Instance.GetSkillEffect(skillInstance.SkillID);
            // Each projectile starts one unit above the caster's slot and has its trail reset
            // before it is activated.
            projectileObj.transform.SetPositionAndRotation(GetBattleUnitDisplay(casterPosition).UnitTransform.position +
                                                    Vector3.up, Quaternion.identity);
            projectileObj.GetComponent<ProjectileView>().ResetTrailTransform();
            projectileObj.SetActive(true);
            var projectileView = projectileObj.GetComponent<ProjectileView>();
            if (projectileView.IsSplitOut)
            {
                // With a float upper bound, Random.Range picks floats in [-1, 1] for each axis
                // before the vector is normalized.
                dir = new Vector3(UnityEngine.Random.Range(-1, 1f), UnityEngine.Random.Range(-1, 1f), 0).normalized;
            }

            projectileView.IsTracing = isTracingEffect;
            projectileView.InitProjectile(_BattleManageSystem.GetUnitBaseOnBattlePosition(casterPosition),
                GetBattleUnitDisplay(targetPosition), dir, skillInstance);
        }
    }

    /// <summary>
    /// Adds up the extra projectiles: the config's own count, one for Split, the ProjectileCnt
    /// stat, two for an enhanced Blood Bullet from a player character, and a Scatter roll from -2
    /// to 3, since the integer Random.Range excludes its upper bound.
    /// </summary>
    public int GetExtraProjectileCnt(BattleUnit caster, SkillInstance skill, UnitStats casterStats)
    {
        var extraCnt = 0;
        extraCnt += _SkillSystem.GetSkillConfig(skill.SkillID).ExtraProjectileCnt;
        if (skill.ContainsSupportGem(SupportGemDB.SplitSup)) extraCnt ++;
        extraCnt += casterStats.GetStatsValue(StatsType.ProjectileCnt);
        if (_BattleManageSystem.IsPlayerCharacterUnit(caster) && skill.SkillID == SkillDB.BloodBullet && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.BloodBulletEnhance))
        {
            extraCnt += 2;
        }
        if (skill.ContainsSupportGem(SupportGemDB.ScatterSup)) extraCnt += UnityEngine.Random.Range(-2, 4);

        return extraCnt;
    }

    /// <summary>
    /// Spawns a drop at a world position and sets its sprite, the player transform it flies to and
    /// its item. It then animates the drop to a random landing point 3 units left to 2.5 units
    /// right and half a unit up or down, with z set to 0.
    /// </summary>
    public void SpwanLoot(Item item, Vector3 position)
    {
        var dropItem = Instantiate(DropItemPrefab, position, Quaternion.identity).GetComponent<DropItemView>();
        dropItem.ItemSpriteRenderer.sprite = _ItemManagerSystem.GetItemDropSprite(item);
        dropItem.PlayerTransform = GetBattleUnitDisplay(_BattleManageSystem.GetPlayerUnit().BattlePosition).transform;
        dropItem.ItemInstance = item;
        dropItem.GenerateItemEffect();
        Vector3 randomEndPos = new Vector3(position.x, position.y, 0);
        randomEndPos.y = position.y + UnityEngine.Random.Range(-0.5f, 0.5f);
        randomEndPos.x = position.x + UnityEngine.Random.Range(-3f, 2.5f);
        StartCoroutine(AnimateEquipment(dropItem, position, randomEndPos));
    }

    /// <summary>
    /// Tweens a parameter from 0 to 1 over 0.7 seconds with OutQuad easing and feeds it to
    /// Parabola. With integer arguments, Random.Range(2, 3) yields 2, so the arc height is 2. Once
    /// the tween finishes, the drop is marked complete and picked up automatically if the idle
    /// option is on.
    /// </summary>
    IEnumerator AnimateEquipment(DropItemView dropItem, Vector3 start, Vector3 end)
    {
        var dropItemTransform = dropItem.transform;
        dropItem.DropSeqence = DOTween.Sequence();
        dropItem.DropSeqence.Append(DOTween.To(setter =>
        {
            dropItemTransform.position = Parabola(start, end, UnityEngine.Random.Range(2, 3), setter);
        }, 0, 1, 0.7f).SetEase(Ease.OutQuad));
        yield return dropItem.DropSeqence.WaitForCompletion();
        dropItem.IsDropComplete = true;
        if (this.SendQuery(new HeroSaveQuery()).IdleOptionInfo.AutoCollectRewards)
        {
            dropItem.AutoPickUpItem();
        }
    }

    //上抛函数
    public Vector3 Parabola(Vector3 start, Vector3 end, float height, float t)
    {
        // -4h·t·(t - 1) is 0 at t = 0 and t = 1 and peaks at h when t = 0.5. For example, h = 2
        // and t = 0.5 give 2. The height is added to end.y, while x and z move linearly from start
        // to end.
        float parabolaY = -4 * height * t * (t - 1);

        var position = Vector3.Lerp(start, end, t);
        return new Vector3(position.x, parabolaY + end.y, position.z);
    }

    /// <summary>
    /// Stamps each display with its side and index, registers the UI-only events, and then enables
    /// and sizes the bars, sliders and labels for the current challenge type.
    /// </summary>
    public void InitBattleUI()
    {
        for (int i = 0; i < PlayerUnitDisplays.Length; i++)
        {
            PlayerUnitDisplays[i].BattlePosition.Position = i;
            PlayerUnitDisplays[i].BattlePosition.DisplayType = BattleUnitDisplayType.Player;
        }

        for (int i = 0; i < EnemyUnitDisplays.Length; i++)
        {
            EnemyUnitDisplays[i].BattlePosition.Position = i;
            EnemyUnitDisplays[i].BattlePosition.DisplayType = BattleUnitDisplayType.Enemy;
        }

        DummyUnitDisplays.BattlePosition.Position = 0;
        DummyUnitDisplays.BattlePosition.DisplayType = BattleUnitDisplayType.Dummy;

        this.RegisterEvent<EnemySpawnTimerBarProgressModifyEvent>(e =>
        {
            EnemySpawnTimerBar.SetCountDownValue(e.Progress, e.TimeLeft);
        }).UnRegisterWhenGameObjectDestroyed(gameObject);

        // Story and Abyss fill their own sliders and return. LimitTimeKill also checks the kill
        // thresholds on every update and shows the finish button at 1000 kills. Every other mode
        // falls through to the shared progress bar.
        this.RegisterEvent<BattleProgressModifyEvent>(e =>
        {
            if (_BattleStatsModel.ChallengeType == ChallengeType.Story)
            {
                StoryBattleProgress.value = e.Progress;
                return;
            }
            else if (_BattleStatsModel.ChallengeType == ChallengeType.Abyss)
            {
                AbyssModeProgressSlider.value = e.Progress;
                return;
            }
            else if (_BattleStatsModel.ChallengeType == ChallengeType.LimitTimeKill)
            {
                if (_BattleStatsModel.KilledEnemyAmount >= 100)
                {
                    TreasureIcons[0].color = new Color32(255, 255, 255, 255);
                    SystemManager.instance.steamAchievement.SetAchievementUnlock(Achievement.ACHIEVEMENT_COMPLETE_INVASION_BRONZE);
                }
                if (_BattleStatsModel.KilledEnemyAmount >= 500)
                {
                    SystemManager.instance.steamAchievement.SetAchievementUnlock(Achievement.ACHIEVEMENT_COMPLETE_INVASION_SILVER);
                    TreasureIcons[1].color = new Color32(255, 255, 255, 255);
                }

                if (_BattleStatsModel.KilledEnemyAmount >= 1000)
                {
                    SystemManager.instance.steamAchievement.SetAchievementUnlock(Achievement.ACHIEVEMENT_COMPLETE_INVASION_GOLD);
                    // Above enemy level 80, the extra achievement is offset by the selected
                    // difficulty index minus 2; indexes below 2 unlock nothing.
                    if (_BattleStatsModel.MassarceTicket.EnemyLevel > 80)
                    {
                        // 入侵限制60酷刑噩梦
                        var difficulty = (int)this.SendQuery(new HeroSaveQuery()).SelectedDifficulty;
                        if (difficulty - 2 >= 0)
                        {
                            SystemManager.instance.steamAchievement.SetAchievementUnlock(Achievement.ACHIEVEMENT_COMPLETE_INVASION_GOLD_ABOVE80_HARD + (difficulty - 2));
                        }
                    }

                    TreasureIcons[2].color = new Color32(255, 255, 255, 255);
                    LimitTimeFinishButton.SetActive(true);
                }
            }

            BattleProgress.value = e.Progress;
        }).UnRegisterWhenGameObjectDestroyed(gameObject);

        this.RegisterEvent<CountDownModifyEvent>(e =>
        {
            if (_BattleStatsModel.ChallengeType == ChallengeType.LimitTimeKill
                || _BattleStatsModel.ChallengeType == ChallengeType.SecretRealm)
            {
                CountDownText.text = e.TimeLeft.ToString("N1");
            }
            else if (_BattleStatsModel.ChallengeType == ChallengeType.Abyss)
            {
                AbyssModeCountDownSlider.value = e.TimeLeft;
            }
            
        }).UnRegisterWhenGameObjectDestroyed(gameObject);

        // Hides every selection view, then configures the UI for the chosen challenge. The state
        // is set to Battle before InitSecretRealmEffect runs.
        this.RegisterEvent<SecretRealmSelectedEvent>(e =>
        {
            for (int i = 0; i < SecretRealmSelectionViews.Length; i++)
            {
                SecretRealmSelectionViews[i].gameObject.SetActive(false);
            }

            if (_BattleStatsModel.SecretRealmModeInfo.ChallengeType == SecretRealmChallengeType.Survive)
            {
                CountDownText.gameObject.SetActive(true);
                // Survive rounds use a 3-second spawn timer bar.
                EnemySpawnTimerBar.ProgressSlider.maxValue = 3;
            }

            if (_BattleStatsModel.SecretRealmModeInfo.ChallengeType == SecretRealmChallengeType.Massacre)
            {
                BattleProgress.maxValue = SECRETREALMPROGRESS;
                BattleProgress.gameObject.SetActive(true);
            }

            GameCore.GameState.Value = GameStates.Battle;
            _BattleManageSystem.InitSecretRealmEffect();
        }).UnRegisterWhenGameObjectDestroyed(gameObject);

        // Adventure sizes the spawn bar from the saved wave interval and shows the progress bar
        // and the run timer.
        if (_BattleStatsModel.ChallengeType == ChallengeType.Adventure)
        {
            EnemySpawnTimerBar.gameObject.SetActive(true);
            EnemySpawnTimerBar.ProgressSlider.maxValue = _BattleManageSystem.GetAdventrueModeSaveInfo().WaveInterval;
            BattleProgress.maxValue = ABYSSMAXPROGRESS;
            BattleProgress.gameObject.SetActive(true);
            AdventureTimer.gameObject.SetActive(true);
        }

        if (_BattleStatsModel.ChallengeType == ChallengeType.Story)
        {
            EnemySpawnTimerBar.ProgressSlider.maxValue = STORYWAVEINTERVAL;
            StoryModeUI.SetActive(true);
        }

        if (_BattleStatsModel.ChallengeType == ChallengeType.LimitTimeKill)
        {
            BattleProgress.gameObject.SetActive(true);
            TreasureIconsRoot.SetActive(true);
            CountDownText.gameObject.SetActive(true);
            CountDownText.text = BattleManageSystem.MASSARCETIMER.ToString();
            EnemySpawnTimerBar.ProgressSlider.maxValue = STORYWAVEINTERVAL;
        }
        else if (_BattleStatsModel.ChallengeType == ChallengeType.Abyss)
        {
            AbyssModeCountDownSlider.gameObject.SetActive(true);
            AbyssModeCountDownSlider.maxValue = BattleManageSystem.ABYSSTIMER;
            AbyssModeProgressSlider.maxValue = ABYSSMAXPROGRESS;
            EnemySpawnTimerBar.ProgressSlider.maxValue = ABYSSWAVEINTERVAL;
        }

        if (_BattleStatsModel.ChallengeType == ChallengeType.DemonicAbyss)
        {
            EnemySpawnTimerBar.ProgressSlider.maxValue = ABYSSWAVEINTERVAL;
            BattleProgress.gameObject.SetActive(true);
            BattleProgress.maxValue = ABYSSMAXPROGRESS;
            DemonAbyssEffect.SetActive(true);
        }
    }

    /// <summary>
    /// Any side other than Player or Enemy resolves to the dummy display. For the other two sides,
    /// Position must be a valid index into that side's array.
    /// </summary>
    public BattleUnitDisplay GetBattleUnitDisplay(BattlePosition battleUnitPosition)
    {
        var displayType = battleUnitPosition.DisplayType;
        if (displayType == BattleUnitDisplayType.Player)
        {
            return PlayerUnitDisplays[battleUnitPosition.Position];
        }
        else if (displayType == BattleUnitDisplayType.Enemy)
        {
            return EnemyUnitDisplays[battleUnitPosition.Position];
        }
        else
        {
            return DummyUnitDisplays;
        }
    }

    /// <summary>
    /// Both systems are ticked every frame, whatever the game state. The auto-next timer is ticked
    /// only after it has been created. Run time accumulates only in the Battle state; the mm\:ss
    /// format escapes the colon, so 75.3 seconds shows as 01:15.
    /// </summary>
    private void Update()
    {
        _BattleManageSystem.UpdateGameStatusPerFrame(Time.deltaTime);
        _BuffSystem.UpdateBuffStatusPerFrame(Time.deltaTime);
        if (_AutoEnterNextStageCountDownTimer != null)
        {
            _AutoEnterNextStageCountDownTimer.UpdateCountDownTimer(Time.deltaTime);
        }

        if (GameCore.GameState.Value == GameStates.Battle)
        {
            _AdventureLifeTimer += Time.deltaTime;
            _PlayerModel.DPSStatisticsManager.UpdateBattleTimer(Time.deltaTime);
            TimeSpan t = TimeSpan.FromSeconds(_AdventureLifeTimer);
            AdventureTimer.text = t.ToString("mm\\:ss");
        }

    }

    /// <summary>
    /// Pauses any pending automatic stage change and, in Abyss mode, sets the world difficulty back
    /// to the selected difficulty. It then concludes the battle, resets the stats model, saves and
    /// fades to the main scene.
    /// </summary>
    public void ReturnCity()
    {
        if (_AutoEnterNextStageCountDownTimer != null)
        {
            _AutoEnterNextStageCountDownTimer.Pause();
        }

        if (_BattleStatsModel.ChallengeType == ChallengeType.Abyss)
        {
            _ItemManagerSystem.ModifyWorldDifficulty(this.SendQuery(new HeroSaveQuery()).SelectedDifficulty);
        }

        _BattleManageSystem.ConcludeBattle();
        _BattleStatsModel.Reset();
        this.SendCommand(new SaveGameCommand());
        ScreenSwitchManager.Instance.StartFadeToBlack(SceneType.MainScene);
    }

    /// <summary>
    /// Cancels any pending automatic stage change. Abyss spends one ticket before restarting, and a
    /// boss challenge only checks that enough tickets are held, since they are spent on a win. A
    /// failed check shows a message and nothing restarts.
    /// </summary>
    public void RepeatStage()
    {
        if (_AutoEnterNextStageCountDownTimer != null)
        {
            _AutoEnterNextStageCountDownTimer.Pause();
            AutoEnterNextStageHint.SetActive(false);
        }

        if (_BattleStatsModel.ChallengeType == ChallengeType.Abyss)
        {
            if (CheckAbyssTicketIsEnough() == false)
            {
                return;
            }
            _ItemManagerSystem.ModifySharedCurrency(SharedCurrencyType.AbyssTicket, -1, true, true);
        }

        if (_BattleStatsModel.ChallengeType == ChallengeType.BossChanllenge 
            && this.SendQuery(new SharedCurrencyAmountQuery(_BattleStatsModel.BossModeInfo.RequiredTicketType)) < _BattleStatsModel.BossModeInfo.RequiredTicketCount)
        {
            ShowNotEnoughMessage();
            return;
        }

        ReEnterBattle();
    }

    /// <summary>
    /// Cancels any pending automatic stage change. Story moves on one stage, and past stage 4 it
    /// wraps to stage 0 of the next chapter; for example, chapter 1, stage 4 becomes chapter 2,
    /// stage 0. Abyss needs a ticket, climbs one floor and spends the ticket. DemonicAbyss climbs
    /// one floor, but never past the unlocked floor.
    /// </summary>
    public void EnterNextStage()
    {
        if (_AutoEnterNextStageCountDownTimer != null)
        {
            _AutoEnterNextStageCountDownTimer.Pause();
            AutoEnterNextStageHint.SetActive(false);
        }

        if (_BattleStatsModel.ChallengeType == ChallengeType.Story)
        {
            _BattleStatsModel.StoryModeInfo.CurrentStoryStage++;
            if (_BattleStatsModel.StoryModeInfo.CurrentStoryStage > 4)
            {
                _BattleStatsModel.StoryModeInfo.CurrentStoryChapter++;
                _BattleStatsModel.StoryModeInfo.CurrentStoryStage = 0;
            }
        }
        else if (_BattleStatsModel.ChallengeType == ChallengeType.Abyss)
        {
            if (CheckAbyssTicketIsEnough() == false)
            {
                return;
            }
            this.SendQuery(new HeroSaveQuery()).SelectedAbyssFloor++;
            _ItemManagerSystem.ModifySharedCurrency(SharedCurrencyType.AbyssTicket, -1, true, true);
        }
        else if (_BattleStatsModel.ChallengeType == ChallengeType.DemonicAbyss)
        {
            var saveData = this.SendQuery(new HeroSaveQuery());
            saveData.SelectedDemonAbyssFloor =
                Mathf.Clamp(saveData.SelectedDemonAbyssFloor + 1, 1, saveData.UnlockedDemonAbyssFloor);
        }

        ReEnterBattle();
    }

    /// <summary>
    /// The first call creates a 3-second timer bound to the action, whose tick shows the remaining
    /// seconds; for example, 1.2 seconds elapsed shows 1.8s. Later calls reuse the timer by zeroing
    /// its lifetime, replacing its finish handlers with the new action and starting it again.
    /// </summary>
    public void AutoEnterStage(Action action)
    {
        if (_AutoEnterNextStageCountDownTimer == null)
        {
            _AutoEnterNextStageCountDownTimer = new CountDownTimer(false, 3f, (() =>
                {
                    action.Invoke();
                }), ((lifeTime, total) =>
                {
                    AutoEnterNextStageLeftTimeHint.text = (total - lifeTime).ToString("N1") + "s";
                }));
        }
        else
        {
            _AutoEnterNextStageCountDownTimer.LifeTimer = 0;
            _AutoEnterNextStageCountDownTimer.ClearFinishEvents();
            _AutoEnterNextStageCountDownTimer.OnFinish += action;
            _AutoEnterNextStageCountDownTimer.Start();
        }
    }

    /// <summary>
    /// A balance of zero or less shows the shortage message and returns false.
    /// </summary>
    public bool CheckAbyssTicketIsEnough()
    {
        if (_GameCoreModel.GameSaveData.GetSharedCurrency(SharedCurrencyType.AbyssTicket) <= 0)
        {
            ShowNotEnoughMessage();
            return false;
        }

        return true;
    }

    /// <summary>
    /// The message key is the challenge type's enum name followed by NotEnough, for example
    /// AbyssNotEnough. Both buttons just close the window.
    /// </summary>
    public void ShowNotEnoughMessage()
    {
        SystemManager.instance.ModalWindow.ShowWindow("", new LocalizedString("GameInfoTable",
                _BattleStatsModel.ChallengeType + "NotEnough")
            .GetLocalizedString(), null, new LocalizedString("GameInfoTable", "ModalWindowConfirm")
            .GetLocalizedString(), "", "", () => { SystemManager.instance.ModalWindow.ClosePanel(); },
            (() => { SystemManager.instance.ModalWindow.ClosePanel(); }));
    }

    /// <summary>
    /// Shows Repeat, and shows Next only after a win in Abyss, or in DemonicAbyss below floor 100.
    /// It then picks the saved end-of-battle operation for the mode: None stops and discards the
    /// timer and shows the manual auto buttons. AutoNext after a win schedules EnterNextStage, and
    /// every other case schedules RepeatStage.
    /// </summary>
    public void DealWithBattleEndOperation()
    {
        RepeatStageButton.gameObject.SetActive(true);
        NextStageButton.gameObject.SetActive(_IsSuccess
                                             && (_BattleStatsModel.ChallengeType == ChallengeType.Abyss
                                                 || (_BattleStatsModel.ChallengeType == ChallengeType.DemonicAbyss && this.SendQuery(new HeroSaveQuery()).SelectedDemonAbyssFloor < 100)));
        SetAutoRepeatButton.SetActive(false);
        SetAutoNextButton.SetActive(false);
        var idleOptionInfo = this.SendQuery(new HeroSaveQuery()).IdleOptionInfo;
        var battleEndOperation = idleOptionInfo.BattleEndOperation;
        if (_BattleStatsModel.ChallengeType == ChallengeType.Abyss)
        {
            battleEndOperation = idleOptionInfo.AbyssBattleEndOperation;
        }

        if (_BattleStatsModel.ChallengeType == ChallengeType.BossChanllenge)
        {
            battleEndOperation = idleOptionInfo.BossBattleEndOperation;
        }

        if (_BattleStatsModel.ChallengeType == ChallengeType.DemonicAbyss)
        {
            battleEndOperation = idleOptionInfo.DemonAbyssBattleEndOperation;
        }

        if (battleEndOperation == BattleEndOperation.None)
        {
            if (_AutoEnterNextStageCountDownTimer != null)
            {
                _AutoEnterNextStageCountDownTimer.Pause();
                _AutoEnterNextStageCountDownTimer = null;
                AutoEnterNextStageHint.SetActive(false);
            }

            SetAutoRepeatButton.SetActive(RepeatStageButton.gameObject.activeSelf);
            SetAutoNextButton.SetActive(NextStageButton.gameObject.activeSelf);
            return;
        }
        else if (battleEndOperation == BattleEndOperation.AutoNext
                 && _IsSuccess)
        {
            AutoNextStageHintText.text = new LocalizedString("GameInfoTable", "NextStageHint").GetLocalizedString();
            AutoEnterStage(EnterNextStage);
        }
        else
        {
            AutoNextStageHintText.text = new LocalizedString("GameInfoTable", "RepeatStageHint").GetLocalizedString();
            AutoEnterStage(RepeatStage);
        }

        AutoEnterNextStageHint.SetActive(true);
    }

    /// <summary>
    /// Marks the challenge's guidance step as complete first. The legacy battle tutorial runs only
    /// when the new guidance does not replace it, and only once per save.
    /// </summary>
    public void ShowBattleTutorial()
    {
        GuidanceProgressStore.Complete(GuidanceRules.FromChallenge(_BattleStatsModel.ChallengeType));
        if (GuidanceView.ReplacesLegacy) return;

        if (!_GameCoreModel.GameSaveData.IsTutorialUsed[((int) TutorialType.BattleTutorial)])
        {
            SystemManager.instance.TutotialManager.InitTutorial(TutorialType.BattleTutorial);
            _GameCoreModel.GameSaveData.IsTutorialUsed[((int) TutorialType.BattleTutorial)] = true;
        }
    }

    /// <summary>
    /// The thresholds add up, so 1000 kills reveal all three chests.
    /// </summary>
    public void ActiveMassarceTreasures()
    {
        if (_BattleStatsModel.KilledEnemyAmount >= 100)
        {
            TreasureChests[0].SetActive(true);
        }

        if (_BattleStatsModel.KilledEnemyAmount >= 500)
        {
            TreasureChests[1].SetActive(true);
        }

        if (_BattleStatsModel.KilledEnemyAmount >= 1000)
        {
            TreasureChests[2].SetActive(true);
        }
    }

    /// <summary>
    /// Sums the extra repeats: the RepeatCastCount stat, Rapid Shot with Keen Eye, the repeat gem,
    /// and +2 for a non-summon active skill that consumes Store Energy. Player characters add
    /// Multicast and shield-based repeats. Corrosion Armor adds one repeat per poison layer on the
    /// target.
    /// </summary>
    public int GetExtraRepeatCastCount(SkillInstance skillInstance, BattleUnit casterUnit, BattleUnitDisplay targetDisplay)
    {
        var extraCnt = casterUnit.UnitStats.GetStatsValue(StatsType.RepeatCastCount);
        if (skillInstance.SkillID == SkillDB.RapidShoot && casterUnit.UnitBuffs.HasBuff(BuffDB.KeenEyeBuff))
        {
            extraCnt++;
        }

        if (skillInstance.ContainsSupportGem(SupportGemDB.RepeatAtkSup))
        {
            extraCnt ++;
        }

        if (skillInstance.SkillType == SkillType.ActiveSkill && 
            !_SkillSystem.GetSkillConfig(skillInstance.SkillID).Tags.Contains(SkillTag.Summon) &&
            casterUnit.UnitBuffs.HasBuff(BuffDB.StoreEnergy))
        {
            extraCnt += 2;
            this.GetSystem<BuffSystem>().RemoveBuff(casterUnit, BuffDB.StoreEnergy);
        }

        if (_BattleManageSystem.IsPlayerCharacterUnit(casterUnit))
        {
            if (_SkillSystem.IsSoulSkillActive(SkillDB.Multicast))
            {
                var multicastInfo = _SkillSystem.GetActiveSoulSkill(SkillDB.Multicast);
                // Multicast rolls first at round(1 + level × 0.2) for +2 and, only if that fails,
                // at 15 + level for +1. For example, level 10 rolls at 3, then at 25.
                if (this.GetUtility<Utility>().IsSuccessTrigger(Mathf.RoundToInt(
                        1f + multicastInfo.RealLevel * 0.2f)))
                {
                    extraCnt += 2;
                }
                else if(this.GetUtility<Utility>().IsSuccessTrigger(15 + multicastInfo.RealLevel))
                {
                    extraCnt ++;
                }
            }

            if (this.GetModel<PlayerModel>().PlayerStats.SpecialEffects
                    .Contains(SpecialEffectType.RepeatSkillBaseOnShield)
                && skillInstance.SkillType == SkillType.ActiveSkill)
            {
                // One extra repeat per full 300 shield. For example, 950 shield adds 3.
                extraCnt += (casterUnit.CurShield / 300d).FloorToInt();
            }
        }

        if (skillInstance.SkillID == SkillDB.CorrosionArmor && targetDisplay.GetUnitInstance() != null)
        {
            extraCnt += targetDisplay.GetUnitInstance().UnitBuffs.GetBuffLayer(BuffDB.PoisonBuff);
        }

        return extraCnt;
    }

    /// <summary>
    /// Runs one full cast. Career talents see the caller's instance first. After that, every field
    /// GenerateSkillEffect sets lands on a new SkillInstance shared by this cast's repeats.
    /// Auto-release skills fire once; other skills repeat, waiting between repeats.
    /// </summary>
    IEnumerator CastSkillEffect(BattleUnit caster, 
        BattleUnitDisplay targetDisplay, 
        SkillInstance skillInstance, 
        SuperNumber extravalue = default(SuperNumber))
    {
        this.GetSystem<CareerTalentSystem>().Complete(caster, skillInstance, targetDisplay?.GetUnitInstance());
        skillInstance = new SkillInstance(skillInstance);
        // An instance with no OrderGemSource gets a new SupportGemExecution for this cast.
        if (skillInstance.OrderGemSource == null)
        {
            skillInstance.GemExecution = new SupportGemExecution();
        }
        var skillConfig = _SkillSystem.GetSkillConfig(skillInstance.SkillID);

        if (skillInstance.IsAutoRelease)
        {
            GenerateSkillEffect(caster, targetDisplay, skillInstance, skillConfig, 0, extravalue);
            yield break;
        }

        var repeatCastCount = 1 + skillConfig.ExtraRepeatCastCount +
                              GetExtraRepeatCastCount(skillInstance, caster, targetDisplay);

        // Duelist combo applies only to single-target, non-area active skills cast by a player
        // character on an occupied target. Gladiator's chance of 35 takes precedence over
        // Duelist's 15, and the extra repeat also needs the combo cost to be paid.
        if (_BattleManageSystem.IsPlayerCharacterUnit(caster) 
            && skillInstance.SkillType == SkillType.ActiveSkill 
            && skillConfig.TargetCountType == TargetCountType.Single
            && !skillConfig.Tags.Contains(SkillTag.AreaOfEffect) 
            && targetDisplay != null && targetDisplay.GetUnitInstance() != null)
        {
            // 获取技能连击概率
            var duelistChance = 0;
            var specialEffects = _PlayerModel.PlayerStats.SpecialEffects;
            if (specialEffects.Contains(SpecialEffectType.GladiatorCombo))
            {
                duelistChance = 35;
            }
            else if (specialEffects.Contains(SpecialEffectType.DuelistCombo))
            {
                duelistChance = 15;
            }

            // 释放连击技能
            if (duelistChance > 0
                && this.GetUtility<Utility>().IsSuccessTrigger(duelistChance)
                && _BattleManageSystem.TryConsumeDuelistRepeatCost(caster, skillInstance))
            {
                repeatCastCount++;
            }
        }

        if (_BattleManageSystem.IsPlayerCharacterUnit(caster) && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.BaseAtkSecCast))
        {
            // This roll doubles the whole count, not just one repeat. For example, 3 repeats
            // become 6.
            if (this.GetUtility<Utility>().IsSuccessTrigger(5))
            {
                repeatCastCount *= 2;
            }
        }

        // A configured delay of 0 falls back to 0.2 seconds between repeats.
        var repeatDelay = skillConfig.RepeatDelayTime == 0 ? 0.2f : skillConfig.RepeatDelayTime;

        // The wait also follows the last repeat, so the coroutine ends one delay after the final
        // cast.
        for (int i = 0; i < repeatCastCount; i++)
        {
            GenerateSkillEffect(caster, targetDisplay, skillInstance, skillConfig, i, extravalue);
            yield return new WaitForSeconds(repeatDelay);
        }
    }

    /// <summary>
    /// Draws two challenge types out of five and two negatives from those not yet applied, and
    /// assigns them to the selection views by index.
    /// </summary>
    private void GenerateSecretRealmSelections()
    {
        var challenges = this.GetUtility<Utility>().GetMultiplyRandomFromArray(2,
            new List<SecretRealmChallengeType>()
            {
                SecretRealmChallengeType.Survive, SecretRealmChallengeType.Challenge,
                SecretRealmChallengeType.Massacre, SecretRealmChallengeType.Elite,
                SecretRealmChallengeType.Hunt
            });
        var negatives = this.GetUtility<Utility>().GetMultiplyRandomFromArray(2, GenerateSecretRealmNegative());

        for (int i = 0; i < SecretRealmSelectionViews.Length; i++)
        {
            SecretRealmSelectionViews[i].gameObject.SetActive(true);
            SecretRealmSelectionViews[i].SetSecretRealmSelectionTexts(challenges[i], negatives[i]);
        }
    }

    /// <summary>
    /// Returns the fixed pool of five negatives, minus those already recorded for this secret realm
    /// run. The list is empty once all five have been applied.
    /// </summary>
    private List<SecretRealmNegative> GenerateSecretRealmNegative()
    {
        var result = new List<SecretRealmNegative>();
        var allSecretRealmNegatives = new SecretRealmNegative[]
        {
            new SecretRealmNegative(true, SkillDB.SecretRealmWeak),
            new SecretRealmNegative(true, SkillDB.SecretRealmBothSidesSuffer),
            new SecretRealmNegative(false, SkillDB.SecretRealmSuperDefense),
            new SecretRealmNegative(false, SkillDB.SecretRealmSuperResistance),
            new SecretRealmNegative(false, SkillDB.SecretRealmSuperRage)
        };

        for (int i = 0; i < allSecretRealmNegatives.Length; i++)
        {
            if (!_BattleStatsModel.SecretRealmModeInfo.NegativeEffects.Contains(allSecretRealmNegatives[i]))
            {
                result.Add(allSecretRealmNegatives[i]);
            }
        }

        return result;
    }

    /// <summary>
    /// Clears all progress values and hides the spawn bar and countdown. The shared progress bar is
    /// hidden only in SecretRealm mode, where Massacre rounds switch it back on.
    /// </summary>
    private void ResetBattleUI()
    {
        BattleProgress.value = 0;
        AbyssModeCountDownSlider.value = 0;
        AbyssModeProgressSlider.value = 0;
        EnemySpawnTimerBar.gameObject.SetActive(false);
        if (_BattleStatsModel.ChallengeType == ChallengeType.SecretRealm)
        {
            BattleProgress.gameObject.SetActive(false);
        }

        CountDownText.gameObject.SetActive(false);
        EnemySpawnTimerBar.ProgressSlider.value = 0;
    }

    /// <summary>
    /// Chooses the boss now and shows the alert with its sprite. The material is a new Material
    /// made from the prefab's shared material, so the shared asset is left untouched. After
    /// STORYWAVEINTERVAL seconds the boss spawns, unless the battle has ended, and the state
    /// becomes Battle again.
    /// </summary>
    public void GenerateBoss()
    {
        var bossId = _BattleManageSystem.GenerateBossId();
        var bossConfig = _BattleManageSystem.GetUnitConfig(bossId);
        BossIncomingSprite.sprite = bossConfig.UnitPrefab.GetComponentInChildren<SpriteRenderer>().sprite;
        BossIncomingSprite.material = new Material(bossConfig.UnitPrefab.GetComponentInChildren<SpriteRenderer>().sharedMaterial);
        BossIncomingText.text = new LocalizedString("GameInfoTable",
                bossConfig.UnitName + "_Name").GetLocalizedString() + " " +
                                new LocalizedString("GameInfoTable", "BossAlert")
                                    .GetLocalizedString();
        BossAlert.SetActive(true);

        this.Delay(STORYWAVEINTERVAL, (() =>
        {
            if (GameCore.GameState.Value == GameStates.BattleEnd) return;
            BossAlert.SetActive(false);

            _BattleManageSystem.SpawnBoss(bossId);
            // The final boss body also spawns its left and right hands.
            if (bossId == UnitDB.FinalBoss_Body)
            {
                _BattleManageSystem.SpawnBoss(UnitDB.FinalBoss_LeftHand);
                _BattleManageSystem.SpawnBoss(UnitDB.FinalBoss_RightHand);
            }

            GameCore.GameState.Value = GameStates.Battle;
        })).Start(this);
    }

    /// <summary>
    /// Abyss effects are refreshed before the battle system initialises. Boss challenges spawn
    /// their boss straight away, and secret realms wait in PrepareBattle for a selection.
    /// </summary>
    public void InitBattle()
    {
        RefreshAbyssEffects();
        _BattleManageSystem.InitBattle();
        if (_BattleStatsModel.ChallengeType == ChallengeType.BossChanllenge)
        {
            GenerateBoss();
        }
        if (_BattleStatsModel.ChallengeType == ChallengeType.SecretRealm)
        {
            GameCore.GameState.Value = GameStates.PrepareBattle;
            GenerateSecretRealmSelections();
        }
        ShowBattleTutorial();
    }

    /// <summary>
    /// The last stage is chapter 4, stage 4, which is 4 × 5 + 4 = 24 in the linear stage index.
    /// </summary>
    public bool IsMaxStoryStage()
    {
        return _BattleStatsModel.StoryModeInfo.CurrentStoryChapter * 5 +
               _BattleStatsModel.StoryModeInfo.CurrentStoryStage == 24;
    }

    /// <summary>
    /// Adventure, Abyss, boss challenge and DemonicAbyss restart inside the scene: the battle state
    /// and init run again, and the end UI and timer are cleared. Every other mode reloads the
    /// battle scene.
    /// </summary>
    public void ReEnterBattle()
    {
        if (_BattleStatsModel.ChallengeType == ChallengeType.Adventure
            || _BattleStatsModel.ChallengeType == ChallengeType.Abyss
            || _BattleStatsModel.ChallengeType == ChallengeType.BossChanllenge
            || _BattleStatsModel.ChallengeType == ChallengeType.DemonicAbyss)
        {
            _BattleManageSystem.ResetBattle();
            InitBattle();
            BattleEndObject.SetActive(false);
            ReturnHint.SetActive(false);
            _IsSuccess = false;
            RepeatStageButton.gameObject.SetActive(false);
            NextStageButton.gameObject.SetActive(false);
            SetAutoNextButton.SetActive(false);
            SetAutoRepeatButton.SetActive(false);
            AdventureTimer.text = "00 : 00";
            _AdventureLifeTimer = 0;
        }
        else
        {
            ScreenSwitchManager.Instance.StartFadeToBlack(SceneType.BattleScene);
        }
    }

    /// <summary>
    /// Resets ConsumedRage for every skill type except extra skills. For each damage effect with
    /// additional damage, ModifyVaule is set to 0 and then recomputed from one of three sources:
    /// buff layers paid by the caster, one random summon sacrificed, or all summons sacrificed.
    /// </summary>
    public void CalculateModifyValueFromBuff(BattleUnit caster, SkillConfigSO skillConfig, SkillInstance skillInstance)
    {
        if (skillInstance.SkillType != SkillType.ExtraSkill)
        {
            skillInstance.ConsumedRage = false;
        }
        var skillEffects = skillConfig.EffectPrefab.GetComponent<SkillEffectView>().Effects;
        var isPlayerUnit = _BattleManageSystem.IsPlayerCharacterUnit(caster);
        for (int i = 0; i < skillEffects.Length; i++)
        {
            //造成伤害效果
            if (skillEffects[i] is DealDmgEffect dealDmgEffect)
            {
                if (dealDmgEffect.HasAdditionalDmg)
                {
                    skillInstance.ModifyVaule = 0;
                    //根据角色拥有Buff层数判定
                    if (dealDmgEffect.AdditionalDamageCondition == AdditionalCondition.CasterHasBuff)
                    {
                        var costBuffLayer = dealDmgEffect.GetCostBuffLayers(caster);
                        // The caster must hold at least the cost in layers. The layers are removed
                        // only if the condition marks them as a cost.
                        if (caster.UnitBuffs.GetBuffLayer(dealDmgEffect.BuffConditional.BuffID) >= costBuffLayer)
                        {
                            skillInstance.ModifyVaule =
                                dealDmgEffect.GetAdditionalDamage(caster.UnitStats, skillInstance,
                                    costBuffLayer);
                            if (dealDmgEffect.BuffConditional.IsCostBuffLayer && caster.UnitBuffs.GetBuffLayer(dealDmgEffect.BuffConditional.BuffID)>0)
                            {
                                _BuffSystem.RemoveBuffLayers(caster,
                                    dealDmgEffect.BuffConditional.BuffID,
                                    costBuffLayer,
                                    skillInstance);
                            }
                        }
                    }

                    //需要牺牲召唤物判定
                    if (dealDmgEffect.AdditionalDamageCondition == AdditionalCondition.SacrificeSummons)
                    {
                        //随机牺牲
                        if (dealDmgEffect.SacrificeNum == SacrificeNumType.Random)
                        {
                            // The bonus uses the sacrificed summon's stats, and that summon is
                            // then removed. With no summon available, ModifyVaule stays 0.
                            var summonUnit = _BattleManageSystem.GetRandomSummonUnit(true);
                            if (summonUnit != null)
                            {
                                skillInstance.ModifyVaule =
                                    dealDmgEffect.GetAdditionalDamage(summonUnit.UnitStats, skillInstance);
                                _BattleManageSystem.RemoveUnit(summonUnit);
                            }
                        }

                        //牺牲全部场上召唤物
                        if (dealDmgEffect.SacrificeNum == SacrificeNumType.All)
                        {
                            // The bonus is computed from the caster's stats with the summon count,
                            // then every summon is removed. For example, 3 summons pass 3 into
                            // GetAdditionalDamage.
                            var summonCnt = _BattleStatsModel.PlayerSummonedUnitAmount;
                            skillInstance.ModifyVaule =
                                dealDmgEffect.GetAdditionalDamage(caster.UnitStats, skillInstance, summonCnt);
                            _BattleManageSystem.RemoveSummonUnits(true);
                        }
                    }
                }
            }
        }

        // With 10 or more rage layers, the ForgedFury gem sets the multiplier to 1.3, replacing
        // rather than multiplying the current value, and spends 10 layers.
        if (skillInstance.ContainsSupportGem(SupportGemDB.ForgedFurySup)
            && caster.UnitBuffs.GetBuffLayer(BuffDB.RageBuff) >= 10)
        {
            skillInstance.ExtraDmgMultiplier = 1.3f;
            _BuffSystem.RemoveBuffLayers(caster, BuffDB.RageBuff, 10, skillInstance);
        }
    }

    /// <summary>
    /// Does nothing outside Abyss mode. Otherwise it initialises the abyss effects and shows slot i
    /// only while effect type i is active.
    /// </summary>
    public void RefreshAbyssEffects()
    {
        if(_BattleStatsModel.ChallengeType != ChallengeType.Abyss) return;
        
        _BattleManageSystem.InitAbyssEffect();

        for (int i = 0; i < AbyssEffectSlots.Length; i++)
        {
            AbyssEffectSlots[i].gameObject.SetActive(_BattleStatsModel.ActiveAbyssEffectTypes.Contains((AbyssEffectType)i));
        }
    }
}
