/*
 * Drives a 2D character's look from hero save data. Each equipment slot and body part maps to one
 * or more SpriteResolver setters, and each label comes from either the equipped item or its
 * transmog entry. Awake builds the two resolver maps and fetches ItemManageSystem. Start, unless
 * IsCreateCharacter is set, applies the whole outfit and then subscribes to inventory, outfit and
 * appearance events that redo parts of it. SetWeaponType picks the Animator layer from the weapon
 * and offhand types, while SetResolverLabel keeps the sprites of both hands consistent for
 * crossbows, bows and staffs. Every read of save data goes through GetHeroSaveData, which switches
 * source on game state.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using QFramework;
using UnityEngine;
using UnityEngine.U2D.Animation;

/// <summary>
/// Implements IController so the QFramework extension calls used here (GetSystem, GetModel,
/// SendQuery, RegisterEvent) resolve against the architecture returned by GetArchitecture.
/// </summary>
public class PlayerOutfit : MonoBehaviour, IController
{
    /// <summary>
    /// Its layers are looked up by the names of WeaponWearType values, and SwitchWeaponLayer zeroes
    /// every layer before raising one to full weight.
    /// </summary>
    public Animator PlayerAnimator;

    [Header("头盔")]
    public SpriteResolver HelmetResolver;

    [Header("胸甲")]
    public SpriteResolver ChestResolver;
    /// <summary>
    /// These four arm resolvers receive the same label as ChestResolver whenever the Chest slot is
    /// redrawn, each in its own category.
    /// </summary>
    public SpriteResolver LeftArm;
    public SpriteResolver Left2Arm;
    public SpriteResolver RightArm;
    public SpriteResolver Rigth2Arm;

    [Header("手套")]
    public SpriteResolver LeftHandResolver;
    public SpriteResolver RightHandResolver;

    [Header("裤子")]
    public SpriteResolver LeftLegResolver;
    public SpriteResolver RightLegResolver;
    public SpriteResolver LowerBodyResolver;

    [Header("脚")]
    public SpriteResolver LeftFootResolver;
    public SpriteResolver RightFootResolver;
    public SpriteResolver LeftLittleLegResolver;
    public SpriteResolver RightLittleLegResolver;

    [Header("披风")]
    public SpriteResolver CloakResolver;

    [Header("武器")]
    public SpriteResolver LeftHandWeaponResolver;
    public SpriteResolver RightHandWeaponResolver;

    [Header("发型")]
    public SpriteResolver FrontHairResolver;
    public SpriteResolver BackHairResolver;

    /// <summary>
    /// Tinted with the same HairColors entry as both hair sprites in SetHairColor.
    /// </summary>
    public SpriteRenderer MeimaoRenderer;
    /// <summary>
    /// Indexed by the hero's PlayerPartDict[HairColor] value; an index outside the array throws in
    /// SetHairColor.
    /// </summary>
    public Color[] HairColors;

    [Header("眼睛")]
    public SpriteResolver EyeResolver;
    public SpriteResolver EyeShoujiResolver;

    /// <summary>
    /// When true, OnEnable and Start return early, so no weapon layer, initial outfit or event
    /// subscription is applied automatically and the look changes only through direct calls to the
    /// public setters such as InitPlayerOutfit.
    /// </summary>
    public bool IsCreateCharacter;


    /// <summary>
    /// Read only by GetHeroSaveData, and only while the game state equals the default GameStates
    /// value.
    /// </summary>
    public int HeroSaveSlotIdx;

    /// <summary>
    /// Per equipment slot, this holds the setters that write each SpriteResolver of that slot, plus
    /// the label GetSlotItemLabel uses when the slot is empty. Its keys also decide which slots
    /// InitPlayerOutfit and PlayerOutfitSetEvent redraw.
    /// </summary>
    private Dictionary<EquipmentSlotType, (Action<string>[] resolvers, string defaultLabel)> _SlotResolverMap;
    /// <summary>
    /// Same shape, keyed by Hair and Eye only; SetResolverLabel(PlayerPartType) looks parts up
    /// here, so any other part type, HairColor included, throws KeyNotFoundException.
    /// </summary>
    private Dictionary<PlayerPartType, (Action<string>[] resolvers, string defaultLabel)> _PartResolverMap;
    private ItemManageSystem _ItemManageSystem;
    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }

    public void Awake()
    {
        // Start and every event handler read the maps, and CanTransmog and GetTransmogLabel use
        // _ItemManageSystem, so both are set here before Unity calls Start.
        InitResolver();
        _ItemManageSystem = this.GetSystem<ItemManageSystem>();
    }

    private void OnEnable()
    {
        if (IsCreateCharacter) return;
        // Runs on every enable, not just the first, so the animation layer follows the current
        // save data whenever the object reappears.
        SetWeaponType();
    }

    void Start()
    {
        if (IsCreateCharacter)
        {
            return;
        }

        // Applies the full look once before subscribing, so the handlers below deal only with
        // later changes.
        InitPlayerOutfit();

        this.RegisterEvent<InventorySlotModifyEvent>(e =>
        {
            if (e.InventoryType == InventoryType.Equipment)
            {
                // Reads the changed slot from inventory 0 of the equipment type; the cast throws
                // InvalidCastException if that slot is not an EquipmentSlot.
                var equipmentSlot = (EquipmentSlot)(_ItemManageSystem.GetInventory(e.InventoryType, 0)
                    .Slots[e.SlotIdx]);
                // Slots without resolvers are skipped. For any slot that passes, EquipTransmogDict
                // is indexed directly and must hold an entry for it.
                if (_SlotResolverMap.ContainsKey(equipmentSlot.EquipmentSlotType))
                {
                    SetResolverLabel(equipmentSlot.EquipmentSlotType,
                        GetEquipLabel(equipmentSlot.EquipmentSlotType,
                            GetHeroSaveData().EquipTransmogDict[equipmentSlot.EquipmentSlotType]));
                }

                // A change in either hand can alter the other, because crossbow, bow, staff and
                // giant crossbow rules make one hand's sprite depend on the other slot.
                if (equipmentSlot.EquipmentSlotType == EquipmentSlotType.Weapon ||
                    equipmentSlot.EquipmentSlotType == EquipmentSlotType.Offhand)
                {
                    SetWeaponType();
                    // Offhand goes first and Weapon last. For a bow or a lone staff, the weapon
                    // call also writes the offhand resolver, and running it last keeps that write
                    // from being overwritten.
                    SetResolverLabel(EquipmentSlotType.Offhand,
                        GetEquipLabel(EquipmentSlotType.Offhand,
                            GetHeroSaveData().EquipTransmogDict[EquipmentSlotType.Offhand]));
                    SetResolverLabel(EquipmentSlotType.Weapon,
                        GetEquipLabel(EquipmentSlotType.Weapon,
                            GetHeroSaveData().EquipTransmogDict[EquipmentSlotType.Weapon]));
                }
            }
        }).UnRegisterWhenGameObjectDestroyed(gameObject);

        // Redraws the layer and every mapped equipment slot without touching hair, eyes or hair
        // color.
        this.RegisterEvent<PlayerOutfitSetEvent>(e =>
        {
            SetWeaponType();
            foreach (var slotType in _SlotResolverMap.Keys)
            {
                SetResolverLabel(slotType, GetEquipLabel(slotType, GetHeroSaveData().EquipTransmogDict[slotType]));
            }
        }).UnRegisterWhenGameObjectDestroyed(gameObject);

        // Redraws hair and eye sprites from their saved indices, then re-tints the hair.
        this.RegisterEvent<PlayerAppearanceSetEvent>(e =>
            {
                foreach (var partType in _PartResolverMap.Keys)
                {
                    SetResolverLabel(partType);
                }

                // The part loop above runs first, and SetResolverLabel(PlayerPartType) adds a
                // missing HairColor key, so this lookup cannot miss.
                SetHairColor(GetHeroSaveData().PlayerPartDict[PlayerPartType.HairColor]);
            })
            .UnRegisterWhenGameObjectDestroyed(gameObject);
    }

    /// <summary>
    /// Order matters here. The animator layer is set first, then every mapped equipment slot, then
    /// hair and eyes, and hair color comes last because the part loop creates its key if the save
    /// lacked it.
    /// </summary>
    public void InitPlayerOutfit()
    {
        SetWeaponType();
        foreach (var slotType in _SlotResolverMap.Keys)
        {
            SetResolverLabel(slotType, GetEquipLabel(slotType, GetHeroSaveData().EquipTransmogDict[slotType]));
        }

        foreach (var partType in _PartResolverMap.Keys)
        {
            SetResolverLabel(partType);
        }

        SetHairColor(GetHeroSaveData().PlayerPartDict[PlayerPartType.HairColor]);
    }

    /// <summary>
    /// Each slot or part maps to an array of setters, each writing one SpriteResolver with its own
    /// category, so one label is spread across every sprite of that slot. Helmet goes through
    /// SetHelmetLabel for hair visibility. Weapon writes category "wuqiL" on
    /// RightHandWeaponResolver, and Offhand writes "wuqiR" on LeftHandWeaponResolver.
    /// </summary>
    public void InitResolver()
    {
        _SlotResolverMap = new Dictionary<EquipmentSlotType, (Action<string>[] resolvers, string defaultLabel)>()
        {
            //头
            [EquipmentSlotType.Helmet] = (
                new Action<string>[]
                {
                    SetHelmetLabel
                }, "Normal"),
            //上半身
            [EquipmentSlotType.Chest] = (
                new Action<string>[]
                {
                    (label) => { ChestResolver.SetCategoryAndLabel("qugan", label); },
                    (label) => { LeftArm.SetCategoryAndLabel("zuoshangbi", label); },
                    (label) => { Left2Arm.SetCategoryAndLabel("zuoxiaobi", label); },
                    (label) => { RightArm.SetCategoryAndLabel("youshangbi", label); },
                    (label) => { Rigth2Arm.SetCategoryAndLabel("youxiaobi", label); },
                }, "Normal"),
            // 手
            [EquipmentSlotType.Gloves] = (
                new Action<string>[]
                {
                    (label) => { LeftHandResolver.SetCategoryAndLabel("zuoquan", label); },
                    (label) => { RightHandResolver.SetCategoryAndLabel("youquan", label); }
                }, "Normal"),
            //下半身
            [EquipmentSlotType.Legs] = (
                new Action<string>[]
                {
                    (label) => { LeftLegResolver.SetCategoryAndLabel("zuodatui", label); },
                    (label) => { RightLegResolver.SetCategoryAndLabel("youdatui", label); },
                    (label) => { LowerBodyResolver.SetCategoryAndLabel("xiashenD", label); }
                }, "Normal"),
            //脚 
            [EquipmentSlotType.Boots] = (
                new Action<string>[]
                {
                    (label) => { LeftFootResolver.SetCategoryAndLabel("zuojiao", label); },
                    (label) => { RightFootResolver.SetCategoryAndLabel("youjiao", label); },
                    (label) => { LeftLittleLegResolver.SetCategoryAndLabel("zuoxiaotui", label); },
                    (label) => { RightLittleLegResolver.SetCategoryAndLabel("youxiaotui", label); }
                }, "Normal"),
            // 披风,
            [EquipmentSlotType.Cloak] = (
                new Action<string>[]
                {
                    (label) => { CloakResolver.SetCategoryAndLabel("pifeng", label); }
                }, "Normal"),
            //副手,
            [EquipmentSlotType.Offhand] = (
                new Action<string>[]
                {
                    (label) => { LeftHandWeaponResolver.SetCategoryAndLabel("wuqiR", label); }
                }, "Normal"),
            //武器,
            [EquipmentSlotType.Weapon] = (
                new Action<string>[]
                {
                    (label) => { RightHandWeaponResolver.SetCategoryAndLabel("wuqiL", label); }
                }, "Normal"),
        };

        _PartResolverMap = new Dictionary<PlayerPartType, (Action<string>[] resolvers, string defaultLabel)>()
        {
            // Default labels follow the same part-name-plus-index pattern that
            // SetResolverLabel(PlayerPartType) builds, with index 0.
            [PlayerPartType.Hair] = (
                new Action<string>[]
                {
                    (label) => { FrontHairResolver.SetCategoryAndLabel("qianfa", label); },
                    (label) => { BackHairResolver.SetCategoryAndLabel("houfa", label); }
                }, "Hair0"),
            [PlayerPartType.Eye] = (
                new Action<string>[]
                {
                    (label) => { EyeResolver.SetCategoryAndLabel("yanjing", label); },
                    (label) => { EyeShoujiResolver.SetCategoryAndLabel("yanjingshouji", label); }
                }, "Eye0"),
        };
    }

    /// <summary>
    /// Besides the helmet sprite, this controls hair visibility: the four listed helmet labels hide
    /// the back hair and any other label shows it, while the front hair is re-enabled on every
    /// call.
    /// </summary>
    public void SetHelmetLabel(string label)
    {
        HelmetResolver.SetCategoryAndLabel("toukui", label);
        // Matches exact labels, so both the plain and the "En" form of each helmet are listed.
        bool hat = label == "WindtrailHelmet" || label == "WindtrailHelmetEn" ||
                   label == "StarweaveHelmet" ||
                   label == "StarweaveHelmetEn";

        FrontHairResolver.GetComponent<SpriteRenderer>().enabled = true;
        BackHairResolver.GetComponent<SpriteRenderer>().enabled = !hat;
    }

    /// <summary>
    /// Turns one equipment slot's label into sprites, with hand-specific rules for Weapon and
    /// Offhand applied before the generic write at the end. The label passed in is normally the
    /// result of GetEquipLabel for that slot.
    /// </summary>
    public void SetResolverLabel(EquipmentSlotType slotType, string label)
    {
        if (slotType == EquipmentSlotType.Weapon || slotType == EquipmentSlotType.Offhand)
        {
            var heroSaveData = GetHeroSaveData();
            // Slots 0 and 1 are read here as the weapon and offhand slots.
            var weaponSlot = heroSaveData.EquippedInventory.Slots[0];
            var offhandSlot = heroSaveData.EquippedInventory.Slots[1];
            // The crossbow branch writes both hand resolvers itself and returns, so the generic
            // write below never runs while a crossbow is the main weapon.
            if (weaponSlot.IsAvaliable && weaponSlot.Item is Equipment weapon &&
                weapon.EquipmentType == EquipmentType.Weapon_Crossbow)
            {
                // The label of the hand not being refreshed is recomputed from save data, so a
                // single call keeps both hands consistent.
                var weaponFinalLabel = slotType == EquipmentSlotType.Weapon ?
                    label :
                    GetEquipLabel(EquipmentSlotType.Weapon,
                        heroSaveData.EquipTransmogDict[EquipmentSlotType.Weapon]);
                var isDualCrossbow = HasOffhandCrossbow(offhandSlot);
                // With a single crossbow, wuqiL gets "Normal" and wuqiR shows the weapon label.
                // With a crossbow in each hand, wuqiL shows the weapon label and wuqiR the offhand
                // label.
                var offhandFinalLabel = !isDualCrossbow
                    ? "Normal"
                    : slotType == EquipmentSlotType.Offhand
                        ? label
                        : GetEquipLabel(EquipmentSlotType.Offhand,
                            heroSaveData.EquipTransmogDict[EquipmentSlotType.Offhand]);
                RightHandWeaponResolver.SetCategoryAndLabel("wuqiL",
                    isDualCrossbow ? weaponFinalLabel : "Normal");
                LeftHandWeaponResolver.SetCategoryAndLabel("wuqiR",
                    isDualCrossbow ? offhandFinalLabel : weaponFinalLabel);
                return;
            }

            // A giant crossbow in the weapon slot forces the offhand sprite to "Normal", whatever
            // the offhand slot holds.
            if (slotType == EquipmentSlotType.Offhand && weaponSlot.IsAvaliable &&
                weaponSlot.Item is Equipment weapon2 &&
                weapon2.EquipmentType == EquipmentType.Weapon_GiantCrossbow)
            {
                label = "Normal";
            }
        }

        var slot = GetHeroSaveData().EquippedInventory.Slots[(int)slotType];

        // An empty or unavailable slot keeps the incoming label, which for an empty slot is the
        // map's default label, since CanTransmog refuses empty hands.
        if (slot.Item == null || slot.IsAvaliable == false)
        {
            if (slotType == EquipmentSlotType.Weapon)
            {
                // Emptying the weapon slot also redraws the offhand, because a bow, staff or
                // crossbow rule may have written the offhand resolver.
                SetResolverLabel(EquipmentSlotType.Offhand,
                    GetEquipLabel(EquipmentSlotType.Offhand,
                        GetHeroSaveData().EquipTransmogDict[EquipmentSlotType.Offhand]));
            }
        }
        else
        {
            // The type test below dereferences this cast, so equipped items are expected to be
            // Equipment.
            var equipment = slot.Item as Equipment;
            var offhandSlot = GetHeroSaveData().EquippedInventory.Slots[(int)EquipmentSlotType.Offhand];
            //如果装备了弓，隐藏副手装备；
            if (equipment.EquipmentType == EquipmentType.Weapon_Bow ||
                (equipment.EquipmentType == EquipmentType.Weapon_Staff &&
                 (offhandSlot.Item == null || offhandSlot.IsAvaliable == false)))
            {
                // The offhand resolvers take the weapon's own label, then this slot's label is
                // replaced. For a bow labelled "B", wuqiR shows "B" and wuqiL gets "Arrow"; for a
                // staff with a free offhand, wuqiR shows the staff and wuqiL gets "Normal".
                var offhandResolvers = _SlotResolverMap[EquipmentSlotType.Offhand].resolvers;
                foreach (var resolver in offhandResolvers)
                {
                    resolver.Invoke(label);
                }

                if (equipment.EquipmentType == EquipmentType.Weapon_Staff)
                {
                    label = "Normal";
                }

                if (equipment.EquipmentType == EquipmentType.Weapon_Bow)
                {
                    label = "Arrow";
                }
            }
        }

        // Generic path: every resolver of the slot receives the final label, including after an
        // empty weapon slot has redrawn the offhand.
        var resolvers = _SlotResolverMap[slotType].resolvers;
        foreach (var resolver in resolvers)
        {
            resolver.Invoke(label);
        }
    }

    /// <summary>
    /// Uses the transmog look when CanTransmog allows it, otherwise the equipped item's own label.
    /// </summary>
    public string GetEquipLabel(EquipmentSlotType slotType, EquipTransmogInfo equipTransmogInfo)
    {
        var canTransmog = CanTransmog(slotType, equipTransmogInfo);
        if (!canTransmog)
        {
            return GetSlotItemLabel(slotType);
        }
        else
        {
            return GetTransmogLabel(equipTransmogInfo);
        }
    }

    /// <summary>
    /// Rules out, in order: accessory slots, slots missing from EquipTransmogDict, ItemID -1, and,
    /// for either hand, an empty slot or a transmog item whose EquipmentType differs from the
    /// equipped one.
    /// </summary>
    public bool CanTransmog(EquipmentSlotType slotType, EquipTransmogInfo equipTransmogInfo)
    {
        //饰品类不是用MapDict设置的，所以要提前返回
        if (slotType == EquipmentSlotType.Ring || slotType == EquipmentSlotType.Trinket ||
            slotType == EquipmentSlotType.Necklace || slotType == EquipmentSlotType.Belt)
        {
            return false;
        }

        var heroSaveData = GetHeroSaveData();

        if (!heroSaveData.EquipTransmogDict.ContainsKey(slotType))
        {
            return false;
        }

        // ItemID -1 always falls back to the equipped item's label.
        if (equipTransmogInfo.ItemID == -1)
        {
            return false;
        }

        var slot = heroSaveData.EquippedInventory.Slots[(int)slotType];

        if (slotType == EquipmentSlotType.Weapon || slotType == EquipmentSlotType.Offhand)
        {
            if (slot.Item == null || slot.IsAvaliable == false)
            {
                return false;
            }

            // ItemID -2 skips the type check and yields "Normal" in GetTransmogLabel. Any other ID
            // must resolve to an EquipmentConfigSO of the same type, so a bow cannot show a
            // staff's sprite.
            if (equipTransmogInfo.ItemID != -2 && (slot.Item as Equipment)!.EquipmentType !=
                (_ItemManageSystem.GetItemConfig(equipTransmogInfo.ItemID) as EquipmentConfigSO).EquipmentType)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Label from the equipped item alone, ignoring transmog; empty or unavailable slots use
    /// defaultLabel, so slotType must then be a key of _SlotResolverMap.
    /// </summary>
    public string GetSlotItemLabel(EquipmentSlotType slotType)
    {
        string label;
        var slot = GetHeroSaveData().EquippedInventory.Slots[(int)slotType];
        if (slot.Item == null || slot.IsAvaliable == false)
        {
            label = _SlotResolverMap[slotType].defaultLabel;
        }
        else
        {
            var equipment = slot.Item as Equipment;
            // A tier 4 item named X gives "XEn", a tier 3 item gives "X", and a Legend item gives
            // "X" at any tier.
            bool enhance = equipment.GetTier() > 3;
            if (equipment.Quality == QualityType.Legend) enhance = false;
            label = enhance ? equipment.ItemName + "En" : equipment.ItemName;
        }

        return label;
    }

    /// <summary>
    /// ItemID -2 maps to "Normal"; otherwise the configured item name is used, with "En" appended
    /// when the entry is marked enhanced. Callers reach this only after CanTransmog, which excludes
    /// ItemID -1.
    /// </summary>
    public string GetTransmogLabel(EquipTransmogInfo equipTransmogInfo)
    {
        if (equipTransmogInfo.ItemID == -2)
        {
            return "Normal";
        }

        var label = _ItemManageSystem.GetItemConfig(equipTransmogInfo.ItemID).ItemName;
        if (equipTransmogInfo.IsEnhance == false) return label;
        else return label + "En";
    }

    #region 发型眼睛

    /// <summary>
    /// Repairs PlayerPartDict in the save data in place, creating it or adding missing keys with
    /// index 0, so later reads cannot miss. The label is the part name plus its index; for example,
    /// Hair with index 2 gives "Hair2".
    /// </summary>
    public void SetResolverLabel(PlayerPartType partType)
    {
        var heroSaveData = GetHeroSaveData();
        if (heroSaveData.PlayerPartDict == null)
        {
            heroSaveData.PlayerPartDict = new Dictionary<PlayerPartType, int>()
            {
                [PlayerPartType.Hair] = 0,
                [PlayerPartType.Eye] = 0,
                [PlayerPartType.HairColor] = 0
            };
        }

        if (!heroSaveData.PlayerPartDict.ContainsKey(PlayerPartType.Hair))
        {
            heroSaveData.PlayerPartDict[PlayerPartType.Hair] = 0;
        }

        if (!heroSaveData.PlayerPartDict.ContainsKey(PlayerPartType.Eye))
        {
            heroSaveData.PlayerPartDict[PlayerPartType.Eye] = 0;
        }

        if (!heroSaveData.PlayerPartDict.ContainsKey(PlayerPartType.HairColor))
        {
            heroSaveData.PlayerPartDict[PlayerPartType.HairColor] = 0;
        }

        var resolvers = _PartResolverMap[partType].resolvers;

        string label = partType.ToString() + heroSaveData.PlayerPartDict[partType];

        foreach (var resolver in resolvers)
        {
            resolver.Invoke(label);
        }
    }

    /// <summary>
    /// Applies an explicit label without reading or repairing save data; partType must be Hair or
    /// Eye.
    /// </summary>
    public void SetResolverLabel(PlayerPartType partType, string label)
    {
        var resolvers = _PartResolverMap[partType].resolvers;
        foreach (var resolver in resolvers)
        {
            resolver.Invoke(label);
        }
    }

    /// <summary>
    /// 前发和后发要设置相同颜色
    /// </summary>
    /// <param name="colorIdx"></param>
    public void SetHairColor(int colorIdx)
    {
        // An index outside HairColors throws IndexOutOfRangeException before any renderer is
        // changed.
        FrontHairResolver.GetComponent<SpriteRenderer>().color = HairColors[colorIdx];
        BackHairResolver.GetComponent<SpriteRenderer>().color = HairColors[colorIdx];
        MeimaoRenderer.color = HairColors[colorIdx];
    }

    #endregion 发型眼睛

    /// <summary>
    /// Outside the default game state the hero comes from HeroSaveQuery. In the default state it is
    /// taken from the saved hero list at HeroSaveSlotIdx, so that index must be valid there.
    /// </summary>
    public HeroSaveData GetHeroSaveData()
    {
        if (GameCore.GameState.Value != default(GameStates))
        {
            return this.SendQuery(new HeroSaveQuery());
        }
        else
        {
            return this.GetModel<GameCoreModel>().GameSaveData.HeroSaveDatas[HeroSaveSlotIdx];
        }
    }

    /// <summary>
    /// Chooses one Animator layer. Crossbow, bow and spear types are settled first, and the
    /// remaining types depend on whether an offhand is equipped; with no weapon, every layer stays
    /// at weight 0. For example, a hammer with a free offhand selects TwoHand, and the same hammer
    /// with an Offhand_Magic item selects Wand.
    /// </summary>
    public void SetWeaponType()
    {
        var heroSaveData = GetHeroSaveData();
        var weaponSlot = heroSaveData.EquippedInventory.Slots[(int)EquipmentSlotType.Weapon];
        var offhandSlot = heroSaveData.EquippedInventory.Slots[(int)EquipmentSlotType.Offhand];

        if (weaponSlot.Item == null || weaponSlot.IsAvaliable == false)
        {
            for (int i = 0; i < PlayerAnimator.layerCount; i++)
            {
                PlayerAnimator.SetLayerWeight(i, 0);
            }

            return;
        }

        var weapon = weaponSlot.Item as Equipment;
        if (weapon.EquipmentType == EquipmentType.Weapon_Spear)
        {
            SwitchWeaponLayer(WeaponWearType.Spear);
            return;
        }
        else if (weapon.EquipmentType == EquipmentType.Weapon_Stick)
        {
            // Stick shares the Spear layer.
            SwitchWeaponLayer(WeaponWearType.Spear);
            return;
        }
        else if (weapon.EquipmentType == EquipmentType.Weapon_GiantCrossbow)
        {
            SwitchWeaponLayer(WeaponWearType.GiantCrossbow);
            return;
        }
        else if (weapon.EquipmentType == EquipmentType.Weapon_Crossbow)
        {
            //判断是否装备了副手弩
            SwitchWeaponLayer(HasOffhandCrossbow(offhandSlot) ? WeaponWearType.DualCrossbow : WeaponWearType.Crossbow);
            return;
        }
        else if (weapon.EquipmentType == EquipmentType.Weapon_Bow)
        {
            SwitchWeaponLayer(WeaponWearType.Bow);
            return;
        }


        //下面是副手为空
        if (offhandSlot.Item == null || offhandSlot.IsAvaliable == false)
        {
            // Two-handed and caster layers apply only with a free offhand; any other weapon type
            // falls to OneHand.
            if (weapon.EquipmentType == EquipmentType.Weapon_GiantSword ||
                weapon.EquipmentType == EquipmentType.Weapon_Hammer)
            {
                SwitchWeaponLayer(WeaponWearType.TwoHand);
                return;
            }
            else if (weapon.EquipmentType == EquipmentType.Weapon_Staff)
            {
                SwitchWeaponLayer(WeaponWearType.Staff);
                return;
            }
            else if (weapon.EquipmentType == EquipmentType.Weapon_Wand)
            {
                SwitchWeaponLayer(WeaponWearType.Wand);
                return;
            }
            else
            {
                SwitchWeaponLayer(WeaponWearType.OneHand);
                return;
            }
        }

        //副手不为空的情况下
        var offhandWeapon = offhandSlot.Item as Equipment;
        //副手是武技武器
        if ((int)offhandWeapon.EquipmentType <= (int)EquipmentType.Weapon_Hammer)
        {
            // Relies on the EquipmentType declaration order: any offhand type whose value is at or
            // below Weapon_Hammer counts as a weapon and selects DuelWear. An Offhand_Magic item
            // selects Wand, and anything else selects OneHand.
            SwitchWeaponLayer(WeaponWearType.DuelWear);
            return;
        }
        //副手是魔杖
        else if (offhandWeapon.EquipmentType == EquipmentType.Offhand_Magic)
        {
            SwitchWeaponLayer(WeaponWearType.Wand);
            return;
        }
        else
        {
            SwitchWeaponLayer(WeaponWearType.OneHand);
        }
    }

    /// <summary>
    /// Needs both IsAvaliable and a crossbow Equipment; an empty slot fails the type pattern and
    /// returns false.
    /// </summary>
    private static bool HasOffhandCrossbow(InventorySlot offhandSlot)
    {
        return offhandSlot.IsAvaliable && offhandSlot.Item is Equipment offhand &&
               offhand.EquipmentType == EquipmentType.Weapon_Crossbow;
    }

    /// <summary>
    /// Zeroes every layer, base layer 0 included, then gives full weight to the layer whose name
    /// equals the enum value's name; DualCrossbow, for example, raises the layer named
    /// "DualCrossbow". If no layer has that name, all weights stay 0.
    /// </summary>
    public void SwitchWeaponLayer(WeaponWearType weaponWearType)
    {
        for (int i = 0; i < PlayerAnimator.layerCount; i++)
        {
            PlayerAnimator.SetLayerWeight(i, 0);
        }

        int layerIndex = PlayerAnimator.GetLayerIndex(weaponWearType.ToString());
        if (layerIndex != -1)
        {
            PlayerAnimator.SetLayerWeight(layerIndex, 1f);
        }
    }
}
