/*
 * Shows one creature class and its loss count in the end-of-battle popup. Start fills the icon and
 * count only when a creature and a non-zero count are set, and attaches a particle if given. Heal
 * plays the heart animation and the particle.
 */
using UnityEngine;
using RalteNex;

public class BattleEndPopupSlot : MonoBehaviour
{
	public PPOpacityController opacityController;
	public PPSprite unit;
	public TextMesh shadingText;
	public PPSprite icon;

	public CreatureMetadata creature;
	public int count;
	public float healPosition;
	public GameObject particlePrototype;

	private ParticleReference _particle;

	void Start()
	{
		if(creature == null || count == 0) return;

		unit.ChangeBundle(creature.iconSpriteBundle);
		unit.Play(creature.iconSprite);

		shadingText.text = count.ToString();

		if(particlePrototype != null)
		{
			_particle = icon.gameObject.AddComponent<ParticleReference>();
			_particle.reference = particlePrototype;
		}
	}

	public void Heal()
	{
		icon.Play("heart");
		if(_particle != null) _particle.Play();
	}
}
