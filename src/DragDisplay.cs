using UnityEngine;

/// <summary>
/// Scene singleton holding what the mouse is over and what is being picked.
/// </summary>
public class DragDisplay : MonoBehaviour
{
    public static DragDisplay instance;

    public MouseData MouseData = new MouseData();

    private void Awake()
    {
        instance = this;
    }
}

public class MouseData
{
    public InventorySlotView InventorySlotViewMouseOver;
    public SupportGem SupportGemToPick;
    public SkillStone SkillStoneStoneToPickSkill;
    public bool IsPickingSkill;
}
