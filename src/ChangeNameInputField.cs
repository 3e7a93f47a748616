/*
 * Initializes the input filter, then makes its emoji filter the input validator.
 */
using UnityEngine;

public class ChangeNameInputField : UIInput 
{
	void Start()
    {
        UIInputFilter.InitFilter();
		GetComponent<UIInput>().validator = UIInputFilter.EmojiFilter;
	}
}
