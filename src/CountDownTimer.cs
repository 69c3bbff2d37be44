using System;

public enum CountDownType
{
    EverySecond,
    SpawnEnemy,
    StageCountDown,
    Plague,
    Thunder,
    InjuredGenEnergy,
    SpreadIgnite,
    InspirePet,
}

/// <summary>
/// Counts LifeTimer up to Duration, reporting (lifeTime, duration) on every tick and calling
/// OnFinish at the end. A continued timer starts over; any other stops there. The delay holds the
/// first count back by that many seconds.
/// </summary>
public class CountDownTimer
{
    public bool IsContinued;
    public float Duration;
    public float LifeTimer;
    public bool IsDestoryed;
    public Action OnFinish;
    private readonly Action<float, float> _onTick;
    private float _delay;
    private bool _isPaused;

    public CountDownTimer(bool isContinued, float duration, Action onFinish, Action<float, float> onTick = null, float delay = 0)
    {
        IsContinued = isContinued;
        Duration = duration;
        OnFinish = onFinish;
        _onTick = onTick;
        _delay = delay;
    }

    public void Pause()
    {
        _isPaused = true;
    }

    public void Start()
    {
        _isPaused = false;
    }

    public void ClearFinishEvents()
    {
        OnFinish = null;
    }

    public void UpdateCountDownTimer(float deltaTime)
    {
        if (_isPaused || IsDestoryed) return;
        if (_delay > 0)
        {
            _delay -= deltaTime;
            return;
        }
        LifeTimer += deltaTime;
        _onTick?.Invoke(Math.Min(LifeTimer, Duration), Duration);
        if (LifeTimer < Duration) return;
        if (IsContinued)
        {
            LifeTimer -= Duration;
        }
        else
        {
            _isPaused = true;
        }
        OnFinish?.Invoke();
    }
}
