/*
 * Drives the main menu scene. Start activates the slot, difficulty and language sub-panels, wires
 * their buttons, picks and lays out one start panel, and sets up the social and cross-promo
 * buttons. It then finishes the loading screen and waits for textures and sounds before hiding it.
 * The tap handlers move the player from the start panel to the slot list, or straight to
 * difficulties, then through an optional tutorial prompt to the intro or world map scene. Opacity
 * and fades switch which sub-panel is visible. Subclasses extend it through ConfigureSpecial,
 * EnablePanelSpecial and StartSpecial.
 */
using Braveland;
using Braveland.GameData;
using RalteNex;
using RalteNex.GooglePlay;
using RalteNex.Notifications;

using LitJson;


using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SocialPlatforms;

using Random = UnityEngine.Random;
using Loc = RalteNex.Localization;
using Time = UnityEngine.Time;


public abstract class MainMenuScreen : MonoBehaviour
{
	public const string sceneName = "mainmenu";
    /// <summary>
    /// Static, so the licence-based promo popup opens at most once per app run rather than once per
    /// menu visit.
    /// </summary>
    private static bool _promoShown;

    public PPBackgroundArea background;
	public MainMenuSlots slots;
	public MainMenuDifficulties difficulties;
	public MainMenuLanguages languages;
	public MainMenuPanel startBig;
	public MainMenuPanel startSmall;
    public MainMenuPanel startSmallTrial;
	public PPButtonBase settingsButton;
	public PPButtonBase facebookButton;
	public PPButtonBase twitterButton;
    public PPOpacityController vkButtonOpacity;
	public PPButtonBase vkButton;
	public PPSprite languageIcon;
	public PPButtonBase languageButton;
	public TextMesh languageText;
	public PPButtonBase crossPromoButton;
	public Transform crossPromoTransform;
	public OpacityPulse crossPromoNewsNormal;
	public OpacityPulse crossPromoNewsMail;
	public CrossPromoPopup crossPromoPopup;
    public PPButtonBase socialButton;
    public PPOpacityController socialNetworksOpacity;

	/// <summary>
	/// Optional extra steps run at the very end of Start; returning null skips them.
	/// </summary>
	protected virtual IEnumerator StartSpecial()
	{
		return null;
	}

    /// <summary>
    /// Hook called after all buttons are wired but before the loading screen is finished.
    /// </summary>
    protected virtual void ConfigureSpecial()
    {
    }

