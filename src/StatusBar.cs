/*
 * Shows the current character's name, weight category, stats, training lock, energy, level, belts
 * and snapshot. Start registers for character events and loads everything through
 * RefreshCharacter. While the bar is inactive, events only set dirty; RefreshContents, sent by
 * StatusBarChooser when the bar is shown, reloads everything once Start has run and an event was
 * missed. Active events update only the part they name, and energy and level-xp changes also play
 * xpGainClip.
 */
using UnityEngine;

public class StatusBar : MonoBehaviour, EventPublisher.Listener {
    public GameObject statsPanel;
    public GameObject energyBar;
    public GameObject levelBar;
    public GameObject txtBoxerName;
    public GameObject txtBoxerCategory;
    public GameObject boxerTexture;
    public BeltsList belts;
    public AudioClip xpGainClip;

    /// <summary>
    /// Set when an event arrives while the bar is inactive, and cleared by RefreshCharacter.
    /// </summary>
    bool dirty = false;
    bool started = false;

    /// <summary>
    /// Taken from CharacterManager.CurrentCharacter in RefreshCharacter and used by every event
    /// branch; FillCharacterInfo, FillCharacterStats and RefreshSnapshot check it for null.
    /// </summary>
    Character _currentCharacter;

    //EventPublisher.Listener members
    public void OnPublisherEvent(GameEvent eventMask, params object[] param) {
        if (!gameObject.activeSelf) {
            dirty = true;
            return;
        }
        // Event NONE is not in the registered list, yet it still causes a full reload.
        // CHARACTER_SELECTION_CHANGED also causes a full reload of the newly selected character.
        if (eventMask == GameEvent.NONE) {
            RefreshCharacter();
        } else if (eventMask == GameEvent.CHARACTER_SELECTION_CHANGED) {
            CharacterSelectionChanged();
        } else if (eventMask == GameEvent.CHARACTER_STATS_CHANGED) {
            UpdateCharacterStats();
        } else if (eventMask == GameEvent.CHARACTER_LEVEL_XP_CHANGED) {
            // param[0] carries the new level xp; the bar gets the weight, the stored levelXp and
            // this value, and the training lock is refreshed as well.
            int newLevelXp = (int)param[0];
            levelBar.GetComponent<StatBarAnimation>().SetNewValue(_currentCharacter.Weight, _currentCharacter.levelXp, newLevelXp);
            statsPanel.GetComponent<StatsPanel>().SetTrainingLocked(_currentCharacter.HasTrainingLocked());
            NGUITools.PlaySound(xpGainClip);
        } else if (eventMask == GameEvent.CHARACTER_TRAINING_XP_CHANGED) {
            //switch only visual
            statsPanel.GetComponent<StatsPanel>().SetTrainingLocked(_currentCharacter.HasTrainingLocked());
        } else if (eventMask == GameEvent.CHARACTER_ENERGY_CHANGED) {
            // param[0] carries the new energy, which goes to the energy bar together with the
            // character.
            int newEnergy = (int)param[0];
            energyBar.GetComponent<EnergyBar>().EnergyChanged(_currentCharacter, newEnergy);
            NGUITools.PlaySound(xpGainClip);
        } else if (eventMask == GameEvent.CHARACTER_BELTS_CHANGED) {
            belts.OnNewBelt(_currentCharacter);
        } else if (eventMask == GameEvent.CHARACTER_NAME_CHANGED) {
            FillCharacterInfo();
        }
    }
    public void UpdateCharacterStats() {
        statsPanel.GetComponent<StatsPanel>().RefreshData(_currentCharacter);
    }

    public void FillBelts() { 
        // GetComponentInChildren also checks the belts object itself, so this can resolve to
        // belts.
        belts.GetComponentInChildren<BeltsList>().RefreshData(_currentCharacter);
    }

    private void Start() {
        EventPublisher.Register(this,
                GameEvent.CHARACTER_SELECTION_CHANGED,
                GameEvent.CHARACTER_STATS_CHANGED,
                GameEvent.CHARACTER_ENERGY_CHANGED,
                GameEvent.CHARACTER_TRAINING_XP_CHANGED,
                GameEvent.CHARACTER_LEVEL_XP_CHANGED,
                GameEvent.CHARACTER_BELTS_CHANGED,
                GameEvent.CHARACTER_NAME_CHANGED);
        RefreshCharacter();
        // started is set after the first load, so a RefreshContents that arrives earlier does
        // nothing.
        started = true;
    }

    private void OnDestroy() {
        EventPublisher.Unregister(this);
    }

    private void RefreshContents() {
        if (dirty && started) {
            RefreshCharacter();
        }
    }

    private void RefreshLevel() {
        levelBar.GetComponent<LevelBar>().RefreshData(_currentCharacter);
    }

    private void RefreshCharacter() {
        // Without PlayerData, only the snapshot is redrawn, and only in the editor; dirty is
        // cleared in every case, even when nothing was loaded.
        if (Singleton<PlayerData>.Instance != null) {
            _currentCharacter = CharacterManager.CurrentCharacter();
            FillCharacterInfo();
            FillCharacterStats();
            FillBelts();
            RefreshLevel();
            RefreshSnapshot();
        } else if (Application.isEditor){
            RefreshSnapshot();        
        }
        dirty = false;
    
    }

    private void CharacterSelectionChanged() {
        RefreshCharacter();
    }

    private void RefreshSnapshot() {
        // A null character shows the placeholder; the texture object is activated only in the
        // character branch.
        if (_currentCharacter != null) {
            boxerTexture.SetActive(true);
            boxerTexture.GetComponent<SnapTexture>().SetBoxer(_currentCharacter.Model);
        } else {
            boxerTexture.GetComponent<SnapTexture>().SetPlaceholder();
        }
    }

    private void FillCharacterInfo() {
        if (_currentCharacter != null) {
            // Writes the name followed by the alias in double quotes, and the weight as localized
            // text.
            UITools.SetFormattedText(txtBoxerName, "{0} \"{1}\"", _currentCharacter.Name, _currentCharacter.Alias);
            UITools.SetLocalizedText(txtBoxerCategory, _currentCharacter.Weight);
        } else {
            UITools.SetEmptyText(txtBoxerName);
            UITools.SetEmptyText(txtBoxerCategory);
        }
    }

    private void FillCharacterStats() {
        statsPanel.GetComponent<StatsPanel>().RefreshData(_currentCharacter);
        // The training lock is set only for a real character; the other panels receive the
        // character even when it is null.
        if (_currentCharacter != null) {
            statsPanel.GetComponent<StatsPanel>().SetTrainingLocked(_currentCharacter.HasTrainingLocked());
        }
        energyBar.GetComponent<EnergyBar>().RefreshData(_currentCharacter);
        levelBar.GetComponent<LevelBar>().RefreshData(_currentCharacter);
    }
}
