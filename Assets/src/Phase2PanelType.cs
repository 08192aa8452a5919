/// <summary>
/// The phase 2 panel a crane control belongs to: the build menu or the upgrade menu.
/// </summary>
public enum Phase2PanelType
{
    Build,
    Upgrade
}
