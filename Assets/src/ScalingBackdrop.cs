/*
 * Keeps a backdrop covering the screen, or the canvas when it scales with screen size, while
 * preserving the backdrop's native aspect ratio. When the limit exceeds the backdrop, it grows to
 * match. Otherwise, if it is larger than native, it shrinks by however much the limit dropped
 * since the last call. Update runs the horizontal pass and then the vertical pass every frame.
 * Start caches the native size, and until it has run both passes return early.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScalingBackdrop : MonoBehaviour, ILayoutSelfController
{
    private float _nativeWidth;
    private float _nativeHeight;
    /// <summary>
    /// Width divided by height at native size.
    /// </summary>
    private float _ratio;
    private float _lastLimitHeight;
    private float _lastLimitWidth;
    private bool _canvasScalesWithScreenSize;
    
    private RectTransform _canvasTransform;
    private RectTransform _transform;

    public void SetLayoutHorizontal()
    {
        if (_transform == null)
        {
            return;
        }
        var limitWidth = GetLimitWidth();

        // Screen width grew beyond the backdrop
        if(limitWidth > _transform.GetWidth())
        {
            _transform.SetWidth(limitWidth);
            // With a native size of 1920x1080, a limit width of 2560 gives a height of 1440.
            _transform.SetHeight(limitWidth/_ratio);
        }
        else
        {
            // Shrink back towards the native size
            if (_transform.rect.width > _nativeWidth)
            {
                // If the limit went from 2560 to 2400, the width shrinks by 160.
                var difference = Mathf.Abs(_lastLimitWidth - limitWidth);
                _transform.SetWidth(_transform.rect.width - difference);
                _transform.SetHeight(_transform.rect.width/_ratio);
            }
        }
        
        _lastLimitWidth = limitWidth;
    }

    public void SetLayoutVertical()
    {
        if (_transform == null)
        {
            return;
        }
        
        var limitHeight = GetLimitHeight();

        // Screen height grew beyond the backdrop
        if (limitHeight > _transform.GetHeight())  
        {
            _transform.SetHeight(limitHeight);
            _transform.SetWidth(_ratio * limitHeight);
        }
        else
        {
            // Shrink back towards the native size
            if (_transform.rect.height > _nativeHeight)
            {
                var difference = Mathf.Abs(_lastLimitHeight - limitHeight);
                _transform.SetHeight(_transform.rect.height - difference);
                _transform.SetWidth(_ratio * _transform.GetHeight());
            }
        }
        
        _lastLimitHeight = limitHeight;
    }

    private float GetLimitHeight()
    {
        // A canvas that scales with screen size has a rect in reference units, so its size is used
        // instead of the screen's pixel size.
        return _canvasScalesWithScreenSize ? _canvasTransform.rect.height : Screen.height;
    }
    
    private float GetLimitWidth()
    {
        return _canvasScalesWithScreenSize ? _canvasTransform.rect.width : Screen.width;
    }

    private void Start()
    {
        _transform = GetComponent<RectTransform>();
        _nativeWidth = _transform.GetWidth();
        _nativeHeight = _transform.GetHeight();
        _ratio = _nativeWidth / _nativeHeight;

        // A CanvasScaler must exist on this object or a parent, or the next line throws.
        var canvasScaler = GetComponentInParent<CanvasScaler>();
        _canvasScalesWithScreenSize = canvasScaler.uiScaleMode == CanvasScaler.ScaleMode.ScaleWithScreenSize;
        _canvasTransform = canvasScaler.GetComponent<RectTransform>();
        _lastLimitHeight = GetLimitHeight();
    }
    
    private void Update()
    {
        SetLayoutHorizontal();
        SetLayoutVertical();
    }
    
}
