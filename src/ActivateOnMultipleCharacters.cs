/*
 * Condition holds only after the tutorial is completed and at least one character is in the
 * manager's list.
 */
using UnityEngine;

public class ActivateOnMultipleCharacters : ButtonActiveCondtion {
  
  protected override bool Condition() {
    if (Singleton<PlayerData>.Instance.Tutorial.Completed) {
      return Singleton<CharacterManager>.Instance.Characters.Count > 0;
    } else {
      return false;
    }
  }
}
