/// <summary>
/// A UI element whose size is set by the spacing controller of its parent.
/// </summary>
public interface IExternallyResizeable
{
    void SetHeightFromParent(float height);
    void SetWidthFromParent(float width);
}
