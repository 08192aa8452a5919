/// <summary>
/// The step of the public works menu the player is in; None when the menu is closed.
/// </summary>
public enum PublicWorksSubMenu
{
    None,
    AddFoundation,
    AddStage,
    RemoveStage
}
