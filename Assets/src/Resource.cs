/*
 * Shows a map resource as a sprite chosen by its type, with a normal and a used sprite per type
 * set in the inspector. UpdateResource sets the type, shows the normal sprite and hides the object
 * for Nothing. FarmResource swaps to the used sprite and ResetResource swaps back. UnusedSprite
 * gives the normal sprite for a type.
 */
using UnityEngine;

public class Resource : MonoBehaviour
{
    public TransportTypes.GameTypes.ResourceType myResourceType; //stone, wheat, salt, etc
    public const float DefaultChance = .3f;


    public Sprite CattleSprite;
    public Sprite WoolSprite;
    public Sprite StoneSprite;
    public Sprite GoldSprite;
    public Sprite NothingSprite;
    public Sprite IronSprite;
    public Sprite WheatSprite;
    public Sprite TimberSprite;
    public Sprite SaltpetreSprite;

    /// <summary>
    /// Used variants shown by FarmResource, each paired with the normal sprite of the same type
    /// above.
    /// </summary>
    public Sprite CattleSpriteUsed;
    public Sprite WoolSpriteUsed;
    public Sprite StoneSpriteUsed;
    public Sprite GoldSpriteUsed;
    public Sprite NothingSpriteUsed;
    public Sprite IronSpriteUsed;
    public Sprite WheatSpriteUsed;
    public Sprite TimberSpriteUsed;
    public Sprite SaltpetreSpriteUsed;



    // Use this for initialization
    void Start()
    {
        
    }

    /// <summary>
    /// Shows the used sprite for the resource type.
    /// </summary>
    public void FarmResource() {
        SpriteRenderer resourceSprite = gameObject.GetComponent<SpriteRenderer>();

        // A type with no case here leaves the current sprite as it is.
        switch (myResourceType) {
            case TransportTypes.GameTypes.ResourceType.Gold:
                resourceSprite.sprite = GoldSpriteUsed;
                break;
              
            case TransportTypes.GameTypes.ResourceType.Nothing:
                resourceSprite.sprite = NothingSpriteUsed;
                break;

            case TransportTypes.GameTypes.ResourceType.Iron:
                resourceSprite.sprite = IronSpriteUsed;
                break;

            case TransportTypes.GameTypes.ResourceType.Stone:
                resourceSprite.sprite = StoneSpriteUsed;
                break;

            case TransportTypes.GameTypes.ResourceType.Wheat:
                resourceSprite.sprite = WheatSpriteUsed;
                break;

            case TransportTypes.GameTypes.ResourceType.Timber:
                resourceSprite.sprite = TimberSpriteUsed;
                break;

            case TransportTypes.GameTypes.ResourceType.Wool:
                resourceSprite.sprite = WoolSpriteUsed;
                break;
        }
    }

    /// <summary>
    /// Reverses FarmResource by the same lookup UpdateResource uses, without changing the type or
    /// visibility.
    /// </summary>
    public void ResetResource() {
        var resourceSprite = gameObject.GetComponent<SpriteRenderer>();
        // Shows the unused sprite for the current type.
        resourceSprite.sprite = UnusedSprite(myResourceType);
    }

    public Sprite UpdateResource(TransportTypes.GameTypes.ResourceType type)
    {
        if (type == TransportTypes.GameTypes.ResourceType.Nothing)
        {
            // Nothing hides the object, but the type and sprite are still stored, so a later call
            // with another type shows it again.
            this.gameObject.SetActive(false);
        }
        else
        {
            this.gameObject.SetActive(true);
        }

        myResourceType = type;

        SpriteRenderer resourceSprite = gameObject.GetComponent<SpriteRenderer>();
        resourceSprite.sprite = UnusedSprite(type);
        // The result is always null; the sprite is applied to the renderer directly instead.
        return null;
    }

    public Sprite UnusedSprite(TransportTypes.GameTypes.ResourceType type)
    {
        switch (type)
        {
            case TransportTypes.GameTypes.ResourceType.Gold:
            return GoldSprite;

            case TransportTypes.GameTypes.ResourceType.Nothing:
            return NothingSprite;

            case TransportTypes.GameTypes.ResourceType.Iron:
            return IronSprite;

            case TransportTypes.GameTypes.ResourceType.Stone:
            return StoneSprite;

            case TransportTypes.GameTypes.ResourceType.Wheat:
            return WheatSprite;

            case TransportTypes.GameTypes.ResourceType.Timber:
            return TimberSprite;

            case TransportTypes.GameTypes.ResourceType.Wool:
            return WoolSprite;
        }

        // A type with no case returns null, which blanks the renderer's sprite when ResetResource
        // or UpdateResource applies it.
        return null;
    }


    // Update is called once per frame
    void Update()
    {
        
    }
}
