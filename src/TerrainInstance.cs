/// <summary>
/// A terrain laid on a field slot. It triggers every TriggerInterval seconds of its TerrainView
/// and ends after its Duration.
/// </summary>
public class TerrainInstance
{
    public BattlePosition TerrainPosition;
    public SkillConfigSO TerrianConfig;
    public SkillInstance Skillinstance;
    public bool IsEndTriggerEffect;
    private float _duration;
    private readonly float _interval;
    private float _lifeTime;
    /// <summary>
    /// Counts from 0 toward _interval, separately from _lifeTime, which counts toward _duration.
    /// </summary>
    private float _cycleTimer;

    public TerrainInstance(BattlePosition position, SkillConfigSO config, TerrainView terrainView, SkillInstance skillInstance)
    {
        TerrainPosition = position;
        TerrianConfig = config;
        Skillinstance = skillInstance;
        IsEndTriggerEffect = terrainView.IsEndTriggerEffect;
        _duration = terrainView.Duration;
        _interval = terrainView.TriggerInterval;
    }

    public void MultiplyDuration(float multiplier)
    {
        // Scales the whole duration, and the time already lived still counts. Example: duration 4
        // with 3 seconds lived, times 0.5, gives 2, so the terrain ends on the next update.
        _duration *= multiplier;
    }

    public void UpdateDuration(float deltaTime, out bool cycleTriggered, out bool durationEnded)
    {
        _lifeTime += deltaTime;
        _cycleTimer += deltaTime;
        cycleTriggered = false;
        if (_interval > 0 && _cycleTimer >= _interval)
        {
            // Subtracting instead of resetting carries the overshoot forward. With interval 1 and
            // 0.6-second steps, the timer triggers at lifetimes 1.2 and 2.4. A single long step
            // still triggers only once.
            _cycleTimer -= _interval;
            cycleTriggered = true;
        }
        // Once true, this stays true on every later call.
        durationEnded = _lifeTime >= _duration;
    }

    public void EndTerrain()
    {
        // Takes effect on the next UpdateDuration, which reports the end; that same call can still
        // report a cycle trigger.
        _lifeTime = _duration;
    }
}
