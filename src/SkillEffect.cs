/*
 * The base class for skill effects. It ties them to GameCore.Interface, so that QFramework's
 * GetSystem and GetModel calls resolve there. Subclasses can report direct damage, which defaults
 * to false.
 */
using QFramework;

[System.Serializable]
public abstract class SkillEffect : IController
{
    public abstract void CastSkill(BattleUnit caster, BattleUnitDisplay targetDisplay, SkillInstance skillInstance, int penetrateCnt = 0, int bounceCnt = 0);

    public virtual bool DealsDirectDamage => false;

    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }
}
