/*
 * Shows the end-of-battle summary and plays it as a staged animation. OnPreConfigure builds one
 * slot per creature class that lost creatures on each side, picks the 5- or 7-slot layout and
 * swaps sprite bundles to match. OnConfigure fills the texts from BattleResult and the saved
 * player and works out the XP bar's start and end crop. OnAppear starts AnimateCoroutine, which
 * reveals the reward and counts gold up. Unless noHealing is set, it then counts the healing cost
 * down while marking user slots healed, shrinks the XP crop and shows any level-up. The OK tap
 * invokes OK before the popup closes.
 */
using System.Collections;
using System.Collections.Generic;
using RalteNex;
using UnityEngine;
using Braveland.GameData;

public class BattleEndPopup : Popup
{
	public PPSpriteBundle bundleFor5;
	public PPSpriteBundle bundleFor7;
	public PPButtonBase okButton;
	public TextMesh titleText;
	public PPTextMesh levelText;
	public PPTextMesh newLevelText;
	public PPTextMesh xpText;
	public PPCroppedSprite xpFill;
	public TextMesh goldText;
	public Transform[] leftSlots5;
	public Transform[] rightSlots5;
	public Transform[] leftSlots7;
	public Transform[] rightSlots7;
	public BattleEndPopupSlot slotPrototype;
	public PPTextMesh recoveryText;
	public PPOpacityController recoveryOpacity;
	public PPTextMesh rewardText;
	public PPOpacityController rewardOpacity;
	[PPSoundAlias]
	public string victorySound;
	public GameObject healParticleReference;

	public System.Action OK;

	[System.NonSerialized]
	public bool noHealing = false;

	private PPSound _victorySound;
	private List<BattleEndPopupSlot> _userSlots;
	private int _xpDiff;
	private int _startXPCrop;
	private int _endXPCrop;

	protected override void OnPreConfigure()
	{
		BattleScene scene = BattleScene.current;

		// Only user slots get the heal particle. They are kept in _userSlots for the healing
		// animation, while CPU slots are only placed.
		_userSlots = ConfigureSlots(scene.userPlayer, healParticleReference);
		List<BattleEndPopupSlot> _cpuSlots = ConfigureSlots(scene.cpuPlayer, null);

		// The larger side picks the layout: if either side has more than 5 classes, both columns
		// use the 7-slot anchors.
		int maxSlots = Mathf.Max(_userSlots.Count, _cpuSlots.Count);

		PlaceSlots(_userSlots, maxSlots > 5 ? leftSlots7 : leftSlots5);
		PlaceSlots(_cpuSlots, maxSlots > 5 ? rightSlots7 : rightSlots5);

		// This only drops the list's references; the placed CPU slots stay in the hierarchy.
		_cpuSlots.Clear();

		if(maxSlots > 5)
		{
			// In the 7-slot layout, each child sprite on bundleFor5 is moved to bundleFor7, and
			// xpFill is assigned bundleFor7 directly.
			foreach(PPSprite sprite in GetComponentsInChildren<PPSprite>())
			{
				if(sprite.spriteBundle == bundleFor5) sprite.spriteBundle = bundleFor7;
			}
			xpFill.spriteBundle = bundleFor7;
		}

		// The sound requested here is played in OnOpen and released in OnDestroy.
		_victorySound = PPSoundManager.current.RequestSound(victorySound);
	}

	protected override void OnConfigure()
	{
		Player player = Save.Current.Player;

		Utilities.SetText(titleText, Localization.GetMessage(BattleResult.win ? "BattleEnd.Victory" : "BattleEnd.Defeat"));
		goldText.text = "0";

		levelText.text = string.Format(Localization.GetMessage("BattleEnd.Level"), player.Level.ToString());
		xpText.text = string.Format(Localization.GetMessage("BattleEnd.XP"), BattleResult.xp.ToString());

		Rect spriteArea = xpFill.GetSpriteArea();
		// The bar covers only the current level's span, so Level must be at least 1. Example:
		// table XP of 100 and 300 gives a span of 200. A player at 250 XP who gained 80 started at
		// 70 into the span. With a width of 100, the start crop is floor(100*130/200)=65 and the
		// end crop is floor(100*50/200)=25. Clamping cuts the full width when the start lies below
		// the level and nothing when it lies beyond the span.
		_xpDiff = player.LevelTable[player.Level].XP - player.LevelTable[player.Level - 1].XP;
		_startXPCrop = Mathf.Clamp(player.XP - BattleResult.xp - player.LevelTable[player.Level - 1].XP, 0, _xpDiff);
		_startXPCrop = Mathf.FloorToInt(spriteArea.width * (_xpDiff - _startXPCrop) / _xpDiff);
		_endXPCrop = Mathf.Clamp(player.XP - player.LevelTable[player.Level - 1].XP, 0, _xpDiff);
		_endXPCrop = Mathf.FloorToInt(spriteArea.width * (_xpDiff - _endXPCrop) / _xpDiff);
		// The bar first shows pre-battle progress; the coroutine shrinks the right crop down to
		// _endXPCrop.
		xpFill.crop.right = _startXPCrop;
		xpFill.UpdateCrop();

		// The recovery and reward labels start invisible and are faded in by the coroutine.
		recoveryText.text = "0";
		recoveryOpacity.opacity = 0.0f;

		rewardText.textMesh.text = BattleResult.goldPlus.ToString();
		rewardOpacity.opacity = 0.0f;
	}

