using Braveland.GameData;
using UnityEngine;

/// <summary>
/// The game's ad policy. Banners, interstitials and the cross-promotion are only for a game that
/// is not bought (nor unlocked for this run); of the battles counted with CountInterstitial, every
/// InterstitialInterval-th one is followed by an interstitial.
/// </summary>
public class AdManager : GlobalSingletonBehaviour<AdManager>
{
	public const int InterstitialInterval = 3;

	private bool _enabled;
	private int _interstitialCount;

	public bool showAds
	{
		get { return _enabled; }
	}

	public bool showPromo
	{
		get { return _enabled; }
	}

	protected override void DoAwake()
	{
		Refresh();
	}

	/// <summary>
	/// Reads again whether the game is bought.
	/// </summary>
	public void Refresh()
	{
		var system = SystemData.Current;
		_enabled = !system.IsUnlocked && !system.IsTemporaryUnlocked;
	}

	public bool CheckPossibleAd()
	{
		return _enabled;
	}

	public bool CheckPossibleInterstitial()
	{
		return _enabled;
	}

	/// <summary>
	/// Counts one battle; true when an interstitial is due after it.
	/// </summary>
	public bool CountInterstitial()
	{
		if (!_enabled)
		{
			return false;
		}
		if (++_interstitialCount < InterstitialInterval)
		{
			return false;
		}
		_interstitialCount = 0;
		return true;
	}
}
