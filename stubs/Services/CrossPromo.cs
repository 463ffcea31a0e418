// Stands in for CrossPromoManager and CrossPromoBanner, the publisher's cross-promotion service
// (banners of other games, downloaded from its server; the banner sits in
// RalteNex.FileDownloading, which every file naming it imports). There is no server here: the
// manager is not configured, loads nothing and has no banners to show.
using System.Collections.Generic;
using RalteNex.FileDownloading;
using UnityEngine;

public class CrossPromoManager : GlobalSingletonBehaviour<CrossPromoManager>
{
	private readonly List<CrossPromoBanner> _banners = new List<CrossPromoBanner>();
	private readonly List<CrossPromoBanner> _smallBanners = new List<CrossPromoBanner>();

	/// <summary>
	/// False: there is no promotion server to ask.
	/// </summary>
	public bool isConfigured
	{
		get { return false; }
	}

	public bool isLoading
	{
		get { return false; }
	}

	public bool shouldShow
	{
		get { return false; }
	}

	public bool hasNewBanners
	{
		get { return false; }
	}

	public int version
	{
		get { return 0; }
	}

	public List<CrossPromoBanner> banners
	{
		get { return _banners; }
	}

	public List<CrossPromoBanner> smallBanners
	{
		get { return _smallBanners; }
	}

	public void Show()
	{
		Debug.Log("Cross-promotion: no banners to show");
	}
}

namespace RalteNex.FileDownloading
{
	/// <summary>
	/// A downloaded promotion banner: its id, the addresses it opens and its picture.
	/// </summary>
	public class CrossPromoBanner
	{
		public string id;
		public string[] urls;

		public bool hasMaterial
		{
			get { return false; }
		}

		/// <summary>
		/// No picture was downloaded, so there is no material.
		/// </summary>
		public PPMaterial AcquireMaterial(Material baseMaterial)
		{
			return null;
		}
	}
}
