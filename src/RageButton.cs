using UnityEngine;

/// <summary>
/// The hero's spell button in battle: shows the hero's mana and opens the spell choice.
/// BattleScene enables it on the human player's turns; it stays selected while a spell is chosen.
/// </summary>
public class RageButton : PPSpriteButton
{
	/// <summary>
	/// Played when mana is regained at the start of a turn (Book 2 BattlePlayer).
	/// </summary>
	public AnimationBase generateRageAnimation;
	public PPTextMesh valueText;
	public PPSprite frame;
	[PPSpriteProperty("@frame")]
	public string frameSelectedSprite;

	private int _value;
	private bool _isSelected;

	/// <summary>
	/// The mana shown.
	/// </summary>
	public int value
	{
		get { return _value; }
		set
		{
			_value = value;
			if (valueText)
			{
				valueText.text = value.ToString();
			}
		}
	}

	public void Enable()
	{
		IsEnabled = true;
	}

	public void Disable()
	{
		IsEnabled = false;
	}

	public void Select()
	{
		_isSelected = true;
		ShowFrame();
	}

	public void Unselect()
	{
		_isSelected = false;
		ShowFrame();
	}

	/// <summary>
	/// Shows the player's mana and, for the player whose button it is, whether a spell can still be
	/// cast this turn.
	/// </summary>
	public void UpdatePlayer(BattlePlayer player)
	{
		if (!player || !player.hasSpecialButton)
		{
			return;
		}
		player.RefreshSpecialButton();
		if (!player.isSpecialButtonAvailable)
		{
			IsEnabled = false;
		}
	}

	private void ShowFrame()
	{
		if (frame)
		{
			frame.Play(_isSelected ? frameSelectedSprite : frame.startSprite);
		}
	}
}
