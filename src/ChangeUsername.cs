/*
 * Runs the tutorial's name-entry dialog. RefreshContents hides the menu bar and starts tutorial
 * step 1, and that step's tutor callback moves to the naming step and opens the dialog filled with
 * the current name. Each typed character goes through ValidNick. Confirming sends a ChangeNickName
 * command only when the name has changed, and success saves the name locally before the tutorial
 * advances.
 */
using UnityEngine;
using System.Text;

public class ChangeUsername : MonoBehaviour
{
	public UIImageButtonEx btnConfirm;
	public UILabel txtError;
	public UIInput inputField;

	public const int MIN_USER_NICK_CHARS = 3;

	void Start()
    {
		inputField.GetComponent<UIInput>().validator = ValidNick;

        UIEventListener.Get(btnConfirm.gameObject).onClick = OnSubmitNick;
	}

	void DoFirstTutorialStep()
	{
        SingletonMonobehavior<Tutorial>.Instance.MainTutorial.DoStep(TutorialPhase.Step1_PopupTutGym1);

        // ShowDialog is called only from this callback, so the dialog opens when ShowTutor invokes
        // it rather than at once.
        SingletonMonobehavior<Tutorial>.Instance.ShowTutor(TutorText.TUTOR_GYM_STEP_1, delegate() {
            //After first tutorial
            SingletonMonobehavior<Tutorial>.Instance.MainTutorial.DoStep(TutorialPhase.Step2_InsertName);
           
            ShowDialog();
        });
	}

	public void RefreshContents()
	{
        UIManager.Instance.HideMenuBar(true);
        DoFirstTutorialStep();
    }

	public void ShowDialog() 
	{
		inputField.text	= PlayerData.Instance.Player.playerName;
		txtError.gameObject.SetActive(false);

        UIInputFilter.InitFilter();

		UITools.SetActive(transform, "Dialog", true);
    }
    
    //================================================================================
	// Validation
    //================================================================================

	public char ValidNick (StringBuilder current, char ch)
	{
        ch = UIInputFilter.EmojiFilter(current, ch);
        // A '\0' from the emoji filter means the character was refused, and a high surrogate
        // cannot be measured without its pair; both are returned before the length and width
        // checks.
        if (char.IsHighSurrogate(ch) || ch == '\0') return ch;

        // The candidate includes the new character, so typing 'c' after 'ab' gives length 3 and
        // hides the error.
        string nick = current.ToString() + ch;

        // evaluate printed message size
        Vector2 size = inputField.label.font.CalculatePrintedSize(nick, false, UIFont.SymbolStyle.None);
		// Width is scaled by the label's x scale to compare in lineWidth units: width 100 at scale
		// 2 gives 200, which is rejected when lineWidth is 180.
		float scaledSize = size.x * inputField.label.cachedTransform.localScale.x;
		
		if (nick.Length < MIN_USER_NICK_CHARS)
		{
            txtError.gameObject.SetActive(true);
			UITools.SetLocalizedFormattedText (txtError, "TXT_error_boxer_name_length", MIN_USER_NICK_CHARS);
		}
		else
        {
            txtError.gameObject.SetActive(false);
        }

        // check if printed size has exceeded the label maximum size (not the constrained length of the input field)
		if (scaledSize < inputField.label.lineWidth)
		     return ch;
		else return '\0';
	}

	public void OnSubmitNick(GameObject btn)
	{
		string nick = inputField.GetComponent<UIInput>().text;

		// The length is checked on the raw field text, so spaces count toward the minimum.
		if (nick.Length < MIN_USER_NICK_CHARS)
		{
            // Not same nick and length is less than minimum...
            txtError.gameObject.SetActive(true);
			UITools.SetLocalizedFormattedText (txtError, "TXT_error_boxer_name_length", MIN_USER_NICK_CHARS);
		}
		else
		{
			if (nick != PlayerData.Instance.Player.playerName)
			{
                // Not same nick but length is OK

                txtError.gameObject.SetActive(false);

                ChangeNickName cmd = new ChangeNickName(nick);
                cmd.OnComplete += OnNickChanged;
                cmd.OnFailure += OnNickChangeFailed;
                cmd.Send();

                // The analytics event is sent as soon as the command goes out, before its result
                // arrives.
                Analytics.SendOptionalEvent(Analytics.EventArea.NULL,"TUTORIAL","Step2.1_op_ChangeName",true);
            }
			else
			{
				// Same nick... Close and set local data
                UITools.SetActive(transform, "Dialog", false);
                 // An unchanged name skips the server call and takes the same completion path as a
                 // successful change.
                 GymNameSet();
            }
		}
	}

    void OnNickChanged(AsyncCommand command)
    {
        // The field is read again at completion time; the nick that was sent is not reused.
        PlayerData.Instance.Player.playerName = inputField.GetComponent<UIInput>().text;
        PlayerData.Instance.Player.SaveToPrefs();
        
        UITools.SetActive(transform, "Dialog", false);
        GymNameSet();
    }

    void OnNickChangeFailed(AsyncCommand command)
    {
        txtError.gameObject.SetActive(true);
        UITools.SetLocalizedText(txtError, "TXT_error_gym_name");
    }

    void GymNameSet()
    {
        // Reached from both the success callback and the unchanged-name branch. The tutorial
        // advances before the main page opens.
        SingletonMonobehavior<Tutorial>.Instance.MainTutorial.Next();

        MainMenu.GetInstance().GoToMainPage();
    }
}
