/*
 * Shows one cross-promotion banner over a loader placeholder. Launch starts a coroutine that
 * acquires the banner's material and waits for it to load. It then cross-fades from the loader to
 * the banner and enables the button. The material is released when the display is destroyed. A
 * show is logged once, only when the banner is both current and visible.
 */
using RalteNex;
using RalteNex.FileDownloading;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Braveland.GameData;

public class CrossPromoBannerDisplay : MonoBehaviour {
	// Private
	[NonSerialized] public PPSprite dot;
	[NonSerialized] public bool logStats;
	[NonSerialized] public bool current;

	[SerializeField] PPOpacityController _opacityController;
	[SerializeField] PPBackground _bannerDisplay;
	[SerializeField] PPSprite _loader;
	[SerializeField] PPButton _button;

	CrossPromoBanner _banner;
	PPMaterial _bannerMaterial;

	// Properties
	public bool isTapped {
		get { return this._button.fireAction; }
	}

	public CrossPromoBanner banner {
		get { return this._banner; }
	}
	// API
	public void Configure(PPOpacityController opacityController, CrossPromoBanner banner, Vector2 size) {
		this._opacityController.opacityController = opacityController;
		this._banner = banner;
		this._bannerDisplay.size = size;
		// The touch area is centred on the display's origin and matches the banner size.
		this._button.TouchArea = new Rect(-0.5f * size.x, -0.5f * size.y, size.x, size.y);
	}

	public void Launch() {
		if (this._banner != null) {
			base.StartCoroutine(LoadBanner());
		}
	}

	public void Log() {
		if (this.current && this.logStats && this._bannerDisplay.enabled) {
			// Clearing the flag limits the show statistic to one entry per display.
			this.logStats = false;
			StatisticsManager.current.LogBannerShow(CrossPromoManager.current.version, this._banner.id);
		}
	}
	// Functions
	private IEnumerator LoadBanner() {
		// A material that has already finished loading is shown at once, with no fade. A material
		// that is still loading falls through to the wait below.
		if (this._banner.hasMaterial) {
			this._bannerMaterial = _banner.AcquireMaterial(this._loader.baseMaterial);
			this._bannerMaterial.RequireUnload();
			if (!this._bannerMaterial.isLoading) {
				this._bannerDisplay.material = this._bannerMaterial.material;
				this._bannerDisplay.opacity = 1f;
				this._bannerDisplay.enabled = true;
				this._button.IsEnabled = true;
				this.Log();
				Destroy(this._loader.gameObject);
				yield break;
			}
		} else {
			yield return null;
			this._bannerMaterial = this._banner.AcquireMaterial(this._loader.baseMaterial);
			this._bannerMaterial.RequireUnload();
		}
		while (this._bannerMaterial.isLoading) {
			yield return null;
		}
		this._bannerDisplay.material = this._bannerMaterial.material;
		this._bannerDisplay.opacity = 0f;
		this._bannerDisplay.enabled = true;
		const float duration = 0.5f;
		// Over 0.5 s the loader fades out as the banner fades in. At 0.25 s both sit at opacity
		// 0.5.
		for (float time = duration; time > 0f; time -= Time.deltaTime) {
			float t = time / duration;
			this._loader.opacity = t;
			this._bannerDisplay.opacity = 1f - t;
			yield return null;
		}
		// The button is enabled only after the fade, so taps during loading do nothing.
		this._button.IsEnabled = true;
		this._bannerDisplay.opacity = 1f;
		this.Log();
		Destroy(this._loader.gameObject);
	}

	private void OnDestroy() {
		if (this._bannerMaterial != null) {
			this._bannerMaterial.Release();
			this._bannerMaterial = null;
		}
	}
}
