/*
 * Shows one character full screen. RefreshContents reads the character from the UI context, sets
 * up the 3D stage, fills the details panel, swaps the model and binds the boxer texture to the
 * stage camera. OnClosing releases the texture and resets the stage.
 */
using UnityEngine;

public class CharacterView : MonoBehaviour
{
    public GameObject details;
    public GameObject stage;
    public GameObject btnBack;

    Character currentCharacter;

    protected virtual void Start()
    {
        btnBack.AddComponent<UIEventListener>().onClick = a =>
        {
            // The back button steps one menu back only while this component is enabled and its
            // object is active.
            if (enabled && gameObject.activeSelf)
            {
                UIManager.Instance.Back(1);
            }
        };
    }

    public void OnClosing()
    {
        GetComponentInChildren<UIBoxerTexture>().Release();
        stage.GetComponent<Character3DSelection>().ResetRenderStage();
    }

    public virtual void RefreshContents()
    {
        // The as cast yields null when the context entry is not a Character.
        currentCharacter = UIManager.Context.GetObject("CharacterViewData") as Character;

        // init 3D room and details
        stage.GetComponent<Character3DSelection>().InitRenderStage("CameraLarge", true);
        details.GetComponent<CharacterSelectionDetails>().RefreshData(currentCharacter);
        stage.GetComponent<Character3DSelection>().ChangeCharacter(currentCharacter);
        GetComponentInChildren<UIBoxerTexture>().Init(stage.GetComponent<Character3DSelection>().currentCamera);
    }
}
