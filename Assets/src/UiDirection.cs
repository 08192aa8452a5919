/// <summary>
/// Which way a setup list is stepped through: Left to the previous entry, Right to the next.
/// </summary>
public enum UiDirection
{
    Left,
    Right
}