	IEnumerator Start()
	{
		SaveManager sm = SaveManager.current;
		sm.storeEnabled = true;
		PPSoundManager.current.PlayMusic(ProductsManager.CurrentProduct.MusicMenu, true);
		difficulties.gameObject.SetActive(true);
		slots.gameObject.SetActive(true);
		languages.gameObject.SetActive(true);
        NotificationManager.current.Register(NotificationType.Android, true);

        
		slots.backButton.Tap = OnSlotBackTap;
		foreach (var slot in slots.slots)
		{
			slot.button.Tap = OnSlotTap;
			slot.deleteButton.Tap = OnSlotDeleteTap;
		}// foreach

		foreach (var button in difficulties.buttons)
		{
			button.Tap = OnDifficultyTap;
		}

        bool isMobile = true;
        // Trial builds get their own small panel; the same choice is repeated in OnStartTap and
        // OnSlotBackTap to hide and show it.
        if (isMobile)
        {
            if (Game.IsTrial)
                EnablePanel(startSmallTrial);
            else
                EnablePanel(startSmall);
        }
        else
        {
            EnablePanel(startBig);
        }

		
		languageIcon.Play(Loc.GetLocaleCode(Loc.currentLocale));
        Utilities.SetText(languageText, Loc.GetLocaleName(Loc.currentLocale));
		languageButton.Tap = OnLanguageTap;

		facebookButton.Tap = OnFacebookTap;
		twitterButton.Tap = OnTwitterTap;
		// The VK button works only for the Russian locale; otherwise it is hidden by opacity and
		// has no tap handler.
		if (Loc.currentLocale == SystemLanguage.Russian)
			vkButton.Tap = OnVKTap;
		else
            vkButtonOpacity.opacity = 0;

        // The button stays usable until sign-in succeeds; the Authenticated event updates it
        // later, and OnDestroy unsubscribes.
        socialButton.IsEnabled = !Social.localUser.authenticated;
        socialButton.Tap = OnAchievementAuthenticateTap;
        AchievementManager.Authenticated += OnAchievementAuthenticated;

		var cpm = CrossPromoManager.current;
		if (cpm.isConfigured)
		{
            // On a camera smaller than its original size, the promo button shrinks by the same
            // ratio, so 4.5 over 5 gives 0.9; larger cameras leave it at 1.
            var ratio = AutoSingletonBehaviour<PPGraphicsCore>.current.camera.orthographicSize / AutoSingletonBehaviour<PPGraphicsCore>.current.originalCameraSize;
            if (ratio < 1)
                crossPromoTransform.transform.localScale = new Vector3(ratio, ratio, 1);
            
			crossPromoButton.Tap = OnCrossPromoTap;
			StartCoroutine(CheckPromo());
		}
		else
			Destroy(crossPromoButton.gameObject);

        ConfigureSpecial();

		// FinishLoading returns the loader that is hidden later; one frame passes before unused
		// textures are unloaded.
		var loader = Loader.FinishLoading();
		yield return null;

		PPTextureManager.current.UnloadUnusedTextures();
		// Waits until texture and sound loading finish, so the menu appears complete when the
		// loader hides.
		while (PPTextureManager.current.isLoading || PPSoundManager.current.isLoading)
			yield return null;

		// Finish loading
		yield return loader.Hide();
        AchievementHelper.RepairAchievements();

        // After a resolution change the player must accept within 15 seconds. Closing the prompt,
        // choosing No or timing out reverts, and Yes confirms. Two extra frames pass before
        // continuing.
        if (ChangeResolutionScreen.shouldConfirm)
        {
            var prompt = PromptPopup.Create(10.0f, Localization.GetMessage("MainMenu.AcceptNewSettings"));
            float time = 15.0f;
            while (true)
            {
                if (!prompt || prompt.result == PromptPopupResult.No || time <= 0.0f)
                {
                    ChangeResolutionScreen.Revert();
                    break;
                }
                else if (prompt.result == PromptPopupResult.Yes)
                {
                    ChangeResolutionScreen.Confirm();
                    break;
                }
                yield return null;
                time -= Time.deltaTime;
            }
            yield return null;
            yield return null;
        }

		// Stepping the subclass enumerator by hand keeps its yields inside this coroutine.
		var e = StartSpecial();
		if (e != null)
			while (e.MoveNext())
				yield return e.Current;
	}

