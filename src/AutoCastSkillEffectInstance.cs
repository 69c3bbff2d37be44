/// <summary>
/// An active soul skill's energy pool: its GenEnergyType events fill it, and when full the linked
/// AutoCastSkill is cast.
/// </summary>
public class AutoCastSkillEffectInstance
{
    public GenEnergyType GenEnergyType;
    public int MaxEnergy;
    public int EnergyPool;
    public SkillInstance SoulSkill;
    public SkillInstance AutoCastSkill;

    public AutoCastSkillEffectInstance(GenEnergyType genEnergyType, int maxEnergy, SkillInstance soulSkill)
    {
        GenEnergyType = genEnergyType;
        MaxEnergy = maxEnergy;
        SoulSkill = soulSkill;
    }

    /// <summary>
    /// Nothing is gathered while the soul skill cools down. Returns true, emptying the pool, when
    /// the pool is full and the skill can be cast; a full pool otherwise waits.
    /// </summary>
    public bool AddEnergy(int amount, bool canCast)
    {
        if (SoulSkill.CurrentCooldown > 0)
            return false;
        EnergyPool = System.Math.Min(EnergyPool + amount, MaxEnergy);
        if (EnergyPool < MaxEnergy || !canCast)
            return false;
        EnergyPool = 0;
        return true;
    }
}

public struct AutoCastSkillEnergyPoolModifyEvent
{
    public AutoCastSkillEffectInstance AutoCastSkillEffectInstance;

    public AutoCastSkillEnergyPoolModifyEvent(AutoCastSkillEffectInstance instance)
    {
        AutoCastSkillEffectInstance = instance;
    }
}
