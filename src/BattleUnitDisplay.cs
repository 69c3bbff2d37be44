using QFramework;
using UnityEngine;

/// <summary>
/// One field slot of the battle screen (player, enemy or dummy). It holds the unit object spawned
/// into the slot, plays the unit's attack, cast and death for the battle's events, fires the cast
/// when the animation reaches it, shows the unit's HP, MP and shield, and takes the clicks on the slot.
/// </summary>
public class BattleUnitDisplay : MonoBehaviour, IController
{
    public BattlePosition BattlePosition;
    public Transform UnitTransform;
    public UnitBuffsManager UnitBuffsManager;
    public ResourceBar HpBar;
    public ResourceBar MpBar;
    public ResourceBar ShieldBar;

    public UnitAnimController UnitAnimCtr { get; set; }

    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }

    private void Awake()
    {
        this.RegisterEvent<UnitCastSequenceEvent>(e =>
        {
            if (e.Caster != GetUnitInstance() || UnitAnimCtr == null) return;
            if (e.SkillInstance.SkillType == SkillType.ActiveSkill)
            {
                UnitAnimCtr.PlaySkillAnimation();
            }
            else
            {
                UnitAnimCtr.PlayNormalAttackAnimation();
            }

            // The skill goes off once the unit's attack or cast delay has passed.
            StartCoroutine(UnitAnimCtr.RegisterCastSequence(e.DelayTime,
                () => { this.GetSystem<BattleManageSystem>().CastSkill(e.Caster, e.Target, e.SkillInstance); }));
        }).UnRegisterWhenGameObjectDestroyed(gameObject);

        this.RegisterEvent<BattleUnitResourceModifyEvent>(e =>
        {
            if (e.BattleUnit == GetUnitInstance()) UpdateUnitDisplay();
        }).UnRegisterWhenGameObjectDestroyed(gameObject);

        this.RegisterEvent<BattleUnitDieEvent>(e =>
        {
            if (e.BattleUnit.BattlePosition != BattlePosition || UnitAnimCtr == null) return;
            UnitAnimCtr.PlayDieAnimation();
            UpdateUnitDisplay();
        }).UnRegisterWhenGameObjectDestroyed(gameObject);

        this.RegisterEvent<RemoveBattleUnitEvent>(e =>
        {
            if (e.BattleUnit.BattlePosition != BattlePosition || UnitAnimCtr == null) return;
            UnitAnimCtr.PlayFadeOutAnimation();
            UnitAnimCtr = null;
            UpdateUnitDisplay();
        }).UnRegisterWhenGameObjectDestroyed(gameObject);
    }

    /// <summary>
    /// Puts the spawned unit's prefab into the slot. The hero's prefab is put in by BattleManager
    /// before this is called.
    /// </summary>
    public void Init()
    {
        var battleManageSystem = this.GetSystem<BattleManageSystem>();
        var unit = GetUnitInstance();
        if (BattlePosition != battleManageSystem.GetPlayerUnit().BattlePosition)
        {
            var unitObject = Instantiate(battleManageSystem.GetUnitConfig(unit.UnitId).UnitPrefab, UnitTransform);
            UnitAnimCtr = unitObject.GetComponent<UnitAnimController>();
        }

        UnitAnimCtr.BattlePosition = BattlePosition;
        UnitBuffsManager.Parent = this;
        UpdateUnitDisplay();
    }

    public void Revive()
    {
        UnitAnimCtr.Revive();
        UpdateUnitDisplay();
    }

    public BattleUnit GetUnitInstance()
    {
        return this.GetSystem<BattleManageSystem>().GetUnitBaseOnBattlePosition(BattlePosition);
    }

    /// <summary>
    /// Bars show each current value against its maximum; they are hidden while the slot has no live unit.
    /// </summary>
    public void UpdateUnitDisplay()
    {
        var unit = GetUnitInstance();
        var isShown = unit != null && unit.IsAlive;
        HpBar.gameObject.SetActive(isShown);
        MpBar.gameObject.SetActive(isShown);
        ShieldBar.gameObject.SetActive(isShown);
        if (!isShown) return;

        HpBar.SetValue(unit.CurHp, unit.UnitStats.MaxHP);
        MpBar.SetValue(unit.CurMp, unit.UnitStats.MaxMP);
        ShieldBar.SetValue(unit.CurShield, unit.UnitStats.MaxShield);
    }

    // A click on the slot's collider: the click skill at an enemy, or a click on the hero's side.
    private void OnMouseDown()
    {
        var unit = GetUnitInstance();
        if (unit != null) this.SendCommand(new ClickAttackCommand(unit));
    }
}
