/*
 * Shows the current character's running-challenge count on a child label, hiding all direct
 * children when the count is zero.
 */
using UnityEngine;

public class ArenaPendindEventsCounter : MonoBehaviour {
  public void RefreshNote() {
    int count = Singleton<ChallengeManager>.Instance.GetNumRunningChallenge(CharacterManager.CurrentCharacter());
    bool show = count > 0;
    Show(show);
    // A zero count leaves the old text on the hidden label.
    if (show)
      GetComponentInChildren<UILabel>().text = count.ToString();
  }

  public void Show(bool activate) {
    int count = transform.childCount;
    // Only direct children are toggled; deeper objects follow their parent's active state.
    for(int i = 0; i < count; ++i) 
      transform.GetChild(i).gameObject.SetActive(activate);
  }
}
