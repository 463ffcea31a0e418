/*
 * Plays a sprite's optional "_rare" variant of its start animation at random intervals. A wait
 * drawn between the builder's minRareTime and maxRareTime counts down in Update; at zero the rare
 * animation plays at rarePlaySpeed, and its @finished event returns to the start sprite and draws
 * a new wait. The component disables itself when the sprite, its start sprite or the rare
 * animation is missing, and while its opacity controller reports zero opacity.
 */
using UnityEngine;
using RalteNex;

public class WorldMapUnitRare : MonoBehaviour, IPPOpacityControllable
{
    private PPSprite _sprite;
    private string _rareAnimation;
    private float _waitTime;
    private float _playSpeed = 1.0f;

    private void Awake()
    {
        _sprite = GetComponent<PPSprite>();
        if (!_sprite || string.IsNullOrEmpty(_sprite.startSprite))
        {
            enabled = false;
            return;
        }
        _rareAnimation = _sprite.startSprite + "_rare";
        if (!_sprite.HasSprite(_rareAnimation))
        {
            _rareAnimation = null;
            enabled = false;
        }
    }

    private void Start()
    {
        // Registering makes the controller call ControllerOpacityChanged on opacity changes.
        _sprite.opacityController.Register(this);
        var builder = SingletonBehaviour<WorldMap>.current.builder;
        _waitTime = Random.Range(builder.minRareTime, builder.maxRareTime);
        _playSpeed = builder.rarePlaySpeed;
    }

    private void Update()
    {
        if (_waitTime > 0)
        {
            _waitTime -= Time.deltaTime;
            if (_waitTime <= 0)
            {
                // Zero halts the countdown until ResetRare draws a new wait.
                _waitTime = 0;
                _sprite.Play(_rareAnimation);
                _sprite.Speed(_playSpeed);
                _sprite.Event("@finished", ResetRare);
            }
        }
    }

    private void OnDestroy()
    {
        if (_sprite && _sprite.opacityController)
            _sprite.opacityController.Unregister(this);
    }

    private void ResetRare(string name, PPSprite sprite)
    {
        _sprite.Play(_sprite.startSprite);
        var builder = SingletonBehaviour<WorldMap>.current.builder;
        _waitTime = Random.Range(builder.minRareTime, builder.maxRareTime);
    }

    public void ControllerOpacityChanged(float value)
    {
        // Disabling stops Update, so the countdown pauses while hidden.
        enabled = value > 0;
    }
}
