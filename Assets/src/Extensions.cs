/*
 * Gives ColorBlock a Copy method that builds a new block field by field, so a caller can change
 * one colour on the copy and assign the whole block back to a Button.
 */
using UnityEngine.UI;

public static class Extensions {
    public static ColorBlock Copy(this ColorBlock block) {
        return new ColorBlock {
            colorMultiplier = block.colorMultiplier,
            disabledColor = block.disabledColor,
            fadeDuration = block.fadeDuration,
            highlightedColor = block.highlightedColor,
            normalColor = block.normalColor,
            pressedColor = block.pressedColor,
            selectedColor = block.selectedColor
        };
    }
}
