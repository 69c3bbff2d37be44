/// <summary> Events sent by the data layer's commands. </summary>
public struct QuestTrackModifyEvent
{
    public int QuestIndex;
    /// <summary>
    /// Each event here is a struct whose constructor only copies its arguments into public fields;
    /// handlers receive copies, so changing a field in one handler does not affect another.
    /// </summary>
    public QuestTrackModifyEvent(int questIndex) { QuestIndex = questIndex; }
}

public struct GuildEntryUnlockEvent
{
    public GuildEntryUnlockType Type;
    public GuildEntryUnlockEvent(GuildEntryUnlockType type) { Type = type; }
}

public struct LevelUpEvent
{
    public DeployUnitType DeployUnitType;
    public LevelUpEvent(DeployUnitType deployUnitType) { DeployUnitType = deployUnitType; }
}

/// <summary>
/// Carries the ticket object itself rather than an id.
/// </summary>
public struct MassarceTicketModifyEvent
{
    public MassarceTicket MassarceTicket;
    public MassarceTicketModifyEvent(MassarceTicket massarceTicket) { MassarceTicket = massarceTicket; }
}

public struct ChapterModifyEvent
{
    /// <summary>
    /// Chapter and stage are sent as separate events, each holding one int.
    /// </summary>
    public int Chapter;
    public ChapterModifyEvent(int chapter) { Chapter = chapter; }
}

public struct StageModifyEvent
{
    public int Stage;
    public StageModifyEvent(int stage) { Stage = stage; }
}

public struct SecretRealmStoneSelectedEvent
{
    public SharedCurrencyType SecretRealmStoneType;
    public SecretRealmStoneSelectedEvent(SharedCurrencyType secretRealmStoneType) { SecretRealmStoneType = secretRealmStoneType; }
}

/// <summary>
/// SlotIdx alone does not say which inventory holds the slot; InventoryType completes it.
/// </summary>
public struct CraftItemModifyEvent
{
    public int SlotIdx;
    public CraftItemType CraftItemType;
    public InventoryType InventoryType;
    public CraftItemModifyEvent(int slotIdx, CraftItemType craftItemType, InventoryType inventoryType)
    {
        SlotIdx = slotIdx;
        CraftItemType = craftItemType;
        InventoryType = inventoryType;
    }
}

/// <summary>
/// Carries no data; receivers must read the stats themselves.
/// </summary>
public struct PlayerStatsModifyEvent
{
}