    protected virtual void EnablePanelSpecial(MainMenuPanel panel)
    {
    }
    /// <summary>
    /// Activates one start panel, wires its buttons, and fits its logo between the top of the
    /// button block and the top of the camera view, centred vertically in that space.
    /// </summary>
    private void EnablePanel(MainMenuPanel panel)
    {
        panel.gameObject.SetActive(true);
        
        var camera = Camera.main;

        panel.startButton.Tap = OnStartTap;
        if(panel.creditsButton)
            panel.creditsButton.Tap = OnCreditsTap;
        if(panel.purchaseButton)
            panel.purchaseButton.Tap = Game.OnPurchaseTap;
        panel.exitButton.Tap = (button) => Application.Quit();

        // The logo scales with the camera as actual orthographic size over original, so 6 over 5
        // gives 1.2; the trial panel always uses 0.75.
        float scaleFactor = 1f;
        if (panel != startSmallTrial)
        {
            var actualSize = camera.orthographicSize;
            var orignSize = AutoSingletonBehaviour<PPGraphicsCore>.current.originalCameraSize;
            if (!Mathf.Approximately(actualSize, orignSize))
                scaleFactor = actualSize / orignSize;
        }
        else
            scaleFactor = 0.75f;

        var logoSprite = panel.logo;
        var logoComponent = panel.logoComponent;
        if (logoComponent)
            logoComponent.transform.localScale *= scaleFactor;
        else
            logoSprite.transform.localScale *= scaleFactor;

        if (startSmall.logo && panel == startSmallTrial)
            startSmall.logo.Preload();
        float camSize = AutoSingletonBehaviour<PPGraphicsCore>.current.camera.orthographicSize;
        var buttonParent = panel.startButton.transform.parent;
        // The anchor is applied first, so the parent position read below reflects the current
        // screen.
        buttonParent.GetComponent<PPAnchor>().Apply();

        // Top edge of the button block in world y.
        float buttonY = buttonParent.GetComponent<PPSprite>().GetSpriteArea().yMax + buttonParent.position.y;

        float logoHeight;
        float logoYOffset;
        Transform logoTransform;
        // For a logo component the offset is its local top, height plus heightOffset; for a sprite
        // it is the area's yMax.
        if (logoComponent)
        {
            logoHeight = logoComponent.height;
            logoYOffset = logoComponent.height + logoComponent.heightOffset;
            logoTransform = logoComponent.transform;
        }
        else
        {
            var logoArea = logoSprite.GetSpriteArea();
            logoHeight = logoArea.height;
            logoYOffset = logoArea.yMax;
            logoTransform = logoSprite.transform;
        }

        // camSize serves as the top of the view, and a logo that is too tall is shrunk to fit
        // exactly. With camSize 5 and buttonY 1, 4 units are available, so a logo 5 tall at scale
        // 1 gets ratio 0.8 and becomes 4 tall.
        float availableHeight = camSize - buttonY;
        float logoActualHeight = logoHeight * scaleFactor;
        if (logoActualHeight > availableHeight)
        {
            float ratio = availableHeight / logoActualHeight;
            var scale = logoTransform.localScale;
            scale.Set(scale.x * ratio, scale.y * ratio, scale.z);
            logoTransform.localScale = scale;

            scaleFactor *= ratio;
            logoActualHeight = logoHeight  * scaleFactor;
        }
        // Leftover height is split evenly above and below the logo.
        var logoSmallTopMargin = 0.5f * (availableHeight - logoActualHeight);

        var logoPos = logoTransform.position;
        // Puts the logo's top logoSmallTopMargin below the view top; continuing the example,
        // margin 0 and yMax 2.5 give y = 5 - 0 - 2.5*0.8 = 3.
        logoPos.y = camSize - logoSmallTopMargin - logoYOffset * scaleFactor;
        logoTransform.position = logoPos;
        // Component logos adjust only after their scale and position are final.
        if (logoComponent)
            logoComponent.ConfigureScale();
        EnablePanelSpecial(panel);
    }

    private void OnAchievementAuthenticated(bool success)
    {
        socialButton.IsEnabled = !success;
    }
    
    /// <summary>
    /// The result arrives later through OnAchievementAuthenticated.
    /// </summary>
    private void OnAchievementAuthenticateTap(PPButtonBase button)
    {
        AchievementManager.Authenticate(false);   
    }

	IEnumerator CheckPromo()
	{
		var promo = CrossPromoManager.current;
		while (promo.isLoading)
			yield return null;

        // Shows the popup if the promo manager asks for it, or once per run for unlicensed
        // installs when the ad config allows promos. Otherwise, new banners switch the button's
        // pulse to the mail indicator.
        if (promo.shouldShow || (!_promoShown && !GooglePlayLicensingManager.current.isLicensed && AdManager.current.showPromo))
        {
			_promoShown = true;
			var popup = (CrossPromoPopup)Instantiate(crossPromoPopup, new Vector3(0, 0, 10), Quaternion.identity);
			popup.gameObject.SetActive(true);
		}
		else if (promo.hasNewBanners)
		{
			crossPromoNewsNormal.enabled = false;
			crossPromoNewsMail.enabled = true;
		}
	}
	