	protected override void OnOpen()
	{
		// The handler is attached here and detached in OnClose, together with OK.
		okButton.Tap = OnButtonOKTap;

		PPSoundManager.current.StopMusic();
		PPSoundManager.current.PlaySound(_victorySound);
	}

	protected override void OnAppear()
	{
		StartCoroutine("AnimateCoroutine");
	}

	protected override void OnClose()
	{
		okButton.Tap = null;
		OK = null;
	}

	protected override void OnDestroy()
	{
		PPSoundManager.current.ReleaseSound(_victorySound);
		base.OnDestroy();
	}

	private void PlaceSlots(List<BattleEndPopupSlot> slots, Transform[] location)
	{
		// Slots past the anchor count are destroyed. Every other slot is moved to its anchor,
		// parented to it and activated, keeping list order.
		for(int i = 0; i < slots.Count; i++)
		{
			if(i >= location.Length) GameObject.Destroy(slots[i].gameObject);
			else
			{
				Transform t = slots[i].transform;
				t.position = location[i].position;
				t.parent = location[i];
				t.gameObject.SetActive(true);
			}
		}
	}

	private List<BattleEndPopupSlot> ConfigureSlots(BattlePlayer player, GameObject particle)
	{

		// Walks every battle creature whose startPlayer is this player and merges stacks by class
		// name, summing their losses into one slot.
		List<BattleEndPopupSlot> result = new List<BattleEndPopupSlot>(player.totalArmy.Count);

		foreach(CreatureStack stack in BattleScene.current.totalCreatures)
		{
			if(stack.startPlayer != player) continue;

			// Dead stacks are healed for their whole starting count.
			int difference = stack.isDead ? stack.startCount : Mathf.Max(0, stack.startCount - stack.count);

			// Note: I remove creatures with count == 0 (like targeted creatures).
			if(difference == 0)
			{
				// For example, a live stack still at its start count adds nothing.
				continue;
			}

			// Note: summoned creatures are not included into rewards, because you can't buy them anyway.
			if(stack.isSummoned)
			{
				continue;
			}

			// Add creature to heal if it is absent
			int index = result.FindIndex(x => x.creature.className == stack.creature.metadata.className);
			if(index < 0)
			{
				BattleEndPopupSlot slot = (BattleEndPopupSlot)Instantiate(slotPrototype);
				slot.particlePrototype = particle;
				slot.creature = stack.creature.metadata;
				slot.count = difference;
				// The slot's opacity follows the popup's controller, so it fades with the popup.
				slot.opacityController.opacityController = opacityController;
				result.Add(slot);
			}
			// Or update count of existing one
			else result[index].count += difference;
		}

		return result;
	}

