using UnityEngine;

/// <summary>
/// The icon of one abyss effect. BattleManager shows slot i while AbyssEffectType i is active.
/// </summary>
public class AbyssEffectSlotView : MonoBehaviour
{
}
