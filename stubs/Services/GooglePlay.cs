// Stands in for RalteNex.GooglePlay.GooglePlayLicensingManager and GooglePlayAdsManager, the
// RalteNex plugins for the Google Play licence check and Google Mobile Ads. Nothing is asked of
// any server: the licence check always refuses, and the ads only print what they would show.
using System;
using UnityEngine;

namespace RalteNex.GooglePlay
{
	/// <summary>
	/// The licence check. It always refuses: isLicensed stays false and every callback gets false.
	/// </summary>
	public class GooglePlayLicensingManager : GlobalSingletonBehaviour<GooglePlayLicensingManager>
	{
		public bool isLicensed
		{
			get { return false; }
		}

		public void CheckLicense(Action<bool> callback)
		{
			Debug.Log("Licensing: no licence service here, the check refuses");
			if (callback != null)
			{
				callback(false);
			}
		}
	}

	/// <summary>
	/// Banner and interstitial ads; prints what it would show.
	/// </summary>
	public class GooglePlayAdsManager : GlobalSingletonBehaviour<GooglePlayAdsManager>
	{
		private bool _hasBanner;

		public void CreateAd(string adUnitId, bool show)
		{
			_hasBanner = true;
			Debug.Log("Ads: would create a banner for " + adUnitId + (show ? " and show it" : ""));
		}

		public void ShowAd()
		{
			Debug.Log(_hasBanner ? "Ads: would show the banner" : "Ads: no banner to show");
		}

		public void DestroyAd()
		{
			if (_hasBanner)
			{
				_hasBanner = false;
				Debug.Log("Ads: would remove the banner");
			}
		}

		public void PreloadInterstitial()
		{
			Debug.Log("Ads: would preload an interstitial");
		}

		public void ShowInterstitial(bool show)
		{
			if (show)
			{
				Debug.Log("Ads: would show an interstitial");
			}
		}
	}
}
