/// <summary>
/// A damage effect's requirement on a buff's layers, optionally consuming them.
/// </summary>
[System.Serializable]
public struct BuffCondition
{
    public int BuffID;
    public bool IsCostBuffLayer;
    public LayerType LayerType;
    public int LayerCnt;
}