	private IEnumerator AnimateCoroutine()
	{
		int coins = 0;
		float time = 0;
		Transform tr = rewardOpacity.transform;
		// The reward label fades in and shrinks from scale 2.5 to 1 over 0.5 s. The final values
		// are set after the loop because the last frame's t stays below 1.
		while(time < 0.5f)
		{
			float t = time / 0.5f;
			float scale = Mathf.Lerp(2.5f, 1.0f, t);
			rewardOpacity.opacity = Mathf.Lerp(0.0f, 1.0f, t);
			tr.localScale = new Vector3(scale, scale, 1.0f);
			yield return null;
			time += Time.deltaTime;
		}
		tr.localScale = Vector3.one;
		rewardOpacity.opacity = 1.0f;

		// Counting runs at 500 gold per second, capped at 3 s: 750 gold takes 1.5 s and 2000 takes
		// 3 s. With zero gold the loop is skipped.
		float totalTime = Mathf.Min(3.0f, BattleResult.goldPlus / 500.0f);
		time = 0;
		int startCoins = coins;
		while(time < totalTime)
		{
			float t = time / totalTime;
			int newCoins = PPUtilities.LerpInt(startCoins, BattleResult.goldPlus, t);
			if(newCoins != coins)
			{
				coins = newCoins;
				goldText.text = coins.ToString();
			}
			yield return null;
			time += Time.deltaTime;
		}
		// fix calculation leaks
		if(coins != BattleResult.goldPlus)
		{
			// The loop ends before t reaches 1, so the exact total is written here.
			coins = BattleResult.goldPlus;
			goldText.text = coins.ToString();
		}

		// noHealing skips the recovery label, the cost count-down and the heal effects.
		if(!noHealing)
		{
			time = 0;
			tr = recoveryOpacity.transform;
			while(time < 0.5f)
			{
				float t = time / 0.5f;
				float scale = Mathf.Lerp(2.5f, 1.0f, t);
				recoveryOpacity.opacity = Mathf.Lerp(0.0f, 1.0f, t);
				tr.localScale = new Vector3(scale, scale, 1.0f);
				yield return null;
				time += Time.deltaTime;
			}
			tr.localScale = Vector3.one;
			recoveryOpacity.opacity = 1.0f;

			// calculate healing time
			int totalLeadership = 0;
			// healPosition becomes each slot's cumulative share of leadership times count. Slots
			// worth 30 and 20 get 0.6 and 1.0, so each one heals when the animation progress
			// passes its share.
			for(int i = 0; i < _userSlots.Count; i++)
			{
				totalLeadership += _userSlots[i].creature.leadership * _userSlots[i].count;
				_userSlots[i].healPosition = totalLeadership;
			}
			for(int i = 0; i < _userSlots.Count; i++)
			{
				_userSlots[i].healPosition /= totalLeadership;
			}

			// heal creatures and change balance
			totalTime = Mathf.Min(3.0f, BattleResult.goldMinus / 500.0f);
			// The duration comes from goldMinus at the same 500 per second, capped at 3 s. The
			// gold text moves from goldPlus to gold while the recovery text counts down to
			// -goldMinus.
			time = 0;
			startCoins = coins;
			int coins2 = 0;
			int startCheckSlot = 0;
			while(time < totalTime)
			{
				float t = time / totalTime;
				int newCoins = PPUtilities.LerpInt(startCoins, BattleResult.gold, t);
				if(newCoins != coins)
				{
					coins = newCoins;
					goldText.text = coins.ToString();
				}
				newCoins = PPUtilities.LerpInt(0, BattleResult.goldMinus, t);
				if(newCoins != coins2)
				{
					coins2 = newCoins;
					recoveryText.text = (-coins2).ToString();
				}
				// Heals in list order every slot whose position is at or below t. startCheckSlot
				// makes sure each slot heals only once.
				while(startCheckSlot < _userSlots.Count)
				{
					if(_userSlots[startCheckSlot].healPosition > t) break;
					_userSlots[startCheckSlot].Heal();
					startCheckSlot++;
				}
				yield return null;
				time += Time.deltaTime;
			}
			// fix calculation leaks
			if(coins != BattleResult.gold)
			{
				// The text is snapped to the exact values because the loop stops short of t = 1.
				goldText.text = BattleResult.gold.ToString();
			}
			if(coins2 != BattleResult.goldMinus)
			{
				recoveryText.text = (-BattleResult.goldMinus).ToString();
			}
			// Slots not yet reached are healed here, such as the last one at 1.0, or every slot
			// when goldMinus is 0 and the loop never ran.
			while(startCheckSlot < _userSlots.Count)
			{
				_userSlots[startCheckSlot].Heal();
				startCheckSlot++;
			}
			_userSlots.Clear();
		}

		int crop = _startXPCrop;
		float cropDelta = 0.0f;
		// The crop shrinks by 100 px per second, so going from 65 to 25 takes about 0.4 s. The
		// loop does not run when start equals end.
		while(crop > _endXPCrop)
		{
			yield return null;
			cropDelta += Time.deltaTime * 100.0f;
			crop = Mathf.Max(_endXPCrop, _startXPCrop - Mathf.FloorToInt(cropDelta));
			if(xpFill.crop.right != crop)
			{
				xpFill.crop.right = crop;
				xpFill.UpdateCrop();
			}
		}

		// Level up
		Player player = Save.Current.Player;
		// ShouldLevelUp gives the number of levels gained. The new level label scales in over 0.5
		// s while its colour blends in HSB toward levelText's colour and the old label fades out.
		int levels = player.ShouldLevelUp();
		if(levels > 0)
		{
			newLevelText.text = string.Format(Localization.GetMessage("BattleEnd.Level"), (player.Level + levels).ToString());

			time = 0;
			tr = newLevelText.transform;
			HSBColor startColor = HSBColor.FromColor(newLevelText.color);
			HSBColor endColor = HSBColor.FromColor(levelText.color);
			while(time < 0.5f)
			{
				yield return null;
				time += Time.deltaTime;
				float t = time / 0.5f;
				float scale = Mathf.Lerp(2.5f, 1.0f, t);
				tr.localScale = new Vector3(scale, scale, 1.0f);
				newLevelText.opacity = t;
				newLevelText.color = HSBColor.Lerp(startColor, endColor, t).ToColor();
				levelText.opacity = 1.0f - t;
			}
			tr.localScale = Vector3.one;
			newLevelText.opacity = 1.0f;
			newLevelText.color = levelText.color;
			levelText.opacity = 0.0f;
		}

		// xpText is made fully visible once all stages are done.
		xpText.opacity = 1.0f;
	}

	private void OnButtonOKTap(PPButtonBase button)
	{
		// OK runs before Close, while the popup is still open.
		if(OK != null)
		{
			OK();
		}

		Close(button);
	}
}
