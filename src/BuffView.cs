using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One buff icon slot under a unit; inactive when free.
/// </summary>
public class BuffView : MonoBehaviour
{
    public int BuffId;
    public Image BuffIcon;
}
