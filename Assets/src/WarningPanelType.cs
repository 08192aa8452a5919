/// <summary>
/// What a WarningPopupPanel is shown for.
/// </summary>
public enum WarningPanelType
{
    PlantResource,
    BuildBuilding,
    PillageResults,
    PublicWork,
    PublicWorkInfo
}
