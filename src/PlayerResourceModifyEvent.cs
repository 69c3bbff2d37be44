/// <summary>
/// Event payload naming which ResourceType of the player changed.
/// </summary>
public struct PlayerResourceModifyEvent
{
    public ResourceType ResourceType;

    public PlayerResourceModifyEvent(ResourceType resourceType) : this()
    {
        ResourceType = resourceType;
    }
}
