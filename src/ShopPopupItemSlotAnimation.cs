using System.Collections;

/// <summary>
/// An animation a shop card wants to play when the shop appears. The shop plays them one after
/// another in ascending priority; a value with no animation is skipped.
/// </summary>
public struct ShopPopupItemSlotAnimation {
	public IEnumerator animation;
	public int priority;
}
