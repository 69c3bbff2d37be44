/*
 * A single-instance panel with one toggle per gem level, shown while a support gem slot is being
 * filled and cleared when it hides.
 */
using UnityEngine;
using UnityEngine.UI;

public class SupportGemView : MonoBehaviour
{
    public Toggle[] SupportGemToggles;

    public static SupportGemView Instance { get; private set; }
    /// <summary>
    /// The first instance registers itself and starts hidden; any later duplicate is destroyed.
    /// </summary>
    private void Awake()
    {
        if (Instance != null)
        {
            Destroy(gameObject);
            gameObject.SetActive(false);
            return;
        }
        Instance = this;
        gameObject.SetActive(false);
    }

    public void ShowPickView()
    {
        ExtraPanelManager.Instance.HideAllSkillPickViews();
        gameObject.SetActive(true);
        // The toggle index is GemLevel - 1, so level 1 selects the first toggle, and the level
        // must lie between 1 and the toggle count.
        SupportGemToggles[DragDisplay.instance.MouseData.SupportGemToPick.GemLevel - 1].isOn = true;
    }

    public void HidePickView()
    {
        // Clears all of the mouse picking state before hiding the panel.
        DragDisplay.instance.MouseData.InventorySlotViewMouseOver = null;
        DragDisplay.instance.MouseData.SupportGemToPick = null;
        DragDisplay.instance.MouseData.IsPickingSkill = false;
        gameObject.SetActive(false);
    }

    public void OnDestroy()
    {
        if (Instance == this) Instance = null;
    }
}
