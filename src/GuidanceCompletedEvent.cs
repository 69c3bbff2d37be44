/// <summary>
/// Sent when a lesson ends; GuidanceView closes the matching lesson and shows a non-null Detail.
/// </summary>
public struct GuidanceCompletedEvent
{
    public GuidanceTopic Topic;
    public string Detail;
}
