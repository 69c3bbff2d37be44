/// <summary>
/// Faiths a stat modifier belongs to (read by no code here).
/// </summary>
public enum FaithType
{
}
