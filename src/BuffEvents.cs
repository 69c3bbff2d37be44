/// <summary>
/// Buff 逐帧回调事件：Buff 逐帧 Tick 时发出
/// </summary>
public struct BuffUpdateEvent
{
    public BattleUnit Owner;
    /// <summary>
    /// Copying the struct copies only this reference, so every handler sees the same live instance.
    /// </summary>
    public BuffInstance BuffInstance;

    public BuffUpdateEvent(BattleUnit owner, BuffInstance buffInstance)
    {
        this.Owner = owner;
        this.BuffInstance = buffInstance;
    }
}

/// <summary>
/// 添加 Buff 事件
/// </summary>
public struct ApplyBuffEvent
{
    public BattleUnit Caster;
    public BattleUnit Target;
    /// <summary>
    /// Carries only the id, not an instance; the buff is not yet attached when this is raised, and
    /// BuffAddEvent reports it afterwards.
    /// </summary>
    public int BuffId;

    public ApplyBuffEvent(BattleUnit caster, BattleUnit target, int buffId)
    {
        this.Caster = caster;
        this.Target = target;
        this.BuffId = buffId;
    }
}

/// <summary>
/// 获得 Buff：BUFF 成功添加到 target 身上（在 AddBuff 执行后）
/// </summary>
public struct BuffAddEvent
{
    public BattleUnit Owner;
    public int BuffId;

    public BuffAddEvent(BattleUnit owner, int buffId)
    {
        this.Owner = owner;
        this.BuffId = buffId;
    }
}

/// <summary>
/// 移除 Buff：BUFF 从 target 身上移除后发送
/// </summary>
public struct BuffRemoveEvent
{
    public BattleUnit Owner;
    public int BuffId;

    public BuffRemoveEvent(BattleUnit owner, int buffId)
    {
        this.Owner = owner;
        this.BuffId = buffId;
    }
}
