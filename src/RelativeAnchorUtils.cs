using UnityEngine;

[System.Serializable]    
public struct Anchoring
{
    public Vector3 l;
    public Vector3 r;
    public Vector3 t;
    public Vector3 b;
}

public static class RelativeAnchorUtils
{
    /*******************************************************
     *                       ANCHORS
     *               hor           hor           ver              ver
     * | ----------- w ------------ | --- spacing -- | --------- neighbour
     * p1----------- w -------------p2-------------- ps        ne
     * al-ar t       al-ar b       al-ar l / r       al-ar l / r
     * 
     * al = local l. portion of any anchor! l, r, t or b
     *       ar = local r portion of any anchor
     ********************************************************/


    public static Anchoring RecomputeRelativeAnchoring(UIWidget w, Transform l, Transform r, Transform t, Transform b)
    {
        //startingValues
        Transform ourTransform = w.cachedTransform;
        Transform parent = ourTransform.parent;
        Vector3 pos = w.cachedTransform.localPosition;
        Vector3 scale = w.transform.localScale;
        // Effective size is local scale times relativeSize, e.g. scale 2 with relativeSize 50
        // gives a width of 100.
        scale.x *= w.relativeSize.x; scale.y *= w.relativeSize.y;

        Anchoring an;
        Vector3 p1 = new Vector3(pos.x - scale.x / 2, pos.y, pos.z);
        Vector3 p2 = new Vector3(pos.x + scale.x / 2, pos.y, pos.z);
        Vector3 t1 = new Vector3(pos.x, pos.y + scale.y / 2, pos.z);
        Vector3 p3 = new Vector3(pos.x, pos.y - scale.y / 2, pos.z);

        if(l != null)
        {
            // Edge points are in the parent's local space, so they go through world space to reach
            // the anchor's space.
            Vector3 lPos = parent.TransformPoint(p1);
            an.l = l.InverseTransformPoint(lPos);
        }
        else
        {
            an.l = Vector3.zero;
        }

        if(r != null)
        {
            Vector3 rPos = parent.TransformPoint(p2);
            an.r = r.InverseTransformPoint(rPos);
        }
        else
        {
            an.r = Vector3.zero;
        }

        if (t != null)
        {
            Vector3 tPos = parent.TransformPoint(t1);
            an.t = t.InverseTransformPoint(tPos);
        }
        else
        {
            an.t = Vector3.zero;
        }

        if (b != null)
        {
            Vector3 bPos = parent.TransformPoint(p3);
            an.b = b.InverseTransformPoint(bPos);
        }
        else
        {
            an.b = Vector3.zero;
        }

        return an;
    }

    //UPDATE SIZE

    public static void UpdateSize(UIWidget w, Transform l, Transform r, Transform t, Transform b, Anchoring an)
    {
        Vector3 w_pos = w.cachedTransform.localPosition;
        Transform parent = w.cachedTransform.parent;
        Vector3 scale = w.transform.localScale;
        scale.x *= w.relativeSize.x; scale.y *= w.relativeSize.y;

        Vector3 p1 = w_pos;
        Vector3 p2 = w_pos;
        Vector3 t1 = w_pos;
        Vector3 p3 = w_pos;

        if (l != null)
        {
            p1 = l.TransformPoint(an.l);
            p1 = parent.InverseTransformPoint(p1);
        }
        else //this let's us anchor things not directly to the right of anything else
        {
            p1.x -= scale.x / 2;
        }

        if (r != null)
        {
            p2 = r.TransformPoint(an.r);
            p2 = parent.InverseTransformPoint(p2);
        }
        else
        {
            p2.x += scale.x / 2;
        }

        if (t != null)
        {
            t1 = t.TransformPoint(an.t);
            t1 = parent.InverseTransformPoint(t1);
        }
        else
        {
            t1.y += scale.y / 2;
        }


        if (b != null)
        {
            p3 = b.TransformPoint(an.b);
            p3 = parent.InverseTransformPoint(p3);
        }
        else
        {
            p3.y -= scale.y / 2;
        }

        Vector3 hor = p2 - p1;
        Vector3 ver = t1 - p3;
        // Effective size becomes the full edge distance, e.g. left edge at -40 and right at 60 gives width
        // 100.
        scale.x = hor.x / w.relativeSize.x;
        scale.y = ver.y / w.relativeSize.y;
        // Centre x is taken from the left and right points; centre y from the top and bottom points
        // when either is anchored, else from the left and right points.
        Vector3 newPos = (p2 + p1) / 2;
        w_pos.x = newPos.x; w_pos.y = (t != null || b != null) ? (t1.y + p3.y) / 2 : newPos.y;
        // Writes the edge distance divided by relativeSize into localScale.
        w.cachedTransform.localScale = scale;
        w.cachedTransform.localPosition = w_pos;
    }

}
