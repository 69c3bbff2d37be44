/// <summary>
/// Three event structs with no payload; listeners learn only that the event happened.
/// </summary>
public struct SwitchPlayerSpecEvent
{
}

public struct UnlockPlayerSpecEvent
{
}

public struct ResetSpecTreeEvent
{
}
