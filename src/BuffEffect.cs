/*
 * Base for buff effects, which reach systems and utilities through GameCore.Interface as their
 * architecture.
 */
using QFramework;
using System;

[Serializable]
public abstract class BuffEffect : IController
{
    public abstract void ApplyEffect(BattleUnit target, BuffInstance buffInstance);

    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }
}
