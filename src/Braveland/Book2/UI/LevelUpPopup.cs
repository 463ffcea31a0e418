/*
 * Level-up screen that applies one level gain as soon as it is configured: it shows the new level
 * and leadership gain, grants skill points and saves, then plays its sound when opened. Its button
 * either just closes, while more levels are still due, or replaces this popup with the skill
 * popup.
 */
using System.Collections;
using Braveland.Book2.GameData;
using Braveland.GameData;
using UnityEngine;
using Player = Braveland.Book2.GameData.Player;
using Tables = Braveland.GameData.Tables;

namespace Braveland.Book2.UI
{
	public class LevelUpPopup : Popup
	{
		public TextMesh level;
		public TextMesh leadership;
		[PPSoundAlias]
		public string sound;
		public PPButtonBase button;
		public TextMesh rewardText;
		public Popup skillPopupPrototype;
		
		PPSound _sound;
		bool _locked;
		
		protected override void OnConfigure()
		{
			base.OnConfigure();
			var player = Player.Current;
			level.text = (player.Level + 1).ToString();
			// The gain is the difference between the next and current level rows; for example,
			// leadership 10 and 13 shows +3. It is read before LevelUp changes Level.
			leadership.SetText(Tables.Attributes[0].GetLocalizedTitle() + " +" + (player.LevelTable[player.Level + 1].Leadership - player.LevelTable[player.Level].Leadership));
			// Points are computed for the current level before LevelUp applies them, so the text
			// shows the points granted.
			var skillPoints = player.GetSkillPointsToLevelUp(player.Level);
			rewardText.SetText(PPTech.PPText.Wrap(PPTech.Localization.GetMessageFormat("LevelUp.NewSkillPoints", skillPoints.ToString()), 20));
			player.LevelUp(skillPoints);
			Save.Current.Store();
			_sound = PPSoundManager.current.RequestSound(sound);
		}
		
		protected override void OnOpen()
		{
			base.OnOpen();
			PPSoundManager.current.PlaySound(_sound);
			button.Tap = OnButtonTap;
		}
		
		protected override void OnDestroy()
		{
			base.OnDestroy();
			PPSoundManager.current.ReleaseSound(_sound);
		}
		
		void OnButtonTap(PPButtonBase button)
		{
			if(_locked)
				return;
			
			_locked = true;
			
			// While ShouldLevelUp still reports pending levels, the popup closes plainly; the
			// skill popup opens only when none remain.
			if(Player.Current.ShouldLevelUp() > 0)
			{
				Close(button);
				return;
			}
			
			var popup = (Popup) Instantiate(skillPopupPrototype, transform.position, Quaternion.identity);
			transform.Translate(0, 0, 5);
			popup.gameObject.SetActive(true);
			StartCoroutine(WaitForPopup(popup));
		}
		
		IEnumerator WaitForPopup(Popup popup)
		{
			do
				yield return null;
			while(!popup.isVisible);
			
			Close();
		}
	}
}
