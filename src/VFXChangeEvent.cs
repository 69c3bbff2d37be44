/// <summary>
/// An empty struct with no fields, so only its type carries meaning.
/// </summary>
public struct VFXChangeEvent
{
}
