/*
 * Cross-promotion popup with a swipeable row of big banners, one page dot per big banner, and a
 * row of small banners. OnConfigure waits for the promo manager to finish loading and then builds
 * every display. CheckLoading keeps the base popup from appearing until then, so the arrays exist
 * when OnOpen launches loading, wires the slider and starts the polling loop. A swipe drags the
 * big banner container, and on release FinishSlide snaps it to the chosen banner and moves the
 * highlighted dot.
 */
using Braveland.GameData;
using RalteNex;
using RalteNex.FileDownloading;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CrossPromoPopup : Popup {
	// Properties
	[SerializeField] PPButtonBase _closeButton;

	[SerializeField] CrossPromoBannerDisplay _bigBannerPrototype;
	[SerializeField] Vector2 _bigBannerSize;
	[SerializeField] float _bigBannerSpacing;
	[SerializeField] Transform _bigBannerContainer;
	[SerializeField] PanelSlider _bigBannerSlider;
	[SerializeField] float _bigBannerSwitchOffset;
	[SerializeField] PPSprite _bigBannerDotPrototype;
	[SerializeField] float _bigBannerDotSpacing;
	[SerializeField] Transform _bigBannerDotContainer;
	[SerializeField, PPSpriteProperty] string _bigBannerDotCurrentSprite;
	[SerializeField] int _smallBannerMaxCount;
	[SerializeField] CrossPromoBannerDisplay _smallBannerPrototype;
	[SerializeField] Vector2 _smallBannerSize;
	[SerializeField] float _smallBannerSpacing;
	[SerializeField] Transform _smallBannerContainer;
	// Private
	bool _isLoading;
	CrossPromoBannerDisplay _currentBanner;
	int _currentBannerIndex = -1;
	CrossPromoBannerDisplay[] _bigBanners;
	CrossPromoBannerDisplay[] _smallBanners;
	Vector3 _zeroPosition;
	Vector3 _sliderOrigin;

	// Popup
	protected override void OnConfigure() {
		base.StartCoroutine(Configure());
	}

	protected override bool CheckLoading() {
		return this._isLoading;
	}

	protected override void OnOpen() {
		this._closeButton.Tap += this.Close;
		CrossPromoManager.current.Show();
		// With no big banners the index stays -1, and OnSliderStart then refuses every drag.
		if (this._bigBanners.Length > 0) {
			this._currentBannerIndex = 0;
			this._currentBanner = this._bigBanners[0];
			this._currentBanner.dot.Play(this._bigBannerDotCurrentSprite);
			this._currentBanner.current = true;
		}
		for (int i = 0; i < _bigBanners.Length; i++) {
			this._bigBanners[i].Launch();
		}
		// This is the container position with banner 0 in view. FinishSlide measures every target
		// index from here.
		this._zeroPosition = this._bigBannerContainer.position;
		this._bigBannerSlider.onStart = this.OnSliderStart;
		this._bigBannerSlider.onStop = this.OnSliderStop;
		this._bigBannerSlider.onOffset = this.OnSliderOffset;
		this._bigBannerSlider.enabled = true;
		for (int i = 0; i < _smallBanners.Length; i++) {
			this._smallBanners[i].Launch();
		}
		StatisticsManager.current.LogBannerOpen(CrossPromoManager.current.version, this._bigBanners.Length > 0 ? this._bigBanners[0].banner.id : string.Empty);
		// Started by name so that OnClose can stop it with StopCoroutine(string).
		base.StartCoroutine("ProcessUI");
	}

	protected override void OnClose() {
		this._closeButton.Tap = null;
		this._bigBannerSlider.enabled = false;
		base.StopCoroutine("ProcessUI");
	}
	// Functions
	IEnumerator ProcessUI() {
		while (true) {
			yield return null;

			if (this._currentBanner != null) {
				if (this._currentBanner.isTapped) {
					StatisticsManager.current.LogBanner(this._currentBanner.banner.id);
					string[] urls = this._currentBanner.banner.urls;
					// Tries each non-empty URL in order and stops at the first one the platform
					// reports as opened.
					for (int i = 0; i < urls.Length; i++) {
						if (!string.IsNullOrEmpty(urls[i])) {
							if (PlatformUtilities.OpenUrl(urls[i])) {
								break;
							}
						}
					}
				}
			}
			for (int i = 0; i < this._smallBanners.Length; i++) {
				CrossPromoBannerDisplay display = this._smallBanners[i];
				if (display.isTapped) {
					StatisticsManager.current.LogBanner(display.banner.id);
					string[] urls = display.banner.urls;
					for (int i2 = 0; i2 < urls.Length; i2++) {
						if (!string.IsNullOrEmpty(urls[i2])) {
							if (PlatformUtilities.OpenUrl(urls[i2])) {
								break;
							}
						}
					}
				}
			}
		}
	}

	IEnumerator Configure() {
		// CheckLoading reads this flag, and the base popup waits on it before appearing.
		this._isLoading = true;
		CrossPromoManager promo = CrossPromoManager.current;
		while (promo.isLoading) {
			yield return null;
		}
		this.ConfigureBigBanners(promo);
		this.ConfigureSmallBanners(promo);
		this._isLoading = false;
	}

	void ConfigureBigBanners(CrossPromoManager promo) {
		Vector3 position = this._bigBannerContainer.position;
		Vector3 dotPosition = this._bigBannerDotContainer.position;
		// Centres the dots. With 4 banners and dot spacing 20, the first dot starts 30 to the left
		// of the container.
		dotPosition.x -= 0.5f * this._bigBannerDotSpacing * (promo.banners.Count - 1);
		this._bigBanners = new CrossPromoBannerDisplay[promo.banners.Count];
		for (int i = 0; i < promo.banners.Count; i++) {
			CrossPromoBannerDisplay display = this._bigBanners[i] = (CrossPromoBannerDisplay)GameObject.Instantiate(this._bigBannerPrototype, position, Quaternion.identity);
			display.transform.parent = this._bigBannerContainer;
			display.Configure(this.opacityController, promo.banners[i], this._bigBannerSize);
			// Only the first big banner starts as current, so it can log a show without being
			// swiped to.
			display.logStats = i == 0;
			display.gameObject.SetActive(true);
			position.x += this._bigBannerSpacing;
			PPSprite sprite = (PPSprite)GameObject.Instantiate(this._bigBannerDotPrototype, dotPosition, Quaternion.identity);
			sprite.transform.parent = this._bigBannerDotContainer;
			sprite.opacityController = this.opacityController;
			sprite.gameObject.SetActive(true);
			dotPosition.x += this._bigBannerDotSpacing;
			display.dot = sprite;
		}
	}

	void ConfigureSmallBanners(CrossPromoManager promo) {
		Vector3 position = this._smallBannerContainer.position;
		// Make sure to display random banners if there are too much small banners.
		if (promo.smallBanners.Count <= _smallBannerMaxCount) {
			this._smallBanners = new CrossPromoBannerDisplay[promo.smallBanners.Count];
			// Shifts the row left by half its total width so that it is centred on the container.
			position.x -= 0.5f * (this._smallBanners.Length - 1) * this._smallBannerSpacing;
			for (int i = 0; i < this._smallBanners.Length; i++) {
				this._smallBanners[i] = (CrossPromoBannerDisplay)GameObject.Instantiate(this._smallBannerPrototype, position, Quaternion.identity);
				this._smallBanners[i].Configure(this.opacityController, promo.smallBanners[i], this._smallBannerSize);
				position.x += this._smallBannerSpacing;
			}
		} else {
			this._smallBanners = new CrossPromoBannerDisplay[this._smallBannerMaxCount];
			position.x -= 0.5f * (this._smallBanners.Length - 1) * this._smallBannerSpacing;
			// Picks max-count distinct banners at random. Each pass draws randomIndex in
			// 0..countLeft-1, then walks the list, skipping banners already chosen, and counts
			// down to the one to take. With 5 banners and a max of 3, the draws come from 0..4,
			// then 0..3 over the 4 left, then 0..2.
			int countLeft = promo.smallBanners.Count;
			for (int i = 0; i < this._smallBanners.Length; i++) {
				int randomIndex = UnityEngine.Random.Range(0, countLeft);
				countLeft--;
				for (int j = 0; j < promo.smallBanners.Count; j++) {
					CrossPromoBanner banner = promo.smallBanners[j];
					// check for duplicates.
					bool contains = false;
					for (int k = 0; k < i; k++) {
						if (this._smallBanners[k].banner == banner) {
							contains = true;
							break;
						}
					}
					if (contains) {
						continue;
					}
					if (randomIndex == 0) {
						this._smallBanners[i] = (CrossPromoBannerDisplay)GameObject.Instantiate(this._smallBannerPrototype, position, Quaternion.identity);
						this._smallBanners[i].Configure(this.opacityController, banner, this._smallBannerSize);
						position.x += this._smallBannerSpacing;
						break;
					}
					randomIndex--;
				}
			}
		}
		// Parenting and activation happen here for both branches, after each display has been
		// configured.
		for (int i = 0; i < this._smallBanners.Length; i++) {
			this._smallBanners[i].transform.parent = this._smallBannerContainer;
			this._smallBanners[i].gameObject.SetActive(true);
		}
	}

	bool OnSliderStart(PanelSlider slider) {
		if (this._currentBannerIndex < 0) {
			// Refuses the drag when there are no big banners to slide.
			return false;
		}
		this._sliderOrigin = this._bigBannerContainer.position;
		return true;
	}

	void OnSliderStop(PanelSlider slider, float offset) {
		int currentIndex = this._currentBannerIndex;
		// A drag left past the threshold (negative offset) moves to the next banner, and a drag
		// right moves to the previous one, clamped at both ends. A shorter drag snaps back to the
		// current banner.
		if (offset < -this._bigBannerSwitchOffset) {
			if (currentIndex + 1 < this._bigBanners.Length) {
				currentIndex++;
			}
		} else if (offset > this._bigBannerSwitchOffset) {
			if (currentIndex - 1 >= 0) {
				currentIndex--;
			}
		}
		base.StartCoroutine(FinishSlide(currentIndex));
	}

	IEnumerator FinishSlide(int target) {
		// Blocks new drags while the container snaps.
		this._bigBannerSlider.enabled = false;
		Vector3 targetPos = this._zeroPosition - new Vector3(target * this._bigBannerSpacing, 0f);
		Vector3 pos = this._bigBannerContainer.position;
		// Snaps at 500 units per second. After a 100-unit drag left from index 0 toward index 1
		// with spacing 600, the remaining distance is 500 and the slide takes 1 s.
		float maxTime = Mathf.Abs(pos.x - targetPos.x) / 500f;
		for (float time = 0f; time < maxTime; time += Time.deltaTime) {
			this._bigBannerContainer.position = Vector3.Lerp(pos, targetPos, Easings.easeOutSine(0f, 1f, time / maxTime));
			yield return null;
		}
		this._bigBannerContainer.position = targetPos;
		// Resets the old dot to its start sprite, then hands the highlight, the current flag and a
		// chance to log to the banner at the target index.
		this._currentBanner.dot.Play(this._currentBanner.dot.startSprite);
		this._currentBanner.current = false;
		this._currentBannerIndex = target;
		this._currentBanner = this._bigBanners[target];
		this._currentBanner.dot.Play(this._bigBannerDotCurrentSprite);
		this._currentBanner.current = true;
		this._currentBanner.Log();
		this._bigBannerSlider.enabled = true;
	}

	void OnSliderOffset(PanelSlider slider, float offset) {
		// The offset is the drag distance measured from the origin stored in OnSliderStart.
		this._bigBannerContainer.position = this._sliderOrigin + new Vector3(offset, 0f);
	}
}
