/*
 * Sets one axis of a GameObject's local scale and keeps the other two.
 */
using UnityEngine;

public static class GameObjectUtils {
    public static void SetScaleX(GameObject go, float scale)
    {
        // localScale returns a copy of the Vector3 struct, so the copy is edited and then assigned
        // back.
        Vector3 newScale = go.transform.localScale;
        newScale.x = scale;
        go.transform.localScale = newScale;
    }

    public static void SetScaleY(GameObject go, float scale)
    {
        Vector3 newScale = go.transform.localScale;
        newScale.y = scale;
        go.transform.localScale = newScale;
    }

    public static void SetScaleZ(GameObject go, float scale)
    {
        Vector3 newScale = go.transform.localScale;
        newScale.z = scale;
        go.transform.localScale = newScale;
    }

}
