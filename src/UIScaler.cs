/*
 * Scales this object in proportion to a widget's width: Awake records the starting width and
 * scale, and Update rescales whenever the width changes.
 */
using UnityEngine;

public class UIScaler : MonoBehaviour
{
    public UIWidget _scalingWidget;
    public float _adjust = 0.75f;

    Vector3 _initialScale;
    float _initialWidth;

    float _currentWidth;


    void Awake()
    {
        _currentWidth = _initialWidth = _scalingWidget.width;
        _initialScale = transform.localScale;
    }


    void Update()
    {
        if (_currentWidth != _scalingWidget.width)
        {
            _currentWidth = _scalingWidget.width;
            // For example, a width of 400 at start and 800 now gives 2, so with _adjust 0.75 the
            // scale becomes 1.5 times the initial one; _adjust applies only after the first
            // change.
            float scale = _currentWidth / _initialWidth;

            transform.localScale = _initialScale * scale * _adjust;
        }
    }
}
