/*
 * Skill tree popup that builds one slot per skill whose id matches a child of the slots container
 * and whose gating variable is set, shows the remaining skill points, and lets the player open a
 * tooltip per slot and learn the skill from it. Branches unlocked but not yet shown are animated
 * once on appear. StartLogic then wires the buttons and either runs the first-time tutorial or
 * starts the tooltip watcher. Learning checks the prerequisite and points, deducts the cost, saves
 * and refreshes every slot. SkillsPopupSlot holds a slot's id and table index and derives its look
 * from player skills and save variables.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Braveland.Book2.GameData;
using Braveland.GameData;
using PPTech;
using UnityEngine;
using Player = Braveland.Book2.GameData.Player;
using Tables = Braveland.Book2.GameData.Tables;

namespace Braveland.Book2.UI
{
	public class SkillsPopup : Popup
	{
		public const string TutorialId = "skills";

		public Transform slotsContainer;
		public SkillsPopupSlot slotPrototype;
		public SkillTooltip tooltipPrototype;
		public GameObject learnEffectPrototype;
		public PPButtonBase okButton;
		public PPButtonBase armyButton;
		public PPButtonBase heroButton;
		public PPTextMesh starsText;
		public SkillsPopupBranch[] branches;
		public Material flashMaterial;
		public PPOpacityController[] tutorialArrows;

		/// <summary>
		/// Filled in OnConfigure in the reverse order of the container's children.
		/// </summary>
		List<SkillsPopupSlot> _slots;
		bool _locked;
		Tooltip _tooltip;

		/// <summary>
		/// Indices of branches to animate and their slots. Both stay null when nothing is pending,
		/// which OnAppear uses to choose between the animation and StartLogic.
		/// </summary>
		List<int> _animate;
		List<SkillsPopupSlot> _animateSlots;
		bool _tutorialMode;
		BattleTutorialMessage _tutorialMsg;

		protected override void OnConfigure()
		{
			var variables = Save.Current.Variables;
			var skillDefinitions = Tables.Skills;
			
			_slots = new List<SkillsPopupSlot>(slotsContainer.childCount);
			
			for(var i = slotsContainer.childCount - 1; i >= 0; i--)
			{
				var t = slotsContainer.GetChild(i);
				var name = t.name;
				
				for(var j = 0; j < skillDefinitions.Length; j++)
				{
					var def = skillDefinitions[j];
					if(def.Id != name)
						continue;
					
					// Skills gated behind an unset variable get no slot at all, so _slots holds
					// only reachable skills.
					if(!string.IsNullOrEmpty(def.Variable) && !variables.Data.Bool(def.Variable))
						continue;
					
					var slot = (SkillsPopupSlot) Instantiate(slotPrototype, t.position, Quaternion.identity);
					slot.transform.parent = t;
					slot.id = name;
					slot.index = j;
					slot.opacityController.opacityController = opacityController;
					slot.Configure();
					slot.gameObject.SetActive(true);
					_slots.Add(slot);
					
					break;
				}
			}
			Refresh();
			
			for(var i = 0; i < branches.Length; i++)
			{
				var varExists = variables.Data.Bool(branches[i].variable);
				if(!varExists)
				{
					branches[i].branchSprite.opacity = 0;
					branches[i].lockSprite.opacity = 1;
					continue;
				}

				// Setting animatedVariable here means a later configure with the same variables
				// shows the branch as already revealed instead of animating it.
				var varAnimState = variables.Data.Bool(branches[i].animatedVariable);
				if(!varAnimState)
				{
					variables.Data[branches[i].animatedVariable] = true;
					if(_animate == null)
					{
						_animate = new List<int>(1);
						_animateSlots = new List<SkillsPopupSlot>();
					}
					_animate.Add(i);
					
					for(var j = 0; j < Tables.Skills.Length; j++)
					{
						if(Tables.Skills[j].Variable == branches[i].variable)
						{
							// This branch's variable was checked true above, so its skills have
							// slots; they stay hidden until the reveal.
							var sl = slotsContainer.Find(Tables.Skills[j].Id).GetComponentInChildren<SkillsPopupSlot>();
							sl.opacityController.opacity = 0;
							_animateSlots.Add(sl);
						}
					}
					
					// The unlocked branch starts with the locked look so the animation can reveal
					// it.
					branches[i].branchSprite.opacity = 0;
					branches[i].lockSprite.opacity = 1;
				}
				else
				{
					branches[i].branchSprite.opacity = 1;
					branches[i].lockSprite.opacity = 0;
				}
			}
		}
		
		protected override void OnOpen()
		{
			Save.Current.Player.NotifyHero = false;
		}

		protected override void OnAppear()
		{
			if(_animate != null)
				StartCoroutine(AnimateBranches());
			else
				StartLogic();
		}
		
		IEnumerator AnimateBranches()
		{
			var sprites = new List<PPSprite>(_animate.Count * 4);

			for(var i = 0; i < _animate.Count; i++)
				sprites.Add(branches[_animate[i]].lockSprite);
			
			var flash = AnimatedFader.Create(transform.position.z - 10, flashMaterial);
			flash.gameObject.layer = gameObject.layer;
			flash.opacity = 0;
			flash.UpdateCamera();
			float flashTime = 0;

			var time = 0f;
			// Lock sprites brighten from black to white over one second. The flash starts at 0.85
			// s and is fully opaque at 1.1 s; at 0.95 s it is (0.95 - 0.85) / 0.25 = 0.4.
			while(time < 1)
			{
				var t = time / 1;
				var color = new Color(t, t, t);
				for(var i = sprites.Count - 1; i >= 0; i--)
					sprites[i].color = color;
				flash.opacity = Mathf.Clamp01((flashTime - 0.85f) / 0.25f);
				
				yield return null;
				time += Time.deltaTime;
				flashTime += Time.deltaTime;
			}
			for(var i = sprites.Count - 1; i >= 0; i--)
				sprites[i].color = Color.white;
			// Runs on after the colour fade until the flash is fully opaque, so the swap below
			// happens under full flash.
			while(flashTime - 0.85f < 0.25f)
			{
				flash.opacity = Mathf.Clamp01((flashTime - 0.85f) / 0.25f);
				
				yield return null;
				flashTime += Time.deltaTime;
			}
			
			for(var i = 0; i < _animate.Count; i++)
				branches[_animate[i]].branchSprite.opacity = 1;
			
			for(var i = sprites.Count - 1; i >= 0; i--)
				sprites[i].opacity = 0;
			sprites.Clear();
			
			for(var i = 0; i < _animate.Count; i++)
			{
				var s = branches[_animate[i]].branchLockSprite;
				s.opacity = 1;
				sprites.Add(s);
			}
			
			// Slots whose cost was shown by Refresh hide it so it can fade in below. Other slots
			// are dropped from the list, which the backward loop allows, and they only become
			// visible.
			for(var i = _animateSlots.Count - 1; i >= 0; i--)
			{
				_animateSlots[i].opacityController.opacity = 1;
				if(_animateSlots[i].cost.opacity >= 1)
					_animateSlots[i].cost.opacity = 0;
				else
					_animateSlots.RemoveAt(i);
			}

			yield return new WaitForSeconds(0.1f);

			time = 0;
			flashTime = 0;
			// Branch lock overlays fade out and costs fade in over one second, while the flash
			// fades out over the first 0.25 s.
			while(time < 1)
			{
				var t = time / 1;
				for(var i = sprites.Count - 1; i >= 0; i--)
					sprites[i].opacity = 1 - t;
				for(var i = _animateSlots.Count - 1; i >= 0; i--)
					_animateSlots[i].cost.opacity = t;
				
				flash.opacity = Mathf.Clamp01(1 - flashTime / 0.25f);
				
				yield return null;
				time += Time.deltaTime;
				flashTime += Time.deltaTime;
			}
			for(var i = sprites.Count - 1; i >= 0; i--)
				sprites[i].opacity = 0;
			for(var i = _animateSlots.Count - 1; i >= 0; i--)
				_animateSlots[i].cost.opacity = 1;
			while(flashTime < 0.25f)
			{
				flash.opacity = Mathf.Clamp01(1 - flashTime / 0.25f);
				
				yield return null;
				flashTime += Time.deltaTime;
			}
			
			Destroy(flash.gameObject);
			sprites.Clear();
			_animateSlots.Clear();
			// Nulling the lists means _animate no longer signals a pending animation.
			_animateSlots = null;
			_animate.Clear();
			_animate = null;
			
			StartLogic();
		}

		void StartLogic()
		{
			okButton.Tap = OnCloseTap;
			heroButton.Tap = OnHeaderTabTap;
			armyButton.Tap = OnHeaderTabTap;
			
			var save = Save.Current;
			var player = Player.Current;
			// The tutorial runs only when it is neither disabled nor completed and the player has
			// points but no skills.
			if(!save.Progress.disableTutorial && !save.Progress.completedTutorials.Contains(TutorialId) && player.AvailableSkillPoints > 0 && player.Skills.Count == 0)
				StartTutorial();
			else
			{
				for(var i = 0; i < _slots.Count; i++)
					_slots[i].button.Tap = OnSlotTap;

				// Started by name so OnClose can stop it with the same string.
				StartCoroutine("CheckTooltips");
			}
		}
		
		void StartTutorial()
		{
			_tutorialMode = true;
			
			okButton.ShouldReceiveInput = false;
			heroButton.ShouldReceiveInput = false;
			armyButton.ShouldReceiveInput = false;
			
			StartCoroutine(TutorialCoroutine());
		}

		void StopTutorial()
		{
			var save = Save.Current;
			save.Progress.completedTutorials.Add(TutorialId);
			save.Store();
			
			_tutorialMode = false;
			
			okButton.ShouldReceiveInput = true;
			heroButton.ShouldReceiveInput = true;
			armyButton.ShouldReceiveInput = true;
			
			if(_tutorialMsg)
			{
				_tutorialMsg.Close();
				_tutorialMsg = null;
			}
		}

		IEnumerator TutorialCoroutine()
		{
			var pos = transform.position;
			pos.z -= 4.5f;
			var msg = (BattleTutorialMessage) Instantiate(WorldMap.current.tutorialMessagePrototype, pos, Quaternion.identity);
			msg.SetLocalizedText("Tutorial2.Skills.1", Localization.GetMessage("Tutorial2.Skills.1"));
			
			// Slot taps are not wired yet, so slots ignore taps during the first message and the
			// three-second wait.
			while(!msg.isVisible)
				yield return null;
			
			yield return new WaitForSeconds(3);
			
			msg.Close();
			
			_tutorialMsg = (BattleTutorialMessage) Instantiate(WorldMap.current.tutorialMessagePrototype, pos, Quaternion.identity);
			_tutorialMsg.SetLocalizedText("Tutorial2.Skills.2", Localization.GetMessage("Tutorial2.Skills.2"));
			
			for(var i = 0; i < tutorialArrows.Length; i++)
			{
				// The arrows join the persistent message and share its opacity, so they vanish
				// when StopTutorial closes it. Emptying the array keeps them from being moved
				// again.
				tutorialArrows[i].transform.parent = _tutorialMsg.transform;
				tutorialArrows[i].opacityController = _tutorialMsg.opacityController;
				tutorialArrows[i].gameObject.SetActive(true);
			}
			tutorialArrows = new PPOpacityController[0];
			
			yield return new WaitForSeconds(0.5f);
			
			for(var i = 0; i < _slots.Count; i++)
				_slots[i].button.Tap = OnSlotTap;

			StartCoroutine("CheckTooltips");
		}
		
		protected override void OnClose()
		{
			okButton.Tap = null;
			armyButton.Tap = null;
			heroButton.Tap = null;
			for(var i = 0; i < _slots.Count; i++)
				_slots[i].button.Tap = null;
			
			StopCoroutine("CheckTooltips");
			
			if(_tooltip)
			{
				_tooltip.Close();
				_tooltip = null;
			}
		}

		void OnSlotTap(PPButtonBase button)
		{
			if(_locked)
				return;
			
			// The first slot tap ends the tutorial, marking it completed and saving.
			if(_tutorialMode)
				StopTutorial();
			
			if(_tooltip)
			{
				_tooltip.Close();
				_tooltip = null;
			}
			
			var player = Player.Current;
			var skills = Tables.Skills;
			var slot = (SkillsPopupSlot) button.ComponentReference;
			var learned = player.Skills.Contains(slot.id);
			var canLearn = !learned && slot.IsEnabled();
			// A slot that is neither learned nor learnable opens no tooltip; any previous tooltip
			// has already been closed.
			if(!learned && !canLearn)
				return;
			
			var hasPoints = player.AvailableSkillPoints >= skills[slot.index].Cost;
			
			var pos = slot.transform.position;
			pos.z -= 3;
			var tooltip = (SkillTooltip) Instantiate(tooltipPrototype, pos, Quaternion.identity);
			tooltip.titleKey = "WizardSkills." + slot.id + ".Title";
			tooltip.text = Localization.GetMessage("WizardSkills." + slot.id + ".Description");
			// The learn button is wired only in the final branch; in the other two cases
			// SkillTooltip.Configure hides it.
			if(learned)
				tooltip.message = Localization.GetMessage("WizardSkills.AlreadyLearned");
			else if(!hasPoints)
				tooltip.message = Localization.GetMessage("WizardSkills.NotEnoughPoints");
			else
			{
				tooltip.button.ObjectReference = tooltip.gameObject;
				tooltip.button.ComponentReference = slot;
				tooltip.button.Tap = OnLearnTap;
			}
			tooltip.cost = Tables.Skills[slot.index].Cost;
			tooltip.gameObject.SetActive(true);
			_tooltip = tooltip;
		}
		
		void OnLearnTap(PPButtonBase button)
		{
			// Closes the tooltip only if it is still the current one.
			var tooltip = button.ObjectReference.GetComponent<Tooltip>();
			if(_tooltip == tooltip)
			{
				_tooltip.Close();
				_tooltip = null;
			}
			
			if(_locked)
				return;
			
			var slot = (SkillsPopupSlot) button.ComponentReference;
			var player = Player.Current;
			var skills = Tables.Skills;
			// Repeats the tooltip's checks at the moment of learning; any failing check learns
			// nothing.
			if(player.Skills.Contains(skills[slot.index].Id))
				return;
			
			if(!slot.IsEnabled())
				return;
			
			if(player.AvailableSkillPoints < skills[slot.index].Cost)
				return;
			
			// Effects run only when Add reports a new entry. For example, 3 points and cost 2
			// leave 1, which Refresh writes to starsText, and slots whose DependsOn is this skill
			// switch to the learnable look.
			if(player.Skills.Add(skills[slot.index].Id))
			{
				var oa = skills[slot.index].OnAchieve;
				if(oa != null)
					oa(player);
				player.AvailableSkillPoints -= skills[slot.index].Cost;
				Save.Current.Store();
				
				var pos = slot.transform.position;
				pos.z -= 3;
				Instantiate(learnEffectPrototype, pos, Quaternion.identity);
				
				Refresh();
			}
		}
		
		void OnHeaderTabTap(PPButtonBase button)
		{
			if(_locked)
				return;
			
			_locked = true;
			// ComponentReference is the popup to open. This one moves 5 units back in z and stays
			// locked until WaitForPopup closes it once the new one is visible.
			var popup = (Popup) Instantiate(button.ComponentReference, transform.position, Quaternion.identity);
			transform.Translate(0, 0, 5);
			popup.gameObject.SetActive(true);
			StartCoroutine(WaitForPopup(popup));
		}
		
		void OnCloseTap(PPButtonBase button)
		{
			if(_locked)
				return;
			
			Close(button);
		}
		
		IEnumerator CheckTooltips()
		{
			while(true)
			{
				if(_tooltip)
				{
					var touches = touchLayer.Touches;
					for(var i = 0; i < touches.Count; i++)
					{
						// Any touch that begins anywhere on the layer closes the open tooltip.
						if(touches[i].State == PPTouchState.Began)
						{
							_tooltip.Close();
							_tooltip = null;
							break;
						}
					}
				}

				yield return null;
			}
		}
		
		IEnumerator WaitForPopup(Popup popup)
		{
			do
				yield return null;
			while(!popup.isVisible);
			
			Close();
		}
		
		void Refresh()
		{
			starsText.text = Player.Current.AvailableSkillPoints.ToString();
			for(var i = 0; i < _slots.Count; i++)
				_slots[i].Refresh();
		}
	}
	
	public sealed class SkillsPopupSlot : MonoBehaviour
	{
		public PPSprite icon;
		public PPSpriteButton button;
		public PPOpacityController opacityController;
		public PPOpacityController cost;
		public PPTextMesh costText;
		
		[NonSerialized]
		public string id;
		[NonSerialized]
		public int index;

		public void Configure()
		{
			var defs = Tables.Skills;
			costText.text = defs[index].Cost.ToString();
		}

		public void Refresh()
		{
			var player = Player.Current;
			// There are three looks: a learned skill gets the gold frame and no cost, a learnable
			// one gets the default icon with its cost, and any other gets the remaining sprite
			// with no cost.
			if(player.Skills.Contains(id))
			{
				icon.Play("frame_gold");
				cost.opacity = 0;
			}
			else if(IsEnabled())
			{
				icon.Play(null);
				cost.opacity = 1;
			}
			else
			{
				icon.Play("zaglushka");
				cost.opacity = 0;
			}
		}

		public bool IsEnabled()
		{
			var defs = Tables.Skills;
			// Learnable means the prerequisite skill is learned (or there is none) and the gating
			// variable is true (or there is none). Points are not considered here.
			return (string.IsNullOrEmpty(defs[index].DependsOn) || Player.Current.Skills.Contains(defs[index].DependsOn)) && (string.IsNullOrEmpty(defs[index].Variable) || Save.Current.Variables.Data.Bool(defs[index].Variable));
		}
	}
}
