/// <summary>
/// Kind of a talent node (read by no code here).
/// </summary>
public enum NodeType
{
}
