/// <summary>
/// RelativeLayout for a label and its value laid side by side.
/// </summary>
public class TextRelativeLayout : RelativeLayout
{
}
