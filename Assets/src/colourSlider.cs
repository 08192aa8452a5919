/*
 * Links one colour-channel slider to a player swatch Image and to SetupGame. The channel is the
 * first of red, blue, green whose component in myColour is 1, so (0,0,1) means blue. UpdateSlider
 * copies that channel from a given colour; ReactToSliding writes the slider value into the swatch
 * and the selected player's colour.
 */
using UnityEngine;
using UnityEngine.UI;

public class colourSlider : MonoBehaviour {
    public Color myColour;
    public Image playerImage;
    SetupGame gameSetup;


    /// <summary>
    /// Looks up SetupGame once and reuses it after that.
    /// </summary>
    SetupGame GameSetup() {
        if(gameSetup == null) {
            gameSetup = UnityEngine.Object.FindObjectOfType<SetupGame>();
        }

        return gameSetup;
    }

    public void UpdateSlider(Color colour) {
        float newValue = 0;

        // If no channel matches, the slider is set to 0.
        if(myColour.r == Color.red.r) {
            newValue = colour.r;
        }
        else if(myColour.b == Color.blue.b) {
            newValue = colour.b;
        }
        else if(myColour.g == Color.green.g) {
            newValue = colour.g;
        }

        this.gameObject.GetComponent<Slider>().value = newValue;
    }

    public void ReactToSliding() {
        // new Color(r, g, b) sets alpha to 1, so the swatch's alpha is not carried over.
        Color newColour = new Color(playerImage.color.r, playerImage.color.g, playerImage.color.b);

        float newValue = this.gameObject.GetComponent<Slider>().value;

        if (myColour.r == Color.red.r) {
            newColour = new Color(newValue, playerImage.color.g, playerImage.color.b);
        }
        else if (myColour.b == Color.blue.b) {
            newColour = new Color(playerImage.color.r, playerImage.color.g, newValue);
        }
        else if (myColour.g == Color.green.g) {
            newColour = new Color(playerImage.color.r, newValue, playerImage.color.b);
        }

        playerImage.color = newColour;
        GameSetup().ChangePlayerColour(newColour);
    }

    public void UpdateImage(Color colour) {
        playerImage.color = colour;
    }
}
