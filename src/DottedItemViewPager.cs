using UnityEngine;

/// <summary>
/// Dotted item view pager.
/// </summary>
public class DottedItemViewPager : DottedScrollViewPager
{

}
