using UnityEngine;

/// <summary> The craft bench panel; its decompose view is a sub-panel shown instead of the crafting hints. </summary>
public class CraftView : MonoBehaviour
{
    public GameObject DecomposeView;
}
