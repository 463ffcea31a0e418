/*
 * Controls the hero sprite on the world map: its position with z derived from y by the map view,
 * the node it stands on and the one it came from, its facing, and its walk or idle animation.
 * Configure must run before position, SetDirection or the animation methods, since it caches the
 * sprite and transform they use.
 */
using Braveland.GameData;
using RalteNex;
using UnityEngine;

public class WorldMapHero : MonoBehaviour
{
    [PPSpriteProperty]
    public string idleAnimation;
    [PPSpriteProperty]
    public string walkAnimation;
    public WorldMapView map;
    public float speed;

    private PPSprite _sprite;
    private Transform _transform;
    private Vector3 _position;

    public Node node { get; private set; }
    public Node prevNode { get; private set; }

    public Vector2 position
    {
        get
        {
            return _position;
        }
        set
        {
            _position.x = value.x;
            _position.y = value.y;
            // Depth is always recomputed from y, so callers set only x and y.
            _position.z = map.GetZForY(value.y);
            _transform.position = _position;
        }
    }

    public void Configure()
    {
        _sprite = GetComponent<PPSprite>();
        _transform = transform;
        _position = _transform.position;
        _position.z = map.GetZForY(_position.y);
        _transform.position = _position;
    }

    public void SetNode(Node current, Node prev, bool setHero)
    {
        // Clears the hero flag on the node being left before switching.
        if (node != null)
            node.SetHasHero(false);
        node = current;
        // Without a previous node, prevNode falls back to the current one, so it is null only when
        // current is null.
        prevNode = prev == null ? current : prev;
        if (setHero && node != null)
            node.SetHasHero(true);
    }

    public void SetDirection(Vector2 direction)
    {
        // Mirrors the sprite horizontally for leftward movement; zero or positive x uses the
        // default facing.
        _sprite.scale = direction.x < 0 ? new Vector2(-1.0f, 1.0f) : Vector2.one;
    }

    public void SetWalking(float animationSpeed)
    {
        _sprite.Play(walkAnimation);
        if (animationSpeed != 1.0f)
            _sprite.Speed(animationSpeed);
    }

    public void SetIdle()
    {
        _sprite.Play(idleAnimation);
    }
}
