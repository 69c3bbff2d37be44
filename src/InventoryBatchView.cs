using UnityEngine;
using UnityEngine.Localization;

/// <summary>
/// Inventory batch panel; its texts come from the GameInfoTable.
/// </summary>
public class InventoryBatchView : MonoBehaviour
{
    public static string Localize(string key, params object[] arguments)
    {
        return new LocalizedString("GameInfoTable", key).GetLocalizedString(arguments);
    }
}
