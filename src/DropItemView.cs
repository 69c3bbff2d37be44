using DG.Tweening;
using QFramework;
using UnityEngine;

/// <summary>
/// A dropped item lying on the field. Once its drop arc is over it can be picked up, by a click or
/// automatically, and the item goes into the inventory; while the bag has no room it stays on the field.
/// </summary>
public class DropItemView : MonoBehaviour, IController
{
    public SpriteRenderer ItemSpriteRenderer;
    public GameObject ItemEffect;

    [HideInInspector] public Transform PlayerTransform;
    [HideInInspector] public Item ItemInstance;
    [HideInInspector] public bool IsDropComplete;
    public Sequence DropSeqence;

    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }

    public void GenerateItemEffect()
    {
        ItemEffect.SetActive(true);
    }

    public void AutoPickUpItem()
    {
        if (!this.GetSystem<ItemManageSystem>().AddItem(ItemInstance, 1, InventoryType.Inventory)) return;
        DropSeqence.Kill();
        Destroy(gameObject);
    }

    private void OnMouseDown()
    {
        if (IsDropComplete) AutoPickUpItem();
    }
}
