/*
 * Builds a static lookup from each of four public work types to a pair of unselected and selected
 * sprites, taken from the sprite fields set on this component. SetupImageMap must run before
 * ImageMap is read, because the map stays null until the first call fills it; later calls on any
 * instance leave it unchanged.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TransportTypes;
using TransportTypes.GameTypes;

public class PublicWorkImages : MonoBehaviour
{

    public Sprite kronborgUnselected;
    public Sprite kronborgSelected;
    public Sprite cityHallUnselected;
    public Sprite cityHallSelected;
    public Sprite laRotondaUnselected;
    public Sprite laRotondaSelected;
    public Sprite biblioUnselected;
    public Sprite biblioSelected;
    public Sprite FoundationImage;
    public Sprite FoundationDoneImage;
    public Sprite StageImage;
    public Sprite StageDoneImage;

    /// <summary>
    /// Static, so every instance shares one map, filled with the sprites of whichever instance
    /// calls SetupImageMap first.
    /// </summary>
    public static Dictionary<PublicWorkType, PublicWorkImageContainer> ImageMap;


    public void SetupImageMap()
    {
        // Without this guard a second call would hit Dictionary.Add on existing keys, which throws
        // ArgumentException.
        if (ImageMap == null)
        {
            ImageMap = new Dictionary<PublicWorkType, PublicWorkImageContainer>();
            ImageMap.Add(PublicWorkType.Kronborg, new PublicWorkImageContainer(
                kronborgUnselected, kronborgSelected
                ));
            ImageMap.Add(PublicWorkType.CityHall, new PublicWorkImageContainer(
                cityHallUnselected, cityHallSelected
                ));
            ImageMap.Add(PublicWorkType.LaRotonda, new PublicWorkImageContainer(
                laRotondaUnselected, laRotondaSelected
                ));
            ImageMap.Add(PublicWorkType.Biblioteka, new PublicWorkImageContainer(
                biblioUnselected, biblioSelected
                ));
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        
    }

}


public class PublicWorkImageContainer
{
    public Sprite Unselected { get; set; }
    public Sprite Selected { get; set; } 

    public PublicWorkImageContainer(Sprite unselected, Sprite selected)
    {
        this.Unselected = unselected;
        this.Selected = selected;
    }
}
