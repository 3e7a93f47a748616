using UnityEngine;

/// <summary>
/// Arranges UIWidgets alongside or ontop of each other in a horizontal or veric order.
/// 
/// This obviously only works as intented for top- or left- pivoting widgets. 
/// </summary>
public class RelativeLayout : MonoBehaviour
{  
    public UIWidget[] widgets;
    public enum Arrange
    {
        Horizontal,
        Vertical,
    }
    /// <summary>
    /// This is easier to explain with pictures, just trust me here.. ok?
    /// horizontal = left or right
    /// vertical = top or bottom
    /// if invert is set, the outcome will be "flipped"
    /// </summary>
    public Arrange mode;
    public bool invert = false;
    public float spacing = 10;

    private bool update = false;

    /// <summary>
    /// Layout is deferred to the next Update so it runs once per enable.
    /// </summary>
    void OnEnable() { update = true; }

    void Update()
    {
        if (update)
        {
            update = false;
            DoLayout();
        }
    }

    public void DoLayout()
    {
        if(widgets != null && widgets.Length > 0)
        {
            // The first widget stays put and is the starting point for the rest.
            Vector2 position = (Vector2)widgets[0].cachedTransform.localPosition;
            for (int i = 1; i < widgets.Length; i++)
            {
                UIWidget previous = widgets[i - 1];
                Transform ptransform = previous.transform;
                Vector2 pNormalizedSize = previous.relativeSize;
                Vector2 pscale = ptransform.localScale;
                pscale.x *= pNormalizedSize.x; pscale.y *= pNormalizedSize.y;
                Vector2 offset = previous.pivotOffset;
                // Step uses the previous widget's pivot offset times its size, or its full width when
                // laying out left to right, e.g. width 80 with spacing 10 moves the next widget by 90.
                float x = offset.x * pscale.x;
                float y = offset.y * pscale.y;

                if(mode == Arrange.Horizontal)
                {
                    if (invert)
                    {
                        position.x += x - spacing;
                    }
                    else
                    {
                        position.x += pscale.x + spacing;
                    }

                    
                }
                else
                {
                    if(invert)
                    {
                        position.y += y + spacing;
                    }
                    else
                    {
                        position.y += y - spacing;
                    }
                }

                // Position is a Vector2, so assigning it resets the widget's local z to 0.
                widgets[i].transform.localPosition = position;
                // Tells NGUI the widget moved so it gets redrawn.
                widgets[i].MarkAsChanged();
            }
        }
    }
}
