using System;

/// <summary> A support gem item; SupportGemID picks the gem config. </summary>
[Serializable]
public class SupportGem : Item
{
    public int SupportGemID;
    public int GemLevel = 1;
}
