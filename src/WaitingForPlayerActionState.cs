/*
 * A battle state that waits for the player to choose what the current creature does, then writes
 * the choice into scene.playerAction and scene.targetTile. Logic first replays a stored follow-up
 * left by a previous move-then-act choice; otherwise it marks tile accents and valid targets, then
 * polls the UI buttons, the special panel, field touches and long-press unit info each frame until
 * something sets _finish. Wait, OnPlayerSpellSelect and OnPlayerSpecialClose are called from
 * outside and change the _waitForRage and _finish flags. FinishLogic undoes the highlighting, and
 * BuildPerimeter draws a dotted outline around the tiles at a given range.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using RalteNex;

public class WaitingForPlayerActionState : BattleStateBase {
	/// <summary>
	/// Single shared instance, so every field below keeps its value between runs of Logic.
	/// </summary>
	public static readonly WaitingForPlayerActionState instance = new WaitingForPlayerActionState();

	/// <summary>
	/// One hex edge of a perimeter tile; direction indexes Utilities.Directions (0 to 5, or -1 once
	/// drawn), and prev and next index neighbouring segments in _perimeterUtility, with -1 meaning
	/// none.
	/// </summary>
	private struct PerimeterSegment {
		public IntVector2 tile;
		public int direction, prev, next;
	}

	/// <summary>
	/// Seconds a touch must stay on a creature's help button before its full info popup opens.
	/// </summary>
	const float TouchHoldTime = 0.5f;

	/// <summary>
	/// The field touch currently retained, and the tile under it when it began; a tap only counts
	/// if it ends on that same tile.
	/// </summary>
	PPTouchInfo touch;
	FieldTile touchedTile, hoverTile;
	bool _allowMovement;
	bool _meleeAction;
	bool _waitForRage;

	AlertPopup _info;
	PromptPopup _escape;
	bool _finish;
	/// <summary>
	/// Second half of a move-then-act choice: after the Move is carried out, the next Logic run
	/// issues this action against _storedTarget without waiting for input.
	/// </summary>
	BattleScenePlayerAction _storedAction;
	FieldTile _storedTarget;
	bool _openPlayerSpecial;
	bool _showBars;
	bool _showBarsByTap;
	bool _showBarsEye;

	PerimeterSegment[] _perimeterUtility;
	int _perimeterCount = 0;
	GameObject _perimeter;
	/// <summary>
	/// Records whether StartWaitingState ran, so FinishWaitingState is only paired with a matching
	/// start.
	/// </summary>
	bool _firedWaitState = false;
	/// <summary>
	/// Captured at the start of Logic because scene.currentAction can be replaced while waiting,
	/// for example by OnPlayerSpellSelect.
	/// </summary>
	ActionBase _currentAction;

	[System.NonSerialized] PPTouchInfo _infoTouch;
	[System.NonSerialized] CreatureStack _infoTouchStack;
	[System.NonSerialized] float _infoTouchTimeLeft;

	/// <summary>
	/// A stored follow-up belongs to the previous creature, so it is dropped here.
	/// </summary>
	public override void NewCreature() {
		_storedTarget = null;
	}
	public override IEnumerator Logic() {
		_firedWaitState = false;
		_currentAction = scene.currentAction;
		// A stored Action is rechecked, because the target may have moved or died during the move;
		// a stored Activate is issued unchecked. Either way the stored target is cleared, so it is
		// tried only once.
		if (_storedTarget != null) {
			if (_storedAction == BattleScenePlayerAction.Action) {
				if (scene.currentAction != null && scene.currentAction.IsAvailable() && scene.currentAction.CanTarget(_storedTarget)) {
					scene.targetTile = _storedTarget;
					scene.playerAction = BattleScenePlayerAction.Action;
					_storedTarget = null;
					yield break;
				}
			} else if (_storedAction == BattleScenePlayerAction.Activate) {
				scene.targetTile = _storedTarget;
				scene.playerAction = BattleScenePlayerAction.Activate;
				_storedTarget = null;
				yield break;
			}
			_storedTarget = null;
		}
		scene.RealignStacks();
		hoverTile = null;
		// Movement is only offered while the creature's default action is current and the special
		// button is not selected.
		_allowMovement = scene.currentAction == scene.currentStack.creature.GetDefaultAction() && !scene.specialButton.isSelected;
		_meleeAction = scene.currentAction != null && scene.currentAction is ActionMelee;
		SetAccents();
		// Must follow SetAccents, because it overwrites accents and retypes valid target tiles as
		// Action in scene.map.
		SetActionTargets();
		_currentAction.StartWaitingState(this);
		_firedWaitState = true;
		scene.ShowIndication();
		_waitForRage = false;
		_finish = false;
		scene.killAll = false;
		scene.kill = null;

		// Releases any long-press touch still held from a previous run before tracking starts
		// again.
		if (_infoTouch != null) {
			_infoTouch.Release();
		}
		_infoTouch = null;
		_infoTouchStack = null;
		_infoTouchTimeLeft = 0;

		_showBarsEye = scene.eyeButton.isSelected;

		RefreshBars();
		do {
			scene.skipPhase = false;
			if (scene.tutorial != null) {
				while (scene.tutorial.ProcessPhase(scene, BattleTutorialPhase.SelectStart)) yield return null;
			}
			if (scene.skipPhase) _finish = true;
			while (!_finish) {
				yield return null;
				// While the rage panel or an info popup is open, input is ignored for that frame.
				if (_waitForRage || _info) ;
				else if (_escape) {
					// The escape prompt is polled every frame until the player confirms.
					if (_escape.currentEvent == "yes") {
						scene.playerAction = BattleScenePlayerAction.Exit;
						_finish = true;
						break;
					}
				}
				else {
					_openPlayerSpecial = false;
					if (ProcessUI()) {
						_finish = true;
						break;
					}
					// Set by OnRageTap inside ProcessUI; the player's special coroutine runs here
					// one step per frame.
					if (_openPlayerSpecial) {
						IEnumerator openSpecial = scene.currentPlayer.ProcessSpecialButton(this);
						if (openSpecial != null) {
							while (openSpecial.MoveNext()) yield return openSpecial.Current;
						}
					}
					// ProcessTouch runs before ProcessUnitInfoTouch, so the touch it has just
					// retained is the one the long-press check examines.
					if (ProcessTouch()) {
						_finish = true;
						break;
					}

					CreatureMetadata showUnitInfoMetadata = null;
					CreatureMetadata m = ProcessUnitInfoTouch();
					// The popup blocks the loop until it is destroyed.
					if (showUnitInfoMetadata || m) {
						UnitInfoFullPopup popup = scene.ShowUnitInfoFull(showUnitInfoMetadata ? showUnitInfoMetadata : m);
						while (popup) yield return null;
					}
				}
			}
			if (scene.tutorial != null) {
				BattleScenePlayerAction tempAction = BattleScenePlayerAction.None;
				FieldTile tempTarget = null;
				// The tutorial is shown the intended final action and target instead of the
				// intermediate Move; if it leaves them alone, the Move is restored, and if it
				// changed them the stored follow-up is dropped.
				if (_storedTarget != null) {
					tempAction = scene.playerAction;
					tempTarget = scene.targetTile;
					scene.playerAction = _storedAction;
					scene.targetTile = _storedTarget;
				}
				while (scene.tutorial.ProcessPhase(scene, BattleTutorialPhase.SelectEnd)) yield return null;
				if (_storedTarget != null) {
					if (scene.playerAction == _storedAction && scene.targetTile == _storedTarget) {
						scene.playerAction = tempAction;
						scene.targetTile = tempTarget;
					}
					else {
						_storedAction = BattleScenePlayerAction.None;
						_storedTarget = null;
					}
				}
			}
			// Finishing without a chosen action, such as a tap on an Action tile that did nothing,
			// goes round the outer loop again and waits once more.
			if (scene.playerAction == BattleScenePlayerAction.None) _finish = false;
			else if (_finish) break;
		} while (true);
		FinishLogic();
	}

	public void Wait() {
		_waitForRage = true;
	}
	/// <summary>
	/// A spell that needs no target is issued at once with no tile; otherwise the scene moves on to
	/// spell targeting. Either way waiting ends.
	/// </summary>
	public void OnPlayerSpellSelect(Spell spell) {
		scene.currentAction = spell;
		if (spell && !spell.RequiresTargeting()) {
			scene.playerAction = BattleScenePlayerAction.Action;
			scene.targetTile = null;
		}
		else {
			scene.playerAction = BattleScenePlayerAction.SelectSpell;
		}
		_finish = true;
		_waitForRage = false;
	}
	public void OnPlayerSpecialClose() {
		_waitForRage = false;
	}

	/// <summary>
	/// Tracks one retained touch. After TouchHoldTime of holding, it asks for exclusive ownership
	/// of the touch and returns the creature's metadata if the touch is still on that creature's
	/// help button. Otherwise it returns null.
	/// </summary>
	CreatureMetadata ProcessUnitInfoTouch() {
		if (_infoTouch != null) {
			// Once the touch has ended, tracking resets, so a new hold can start.
			if (_infoTouch.State == PPTouchState.Taken || _infoTouch.State == PPTouchState.Missed) {
				_infoTouch.Release();
				_infoTouch = null;
				_infoTouchStack = null;
			} else if (_infoTouchTimeLeft > 0) {
				_infoTouchTimeLeft -= Time.deltaTime;
				if (_infoTouchTimeLeft <= 0) {
					if (_infoTouch.UpgradeToExclusive() && _infoTouchStack && _infoTouchStack.indication.helpButton.CheckPosition(_infoTouch.Position)) {
						return _infoTouchStack.creature.metadata;
					}
				}
			}
		}
		if (_infoTouch == null && touch != null && touch.State == PPTouchState.Active) {
			List<CreatureStack> stacks = scene.aliveCreatures;
			// Searches from the end of the list, so the last matching creature wins where help
			// buttons overlap.
			for (int i = stacks.Count - 1; i >= 0; --i) {
				CreatureStack st = stacks[i];
				if (st.indication.helpButton.CheckPosition(touch.Position)) {
					_infoTouch = touch.Retain();
					_infoTouchStack = st;
					_infoTouchTimeLeft = TouchHoldTime;
					break;
				}
			}
			// A hold on a visible tile with no help button is still retained and upgraded to
			// exclusive after the delay, but with no stack nothing is returned.
			if (!_infoTouchStack) {
				FieldTile fieldTile = scene.field.GetTileAtPosition(touch.Position);
				if (fieldTile != null && !fieldTile.isHidden) {
					_infoTouch = touch.Retain();
					_infoTouchTimeLeft = TouchHoldTime;
				}
			}
		}
		return null;
	}
	/// <summary>
	/// Returning false keeps the state waiting when the special action is unavailable, showing its
	/// reason if there is one.
	/// </summary>
	bool OnSpecialSelectTap() {
		if (!scene.specialButton.action.IsAvailable()) {
			if (scene.specialButton.action.HasAvailabilityDescription()) {
				_info = AlertPopup.Create(20.0f, scene.specialButton.action.GetAvailabilityDescription());
				_info.gameObject.SetActive(true);
			}
			return false;
		}
		scene.playerAction = BattleScenePlayerAction.SelectSpecialAction;
		return true;
	}
	bool OnSpecialSelectUntap() {
		scene.playerAction = BattleScenePlayerAction.SelectDefaultAction;
		return true;
	}
	void OnEscapeTap() {
		_escape = PromptPopup.Create(20.0f, Localization.GetMessage("Popups.EscapeBattlePrompt"));
		_escape.gameObject.SetActive(true);
	}
	bool IsRageSelected() {
		// An action with no owning stack is treated as the rage action.
		return scene.currentAction != null && scene.currentAction.owner == null;
	}
	/// <summary>
	/// A second tap on rage goes back to the default action; otherwise the special panel is opened
	/// by Logic.
	/// </summary>
	bool OnRageTap() {
		if (IsRageSelected()) {
			scene.playerAction = BattleScenePlayerAction.SelectDefaultAction;
			return true;
		} else {
			_openPlayerSpecial = true;
		}
		return false;
	}
	/// <summary>
	/// Moving the hover resets the old tile's border and hides its damage indicator. The damage
	/// hint for the new tile is only computed if it has not been set already, for example by
	/// SetActionTargets.
	/// </summary>
	void SetHover(FieldTile newTile) {
		if (hoverTile == newTile) return;
		if (hoverTile != null) {
			hoverTile.border = FieldTileBorder.None;
			CreatureStack st = hoverTile.creature;
			if (st) {
				CreatureDamageIndicator ind;
				if ((ind = st.indication.damageIndicator).isRequired) ind.Activate(false);
			}
		}
		hoverTile = newTile;
		// With disableHover set, the tile is still recorded as hovered but gets no highlight.
		if (hoverTile != null && !scene.disableHover) {
			hoverTile.border = FieldTileBorder.Hover;
			CreatureStack st = hoverTile.creature;
			if (st) {
				CreatureDamageIndicator ind;
				if ((ind = st.indication.damageIndicator).isRequired) {
					if (!ind.isSet) {
						SetDamageHint(hoverTile);
					}
					ind.Activate(true);
				}
			}
		}
	}

	void FinishLogic() {
		if (_infoTouch != null) {
			_infoTouch.Release();
		}
		_infoTouch = null;
		_infoTouchStack = null;
		_infoTouchTimeLeft = 0;

		// Uses the captured action, so the object that was started is also the one finished.
		if (_firedWaitState) _currentAction.FinishWaitingState(this);

		SetHover(null);
		scene.HideIndication();
		scene.HideBars();
		scene.ClearDamageBars();
		_showBars = false;
		if (_perimeter) {
			Object.Destroy(_perimeter);
			_perimeter = null;
		}
	}
	/// <summary>
	/// Buttons are checked in a fixed order and the first one that fires decides the frame. Eye and
	/// speed only toggle and save to PlayerPrefs, so checking continues after them.
	/// </summary>
	bool ProcessUI() {
		if (scene.exitButton.fireAction) {
			// Only opens the prompt; Logic reads the answer on later frames, so waiting continues.
			OnEscapeTap();
			return false;
		}
		if (scene.helpButton.fireAction) {
			scene.playerAction = BattleScenePlayerAction.HintMode;
			return true;
		}
		if (scene.eyeButton.fireAction) {
			_showBarsEye = !scene.eyeButton.isSelected;
			scene.eyeButton.isSelected = _showBarsEye;
			PlayerPrefs.SetInt("EyeModeActive", _showBarsEye ? 1 : 0);
			RefreshBars();
		}
		if (scene.speedButton.fireAction) {
			scene.speedButton.isSelected = !scene.speedButton.isSelected;
			PlayerPrefs.SetInt("SpeedModeActive", scene.speedButton.isSelected ? 1 : 0);
		}
		bool fireSpecialSelect = scene.specialButton.fireSelect;
		if (fireSpecialSelect) {
			return OnSpecialSelectTap();
		}
		bool fireSpecialUnselect = scene.specialButton.fireUnselect;
		if (fireSpecialUnselect) {
			return OnSpecialSelectUntap();
		}
		if (scene.waitButton.fireAction) {
			scene.playerAction = BattleScenePlayerAction.Wait;
			return true;
		}
		if (scene.defenseButton.fireAction) {
			scene.playerAction = BattleScenePlayerAction.Defend;
			return true;
		}
		if (scene.rageButton.fireAction) {
			return OnRageTap();
		}
		return false;
	}
	bool ProcessTouch() {
		if (touch != null) {
			// A touch that began off the field or on a hidden tile shows the bars while held, and
			// its end hides them again.
			if (touch.State == PPTouchState.Missed) {
				if (touchedTile == null || touchedTile.isHidden) {
					_showBarsByTap = false;
					RefreshBars();
				}
				touch.Release();
				touch = null;
				touchedTile = null;
			} else if (touch.State == PPTouchState.Taken) {
				bool exit = false;
				FieldTile tile = scene.field.GetTileAtPosition(touch.Position);
				if (touchedTile == null || touchedTile.isHidden) {
					_showBarsByTap = false;
					RefreshBars();
				}
				else if (touchedTile == tile) {
					TouchTile(ref exit, tile);
				}
				touch.Release();
				touch = null;
				touchedTile = null;
				if (exit) return true;
			}
		}
		// Adopts the newest active touch, searching from the end of the collection, and retains it
		// until it is taken or missed.
		if (touch == null) {
			PPTouchLayer.TouchesCollection all = scene.touchLayer.Touches;
			for (int i = all.Count - 1; i >= 0; --i) {
				PPTouchInfo t = all[i];
				if (t.State == PPTouchState.Active) {
					FieldTile tile = scene.field.GetTileAtPosition(t.Position);
					touchedTile = tile;
					touch = t.Retain();

					if (!tile || tile.isHidden) {
						_showBarsByTap = true;
						RefreshBars();
					}
					break;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Bars show while either a press off the field or the eye mode asks for them; the scene is
	/// only called when that combined value changes.
	/// </summary>
	void RefreshBars() {
		bool s = _showBarsByTap || _showBarsEye;
		if (s == _showBars) return;
		_showBars = s;
		if (s) {
			scene.ShowBars();
		} else {
			scene.HideBars();
		}
	}
	/// <summary>
	/// Translates a tapped tile into a player action, setting exit when waiting should end.
	/// </summary>
	void TouchTile(ref bool exit, FieldTile tile) {
		BattleTileType tileType = scene.map[tile.tileX, tile.tileY].type;
		if (_allowMovement) {
			if (tileType == BattleTileType.Move || tileType == BattleTileType.MoveLast || tileType == BattleTileType.MoveActivate) {
				scene.playerAction = BattleScenePlayerAction.Move;
				scene.targetTile = tile;
				exit = true;
			}
			else if (tileType == BattleTileType.Activate) {
				IntVector2 intermediate;
				// For an Activate tile more than one step away, the creature walks to the
				// intermediate tile and the Activate is stored for the next run; for example
				// distance 3 with a Move intermediate tile gives Move now and Activate afterwards.
				// A negative distance does nothing.
				int dist = scene.GetDistance(scene.currentStack.tile.index, tile.index, out intermediate);
				if (dist > 1) {
					BattleTileType intermediateTileType = scene.map[intermediate.x, intermediate.y].type;
					if (intermediateTileType == BattleTileType.Move) {
						scene.playerAction = BattleScenePlayerAction.Move;
						scene.targetTile = scene.field.GetTileAtIndex(intermediate);
						_storedAction = BattleScenePlayerAction.Activate;
						_storedTarget = tile;
						exit = true;
					}
				}
				else if (dist >= 0) {
					scene.playerAction = BattleScenePlayerAction.Activate;
					scene.targetTile = tile;
					exit = true;
				}
			}
		}
		// Action tiles come from SetActionTargets. The state is refreshed before the checks; then
		// a target the action can hit at once, or one at distance 0, is acted on directly.
		if (tileType == BattleTileType.Action) {
			ActionBase ca = scene.currentAction;
			if (ca) {
				ca.UpdateState();
				if (ca.IsAvailable()) {
					if (ca.CanTarget(tile)) {
						scene.playerAction = BattleScenePlayerAction.Action;
						scene.targetTile = tile;
						exit = true;
					}
					else {
						FieldTile nearestTile;
						int dist = ca.GetDistanceToAct(tile, out nearestTile);
						if (dist == 0) {
							scene.playerAction = BattleScenePlayerAction.Action;
							scene.targetTile = tile;
							exit = true;
						}
						else if (_meleeAction && dist < scene.currentStack.GetActionPoints()) {
							scene.playerAction = BattleScenePlayerAction.Move;
							scene.targetTile = nearestTile;
							_storedAction = BattleScenePlayerAction.Action;
							_storedTarget = tile;
							exit = true;
						}
					}
				}
			}
			// Any tap on an Action tile ends the inner wait, even if no action was set; Logic then
			// resumes waiting.
			exit = true;
		}
	}
	/// <summary>
	/// Hover only applies while no touch is tracked; a hover that is still activating is ignored,
	/// and a finished one clears the highlight.
	/// </summary>
	void ProcessHover() {
		if (touch != null) return;
		PPTouchInfo hover = scene.touchLayer.Hover;
		if (hover == null || hover.State == PPTouchState.Activating) return;
		if (hover.State == PPTouchState.Missed || hover.State == PPTouchState.Taken) {
			SetHover(null);
		} else {
			FieldTile tile = scene.field.GetTileAtPosition(hover.Position);
			SetHover(tile);
		}
	}

	/// <summary>
	/// The if-chain order matters: Self wins first. Move tiles stay visible for melee so the player
	/// can see where a walk-up attack can go, and obstacle accents appear only when movement is
	/// allowed.
	/// </summary>
	void SetAccents() {
		Field f = scene.field;
		for (int x = 0; x < scene.mapWidth; ++x) {
			for (int y = 0; y < scene.mapHeight; ++y) {
				FieldTile tile = f.GetTileAtIndex(x, y);
				if (tile == null) continue;
				tile.border = FieldTileBorder.None;
				if (scene.map[x, y].type == BattleTileType.Self) {
					tile.accent = FieldTileAccent.Selected;
				}
				else if ((_allowMovement || _meleeAction) && scene.map[x, y].type == BattleTileType.MoveLast) {
					tile.accent = FieldTileAccent.MoveLast;
				}
				else if ((_allowMovement || _meleeAction) && scene.map[x, y].type == BattleTileType.Move) {
					tile.accent = _allowMovement ? FieldTileAccent.Move : FieldTileAccent.MoveForAction;
				}
				else if (_allowMovement && (scene.map[x, y].type == BattleTileType.Activate || scene.map[x, y].type == BattleTileType.MoveActivate)) {
					tile.accent = FieldTileAccent.Obstacle;
				}
				else {
					tile.accent = FieldTileAccent.None;
				}
			}
		}
	}
	/// <summary>
	/// Every tile the current action may hit is retyped as Action in scene.map, which is what
	/// TouchTile checks. MoveAndAction only counts for melee, and enemy targets get their damage
	/// hint calculated in advance.
	/// </summary>
	void SetActionTargets() {
		if (scene.currentAction == null || !scene.currentAction.IsAvailable()) return;
		ActionTargetType type = scene.currentAction.GetTargetType();
		Field f = scene.field;
		for (int x = 0; x < scene.mapWidth; ++x) {
			for (int y = 0; y < scene.mapHeight; ++y) {
				FieldTile tile = f.GetTileAtIndex(x, y);
				if (tile == null) continue;
				FieldTileAccent accent = tile.accent;

				ActionTargetCheckInfo checkInfo = scene.currentAction.CheckTarget(tile);
				if (checkInfo == ActionTargetCheckInfo.Action || checkInfo == ActionTargetCheckInfo.ActionHalf || (checkInfo == ActionTargetCheckInfo.MoveAndAction && _meleeAction)) {
					switch (type) {
						case ActionTargetType.Ally: accent = FieldTileAccent.Ally; scene.map[x, y].type = BattleTileType.Action; break;
						case ActionTargetType.Enemy: accent = checkInfo == ActionTargetCheckInfo.ActionHalf ? FieldTileAccent.EnemyHalf : FieldTileAccent.Enemy; scene.map[x, y].type = BattleTileType.Action; SetDamageHint(tile); break;
						case ActionTargetType.AnyCreature: accent = FieldTileAccent.Neutral; scene.map[x, y].type = BattleTileType.Action; break;
						// FreeTile falls through to AnyTile and gets the same accent and type.
						case ActionTargetType.FreeTile:
						case ActionTargetType.AnyTile: accent = FieldTileAccent.TargetTile; scene.map[x, y].type = BattleTileType.Action; break;
					}
				} else  if (checkInfo == ActionTargetCheckInfo.Hint) {
					accent = FieldTileAccent.MoveLast;
					scene.map[x, y].hint = true;
				}
				ITargetedAction targetedAction = scene.currentAction as ITargetedAction;
				if (targetedAction != null) {
					ActionTargetingBase targeting = targetedAction.GetTargeting();
					// Targeted actions get the last say over the accent, after the default rules
					// above.
					if (targeting != null) targeting.ModifyTileAccent(tile, checkInfo, ref accent);
				}

				tile.accent = accent;
			}
		}
	}

	/// <summary>
	/// Runs a breadth-first search over the hex grid from center. Tiles exactly range steps away
	/// are not expanded, so their neighbours that are still unmarked lie outside. Each such edge
	/// becomes a segment, the segments are linked into chains, and dots are placed every 20 units
	/// along each chain.
	/// </summary>
	public void BuildPerimeter(IntVector2 center, int range) {
		Field f = scene.field;
		if (_perimeterUtility == null) _perimeterUtility = new PerimeterSegment[20];

		UtilityMap map = scene.AcquireUtilityMap();
		IntVector2 o = center;
		map.map[o.x, o.y].marked = true;
		map.map[o.x, o.y].value = 0;
		map.queue.Enqueue(o);
		while (map.queue.Count > 0) {
			o = map.queue.Dequeue();
			if (map.map[o.x, o.y].value == range) {
				int start = _perimeterCount, count = 0;
				for (int i = 0; i < 6; ++i) {
					IntVector2 o2 = o + Utilities.Directions[i];
					if (!f.GetTileAtIndex(o2) || map.map[o2.x, o2.y].marked) continue;
					PerimeterSegment ps;
					ps.tile = o;
					ps.direction = i;
					ps.prev = -1;
					ps.next = -1;
					if (_perimeterCount == _perimeterUtility.Length) {
						System.Array.Resize(ref _perimeterUtility, _perimeterUtility.Length + 10);
					}
					_perimeterUtility[_perimeterCount] = ps;
					++_perimeterCount;
					++count;
				}
				if (count == 0) continue;
				// Stores the tile's first segment index plus one, so 0 means no segments; a tile's
				// segments are contiguous, which the later scans rely on.
				map.map[o.x, o.y].flags = (uint)(start + 1);

				// Edges d and d+1 of the same tile touch at a corner and are linked; the modulo
				// also links direction 5 to 0.
				if (count > 1) {
					for (int i = 0; i < count; ++i) {
						int j = (i + 1) % count;
						PerimeterSegment ps1 = _perimeterUtility[start + i];
						PerimeterSegment ps2 = _perimeterUtility[start + j];
						if ((ps1.direction + 1) % 6 == ps2.direction) {
							ps1.next = start + j;
							_perimeterUtility[start + i] = ps1;

							ps2.prev = start + i;
							_perimeterUtility[start + j] = ps2;
						}
					}
				}

				for (int i = start; i < _perimeterCount; ++i) {
					PerimeterSegment ps = _perimeterUtility[i];
					if (ps.prev < 0) {
						// A free start edge d joins the neighbour at d-1 through that neighbour's
						// edge d+1; for example d=2 checks neighbour 1 for its edge 3. Only tiles
						// that already have segments are searched, and the scan stops once the
						// tile changes.
						int dir = (ps.direction + 6 - 1) % 6;
						IntVector2 o2 = o + Utilities.Directions[dir];
						if (f.GetTileAtIndex(o2) && map.map[o2.x, o2.y].marked && map.map[o2.x, o2.y].flags > 0) {
							dir = (dir + 3 - 1) % 6;
							for (int j = (int)map.map[o2.x, o2.y].flags - 1; ; ++j) {
								PerimeterSegment ps2 = _perimeterUtility[j];
								if (ps2.tile == o2) {
									if (ps2.direction == dir) {
										if (ps2.next < 0) {
											ps.prev = j;
											_perimeterUtility[i] = ps;

											ps2.next = i;
											_perimeterUtility[j] = ps2;

										} else {
											Debug.LogWarning("algorithm bug");
										}
										break;
									}
								} else break;
							}
						}
					}
					if (ps.next < 0) {
						// This mirrors the prev case: free end edge d joins neighbour d+1 through
						// its edge d-1, so for d=2 that is neighbour 3's edge 1. A warning is
						// logged if the matching edge is already linked.
						int dir = (ps.direction + 1) % 6;
						IntVector2 o2 = o + Utilities.Directions[dir];
						if (f.GetTileAtIndex(o2) && map.map[o2.x, o2.y].marked && map.map[o2.x, o2.y].flags > 0) {
							dir = (dir + 3 + 1) % 6;
							for (int j = (int)map.map[o2.x, o2.y].flags - 1; ; ++j) {
								PerimeterSegment ps2 = _perimeterUtility[j];
								if (ps2.tile == o2) {
									if (ps2.direction == dir) {
										if (ps2.prev < 0) {
											ps.next = j;
											_perimeterUtility[i] = ps;

											ps2.prev = i;
											_perimeterUtility[j] = ps2;
										} else {
											Debug.LogWarning("algorithm bug");
										}
										break;
									}
								} else break;
							}
						}
					}
				}
			} else {
				for (int i = 0; i < 6; ++i) {
					IntVector2 o2 = o + Utilities.Directions[i];
					if (!f.GetTileAtIndex(o2) || map.map[o2.x, o2.y].marked) continue;
					map.map[o2.x, o2.y].marked = true;
					map.map[o2.x, o2.y].value = map.map[o.x, o.y].value + 1;
					map.queue.Enqueue(o2);
				}
			}
		}
		scene.ReleaseUtilityMap(map);

		if (_perimeterCount == 0) return;
		GameObject perimeterGameObject = _perimeter = new GameObject("Perimeter");
		Transform perimeter = perimeterGameObject.transform;
		perimeter.parent = f.transform;
		perimeter.localPosition = new Vector3(0, 0, -0.1f);
		Vector3 perimeterPos = perimeter.position;
		PPSpriteBundle spriteBundle = f.tilePrototype.GetComponent<PPSprite>().spriteBundle;
		for (int i = 0; i < _perimeterCount; ++i) {
			// Direction -1 marks segments already drawn, so each chain is drawn once.
			if (_perimeterUtility[i].direction < 0) continue;
			int first = i, firstTemp = i;
			// Walks prev links back to the chain start. If it comes back round to i, the chain is
			// a closed loop, first is a real index, and the length sum stops on returning to it;
			// an open chain uses -1 as first, which is its last next value.
			for (; _perimeterUtility[firstTemp].prev != -1 && _perimeterUtility[firstTemp].prev != i; firstTemp = _perimeterUtility[firstTemp].prev) ;
			first = _perimeterUtility[firstTemp].prev != i ? -1 : firstTemp;
			PerimeterSegment psTemp = _perimeterUtility[firstTemp];
			float length = f.GetBorderLength(psTemp.direction);
			while (psTemp.next != first) {
				psTemp = _perimeterUtility[psTemp.next];
				length += f.GetBorderLength(psTemp.direction);
			}
			// Dots are about 20 units apart: length 100 gives 5 dots 20 apart, and an open chain
			// gets a sixth so both ends have one. If length is under 20, count is 0, so a closed
			// loop gets no dots and an open chain gets one at its start.
			int count = Mathf.FloorToInt(length / 20);
			float portion = length / count;
			if (first < 0) ++count;

			Vector2 of;
			Vector2 to;
			psTemp = _perimeterUtility[firstTemp];
			_perimeterUtility[firstTemp].direction = -1;
			float dirLength = f.GetBorderLength(psTemp.direction), portionLength = 0;
			while (count > 0) {
				// When the distance so far passes the current edge, it moves on to the next edge
				// and carries over the remainder; at the end of an open chain it clamps to the
				// edge end, so the last dot sits on the endpoint.
				if (portionLength > dirLength) {
					if (psTemp.next != first) {
						int psI = psTemp.next;
						psTemp = _perimeterUtility[psI];
						_perimeterUtility[psI].direction = -1;
						portionLength -= dirLength;
						dirLength = f.GetBorderLength(psTemp.direction);
						continue;
					} else {
						portionLength = dirLength;
					}
				}
				f.GetBorderLine(psTemp.direction, out of, out to);
				Vector3 offset = Vector2.Lerp(of, to, portionLength / dirLength);
				offset += f.GetPositionAtIndex(psTemp.tile.x, psTemp.tile.y);
				offset -= perimeterPos;
				offset.z = 0;

				GameObject dotGameObject = new GameObject("Dot");
				Transform dotTransform = dotGameObject.transform;
				dotTransform.parent = perimeter;
				dotTransform.localPosition = offset;
				PPSprite dot = dotGameObject.AddComponent<PPSprite>();
				dot.spriteBundle = spriteBundle;
				dot.startSprite = "dot";
				dot.startColor = new Color(1, 0.4f, 0);
				dot.opacity = 0.8f;
				portionLength += portion;
				--count;
			}
		}
		// Resets the shared buffer so the next call starts empty; the array itself is kept and
		// reused.
		_perimeterCount = 0;
	}
	/// <summary>
	/// Shows the damage range the current action would deal to the creature on the tile; empty or
	/// dead tiles are skipped. With no owning stack, the attacker count is taken as 1. Each bound
	/// is floored, then passed through value effects, and an action with no damage shows 0 to 0.
	/// </summary>
	void SetDamageHint(FieldTile tile) {
		CreatureStack st = tile.creature;
		if (!st || st.isDead) return;
		DamageInput input = scene.currentAction.GetDamageInput(tile);
		CreatureStack c = scene.currentAction.owner;
		DamageData dat = CreatureStack.CalculateDamageDataWithEffects(st, c, !c ? 1 : c.count, scene.currentAction, input);
		int dmgMin = 0, dmgMax = 0;
		if (dat.hasDamage) {
			dmgMin = CreatureStack.ProcessDamageValueEffects(Mathf.FloorToInt(dat.minValue), st, c, scene.currentAction, false);
			dmgMax = CreatureStack.ProcessDamageValueEffects(Mathf.FloorToInt(dat.maxValue), st, c, scene.currentAction, false);
		}
		st.indication.damageIndicator.SetDamage(dmgMin, dmgMax);
	}
}
