using QFramework;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One field slot of the battle screen (player, enemy or dummy). It holds the unit object spawned
/// into the slot, plays the unit's attack, cast and death for the battle's events, fires the cast
/// when the animation reaches it, and shows the unit's HP, MP and shield.
/// </summary>
public class BattleUnitDisplay : MonoBehaviour, IController
{
    public BattlePosition BattlePosition;
    public Transform UnitTransform;
    public UnitBuffsManager UnitBuffsManager;
    public Slider HpBar;
    public Slider MpBar;
    public Slider ShieldBar;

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
    /// Bars show the current share of each maximum; they are hidden while the slot has no live unit.
    /// </summary>
    public void UpdateUnitDisplay()
    {
        var unit = GetUnitInstance();
        var isShown = unit != null && unit.IsAlive;
        HpBar.gameObject.SetActive(isShown);
        MpBar.gameObject.SetActive(isShown);
        ShieldBar.gameObject.SetActive(isShown);
        if (!isShown) return;

        HpBar.value = GetRatio(unit.CurHp, unit.UnitStats.MaxHP);
        MpBar.value = GetRatio(unit.CurMp, unit.UnitStats.MaxMP);
        ShieldBar.value = GetRatio(unit.CurShield, unit.UnitStats.MaxShield);
    }

    private static float GetRatio(SuperNumber current, SuperNumber maximum)
    {
        return maximum > 0 ? (current / maximum).ToFloat() : 0;
    }
}
