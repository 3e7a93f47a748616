/*
 * Polls GameEventsTrigger.NewTrophy every frame and shows or hides the first child sprite and
 * label of a notification bubble, depending on whether a new-trophy id is pending.
 */
using UnityEngine;

public class TrophiesBubble : MonoBehaviour
{
    void UpdateTrophiesCounter(bool hasTrophies)
    {
        if (enabled && gameObject.activeInHierarchy) 
        {
            //show-hide notification bubble
            GetComponentInChildren<UISprite>().enabled = hasTrophies;

            //show-hide trophies counter
            GetComponentInChildren<UILabel>().enabled = hasTrophies;
            if(hasTrophies)
            {
                UITools.SetLabelValue(transform, 1);
            }
        }
    }

    void OnEnable()
    {
    }

    void Start()
    {
    }

    void Update()
    {
        bool hasTrophies = !string.IsNullOrEmpty(GameEventsTrigger.NewTrophy);
        bool currentlyVisible = GetComponentInChildren<UISprite>().enabled;
        // The sprite's enabled flag serves as the visibility state, so the update runs only when
        // that state changes.
        if (hasTrophies != currentlyVisible) 	
        {
            UpdateTrophiesCounter(hasTrophies);
        }
    }
}
