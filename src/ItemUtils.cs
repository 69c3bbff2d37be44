using QFramework;

/// <summary> Registered in GameCore; nothing in the game calls into it. </summary>
public class ItemUtils : IUtility
{
}
