using QFramework;

/// <summary>
/// The effect object of a terrain lying on a field slot. Each time the terrain triggers, its
/// effects are cast on the unit standing there; when it ends, the object goes back to the pool.
/// </summary>
public class TerrainView : SkillEffectView
{
    public float Duration;
    public float TriggerInterval;
    public bool IsEndTriggerEffect;

    private TerrainInstance _TerrainInstance;

    private void Start()
    {
        this.RegisterEvent<TerrainTriggerEvent>(e =>
        {
            if (e.TerrainIns != _TerrainInstance) return;
            var unit = _TargetDisplay.GetUnitInstance();
            if (unit == null || !unit.IsAlive) return;
            CastSkillOnTarget(_TargetDisplay, _TargetDisplay.UnitTransform, 0, 0);
        }).UnRegisterWhenGameObjectDestroyed(gameObject);

        this.RegisterEvent<TerrainEndEvent>(e =>
        {
            if (e.TerrainIns == _TerrainInstance) EffectFinished();
        }).UnRegisterWhenGameObjectDestroyed(gameObject);
    }

    public void InitTerrain(BattleUnitDisplay terrainDisplay, TerrainInstance terrainInstance)
    {
        _TargetDisplay = terrainDisplay;
        _TerrainInstance = terrainInstance;
        SkillInstance = terrainInstance.Skillinstance;
    }

    public void SetCaster(BattleUnit caster)
    {
        _Caster = caster;
    }
}