	void OnStartTap(PPButtonBase button)
	{
		// Any slot whose save has a real save date counts as progress.
		bool hadProgress = false;
		for (int i = 0; i < Save.SlotCount; ++i)
		{
			var save = Save.PeekSaveAtSlot(i);
			if (save != null && save.Player.DateSaved != DateTime.MinValue)
			{
				hadProgress = true;
				break;
			}
		}
		// First-time players skip slot selection: slot 0 is selected and the difficulty chooser
		// opens directly.
		if (!hadProgress)
		{
			// Launch game with first slot
			SaveManager.current.currentSlot = 0;
			SaveManager.current.ReloadSlotData();
            difficulties.opacityController.opacity = 1;
            Popup.AddFade(difficulties.transform);
		}
		else
		{
			slots.opacityController.opacity = 1;
            Popup.AddFade(slots.transform);
		}
	
        // Hides whichever start panel EnablePanel showed.
        bool isMobile = true;
        if (isMobile)
        {
            if (Game.IsTrial)
                startSmallTrial.opacityController.opacity = 0;
            else
                startSmall.opacityController.opacity = 0;
        }
        else
            startBig.opacityController.opacity = 0;
	}
	
	void OnCreditsTap(PPButtonBase button)
	{
		CreditsPopup.Create(10);
	}
	
	void OnFacebookTap(PPButtonBase button)
	{
        AchievementManager.ReportAchievement("social");
		// Each social handler reports the "social" achievement, then tries the app link, then
		// https, then http, stopping at the first one OpenUrl reports as opened.
		if (PlatformUtilities.OpenUrl("fb://profile/100000000000001"))
			return;

		if (PlatformUtilities.OpenUrl("https://www.facebook.com/pages/belberenteam/100000000000001"))
			return;

		if (PlatformUtilities.OpenUrl("http://www.facebook.com/pages/belberenteam/100000000000001"))
			return;
	}
	
	void OnTwitterTap(PPButtonBase button)
	{
        AchievementManager.ReportAchievement("social");
		if (PlatformUtilities.OpenUrl("twitter://user?screen_name=BelberenTeam"))
			return;

		if (PlatformUtilities.OpenUrl("https://twitter.com/BelberenTeam"))
			return;

		if (PlatformUtilities.OpenUrl("http://twitter.com/BelberenTeam"))
			return;
	}
	
	void OnVKTap(PPButtonBase button)
	{
        AchievementManager.ReportAchievement("social");
		if (PlatformUtilities.OpenUrl("vk://vk.com/belberenteam"))
			return;

		if (PlatformUtilities.OpenUrl("https://vk.com/belberenteam"))
			return;

		if (PlatformUtilities.OpenUrl("http://vk.com/belberenteam"))
			return;
	}
	
	void OnCrossPromoTap(PPButtonBase button)
	{
		StatisticsManager.current.LogCrossPromoTap();
		crossPromoNewsNormal.enabled = true;
		crossPromoNewsMail.enabled = false;
		var popup = (CrossPromoPopup)Instantiate(crossPromoPopup, new Vector3(0, 0, 10), Quaternion.identity);
		popup.gameObject.SetActive(true);
	}
	
	void OnSlotTap(PPButtonBase button)
	{
		// Slot buttons carry their MainMenuSlot in ComponentReference.
		MainMenuSlot slot = (MainMenuSlot)button.ComponentReference;
		SaveManager sm = SaveManager.current;
		sm.currentSlot = slot.index;
		sm.ReloadSlotData();
		// An empty slot leads to difficulty choice for a new game in it; a filled slot loads the
		// world map.
		if (Save.PeekSaveAtSlot(slot.index) == null)
		{
            // Show difficulties
			difficulties.opacityController.opacity = 1;
            slots.opacityController.opacity = 0;
            Popup.AddFade(difficulties.transform);
            Popup.RemoveFade(slots.transform);
		}
		else
		{
			// Show worldmap
			Loader.LoadLevel("worldmap");
		}
	}
	
