using UnityEngine;

/// <summary>
/// Size and edge helpers for RectTransform. Sizes are read from rect and written to sizeDelta.
/// SetLeft and SetRight put one edge at the given inset from the same edge of the parent rect and
/// keep the other edge where it is, so SetLeft(0) then SetRight(0) stretches across the parent.
/// </summary>
public static class RectTransformExtensions
{
    public static float GetWidth(this RectTransform rectTransform) => rectTransform.rect.width;

    public static float GetHeight(this RectTransform rectTransform) => rectTransform.rect.height;

    public static void SetWidth(this RectTransform rectTransform, float width) =>
        rectTransform.sizeDelta = new Vector2(width, rectTransform.sizeDelta.y);

    public static void SetHeight(this RectTransform rectTransform, float height) =>
        rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, height);

    public static void SetLeft(this RectTransform rectTransform, float left)
    {
        var right = rectTransform.anchoredPosition.x + rectTransform.rect.width / 2;
        SetEdges(rectTransform, -ParentWidth(rectTransform) / 2 + left, right);
    }

    public static void SetRight(this RectTransform rectTransform, float right)
    {
        var left = rectTransform.anchoredPosition.x - rectTransform.rect.width / 2;
        SetEdges(rectTransform, left, ParentWidth(rectTransform) / 2 - right);
    }

    /// <summary>
    /// Moves the pivot to the given point of the parent's space.
    /// </summary>
    public static void SetPositionOfPivot(this RectTransform rectTransform, Vector2 position) =>
        rectTransform.localPosition = new Vector3(position.x, position.y, rectTransform.localPosition.z);

    private static float ParentWidth(RectTransform rectTransform) =>
        (rectTransform.parent as RectTransform)?.rect.width ?? 0;

    private static void SetEdges(RectTransform rectTransform, float left, float right)
    {
        rectTransform.SetWidth(right - left);
        rectTransform.anchoredPosition = new Vector2((left + right) / 2, rectTransform.anchoredPosition.y);
    }
}
