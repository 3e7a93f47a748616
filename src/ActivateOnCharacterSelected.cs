/*
 * Condition holds when a current character exists, and, while lockedInTutorial is set, only after
 * the tutorial is completed.
 */
using UnityEngine;

public class ActivateOnCharacterSelected : ButtonActiveCondtion {
  public bool lockedInTutorial = true;
  
  protected override bool Condition() {
    if (lockedInTutorial && !Singleton<PlayerData>.Instance.Tutorial.Completed) {
      return false;
    }
    return (CharacterManager.CurrentCharacter() != null);
  }
}