	void OnSlotBackTap(PPButtonBase button)
	{
		bool isMobile = true;
        if (isMobile)
        {
            if (Game.IsTrial)
                startSmallTrial.opacityController.opacity = 1;
            else
                startSmall.opacityController.opacity = 1;
        }
        else
            startBig.opacityController.opacity = 1;
        Popup.RemoveFade(slots.transform);
		slots.opacityController.opacity = 0;
	}
	
	void OnSlotDeleteTap(PPButtonBase button)
	{
		StartCoroutine(DeleteCoroutine(button));
	}
	
	IEnumerator DeleteCoroutine(PPButtonBase button)
	{
		var popup = PromptPopup.Create(10, Loc.GetMessage("MainMenu.SlotDeletePrompt"));
		bool yes = false;
		// The prompt is polled until it destroys itself, and a "yes" event on any frame counts.
		while (popup)
		{
			if (popup.currentEvent == "yes")
				yes = true;
			yield return null;
		}
		if (yes)
		{
			var slot = (MainMenuSlot)button.ComponentReference;
			// Deletion writes null under the slot's name, then reloads slot data and clears the
			// slot's display.
			SaveManager.current.Save(SaveManager.MakeSlotName(Save.Id, slot.index), null);
			SaveManager.current.ReloadSlotData();
			slot.ClearSlot();
		}
	}
	
	void OnDifficultyTap(PPButtonBase button)
	{
		// Index -1 marks the back button, which returns to the slot list.
		if (button.Index == -1)
		{
			slots.opacityController.opacity = 1;
			difficulties.opacityController.opacity = 0;
            Popup.AddFade(slots.transform);
            Popup.RemoveFade(difficulties.transform);
			return;
		}
		
		// Players with progress in any slot are asked about the tutorial; a first game starts
		// without the prompt, leaving disableTutorial untouched.
		bool hadProgress = false;
		for (int i = 0; i < Save.SlotCount; ++i)
		{
			var save = Save.PeekSaveAtSlot(i);
			if (save != null && save.Player.DateSaved != DateTime.MinValue)
			{
				hadProgress = true;
				break;
			}
		}
		if (hadProgress)
		{
			StartCoroutine(PromptTutorialCoroutine(button));
		}
		else
		{
			// Difficulty is set on the slot selected earlier, then stored and logged before the
			// intro comics scene loads.
			Save.Current.Progress.InitializeDifficulty(button.Index);
			Save.Current.Store();
			StatisticsManager.current.LogNewGame(button.Index);
			Loader.LoadLevel("comics_start");
		}
	}

	IEnumerator PromptTutorialCoroutine(PPButtonBase button)
	{
		var popup = PromptPopup.Create(10, Loc.GetMessage("MainMenu.TutorialPrompt"));
		bool yes = false;
		while (popup)
		{
			if (popup.currentEvent == "yes")
				yes = true;
			yield return null;
		}

		Save.Current.Progress.InitializeDifficulty(button.Index);
		// Closing the prompt without "yes" disables the tutorial.
		Save.Current.Progress.disableTutorial = !yes;
		Save.Current.Store();
		StatisticsManager.current.LogNewGame(button.Index);
		Loader.LoadLevel("comics_start");
	}
	
	void OnLanguageTap(PPButtonBase button)
	{
		languages.opacityController.opacity = 1;
	}

    void OnDestroy()
    {
        // Unsubscribing from the static event stops it calling into this destroyed screen.
        AchievementManager.Authenticated -= OnAchievementAuthenticated;
        PPTextureManager.current.IncrementBatch();
    }
}
