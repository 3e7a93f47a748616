/*
 * Keeps the first UIWidget in this object or its children attached to up to four anchor
 * transforms. UpdateAnchors stores each widget edge in its anchor's local space, and Start or
 * UpdateSize turns those stored offsets back into a position and scale. The anchoring must
 * therefore be captured before Start runs.
 */
using UnityEngine;

public class RelativeAnchors : MonoBehaviour
{
    public Transform left;
    public Transform right;
    public Transform top;
    public Transform bottom;

    public Anchoring anchoring;

    void Start()
    {
        UIWidget thisWidget = GetComponentInChildren<UIWidget>();
        RelativeAnchorUtils.UpdateSize(thisWidget, left, right, top, bottom, anchoring);
    }

    public void UpdateAnchors()
    {
        UIWidget thisWidget = GetComponentInChildren<UIWidget>();
        anchoring = RelativeAnchorUtils.RecomputeRelativeAnchoring(thisWidget, left, right, top, bottom);
    }

    public void UpdateSize()
    {
        UIWidget thisWidget = GetComponentInChildren<UIWidget>();
        RelativeAnchorUtils.UpdateSize(thisWidget, left, right, top, bottom, anchoring);
    }
}
