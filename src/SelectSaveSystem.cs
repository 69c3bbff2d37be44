using QFramework;

/// <summary> Registered in GameCore; nothing in the game calls into it. </summary>
public class SelectSaveSystem : AbstractSystem
{
    protected override void OnInit()
    {
    }
}
