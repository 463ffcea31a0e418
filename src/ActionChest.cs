/*
 * Spawns a chest with a random gold reward on the target tile. If that tile is taken, the chest
 * goes on the nearest free tile, found by a breadth-first search. Once placed, the chest's sprite
 * starts fully transparent and the action hands itself to the animation sequence as an IAnimation.
 * Play starts a coroutine that can wait for textures to load and fades the sprite in, and
 * isFinished turns true when that is done. The coin count is either one roll or one roll per
 * creature in the owner's starting stack.
 */
using System.Collections;
using RalteNex;
using UnityEngine;

public class ActionChest : LegacyCreatureAction, IAnimation
{
    public Chest chestPrototype;
    public int coinsMin = 1;
    public int coinsMax = 1;
    public bool coinsCountAbsolute;

    public bool orientAsOwner;

    public bool animateOpacity = true;
    public bool waitForTextures = true;

    private bool _finishedAnimating;
    private IPPOpaque _opaque;

    bool IAnimation.isFinished { get { return _finishedAnimating; } }
    string IAnimation.currentEvent { get { return null; } }
    void IAnimation.SetAnimationSequence(AnimationSequence animationSequence) {}
    void IAnimation.SetOwner(CreatureStack owner) {}
    void IAnimation.SetTarget(FieldTile tile) {}
    void IAnimation.ReleaseAnimationSequence(AnimationSequence animationSequence) {}
    void IAnimation.Play() { StartCoroutine("AnimateOpacity"); }
    void IAnimation.Stop() {}

    protected override void Apply(FieldTile target)
    {
        var coins = GetCoins();

        // No chest is made when the roll is zero or less, unless coinsMax is zero or less; then a
        // chest with no rewards is still spawned.
        var spawn = coins > 0 || coinsMax <= 0;
        if (!spawn)
            return;

        var chestTile = targetTile;
        if (!chestTile.IsFreeFor(chestPrototype))
        {
            var battle = SingletonBehaviour<BattleScene>.current;
            // The utility map is a scratch grid borrowed from the scene. It is handed back with
            // ReleaseUtilityMap after the loop, whether or not a tile was found.
            var utility = battle.AcquireUtilityMap();
            utility.map[chestTile.tileX, chestTile.tileY].marked = true;
            utility.queue.Enqueue(chestTile.index);
            var grid = battle.field.tiles;
            while (utility.queue.Count > 0)
            {
                var index = utility.queue.Dequeue();
                var tile = grid[index.x, index.y];
                foreach (var neighbour in tile)
                {
                    if (utility.map[neighbour.tileX, neighbour.tileY].marked)
                        continue;
                    utility.map[neighbour.tileX, neighbour.tileY].marked = true;
                    if (neighbour.IsFreeFor(chestPrototype))
                    {
                        chestTile = neighbour;
                        // Emptying the queue ends the outer loop too, so this nearest pick stands.
                        utility.queue.Clear();
                        break;
                    }
                    utility.queue.Enqueue(neighbour.index);
                }
            }
            battle.ReleaseUtilityMap(utility);
        }

        // The search can run through every reachable tile without finding room, so the chosen tile
        // is checked again before spawning.
        if (!chestTile.IsFreeFor(chestPrototype))
            return;

        var chest = (Chest) Instantiate(chestPrototype);
        chest.rewards = coins > 0 ? new[] {new BattleReward {gold = coins}} : new BattleReward[0];

        // If the scene refuses the placement, the new instance is destroyed so that no stray chest
        // object is left behind.
        if (!SingletonBehaviour<BattleScene>.current.PlaceObject(chest, chestTile))
            Destroy(chest.gameObject);
        else
        {
            // Negating the x scale mirrors the chest so that it faces the same way as an owner who
            // is looking left.
            if (orientAsOwner && owner && owner.creature.isLookingLeft)
            {
                var transform = chest.transform;
                var scale = transform.localScale;
                scale.x = -scale.x;
                transform.localScale = scale;
            }

            // Opacity is zeroed and the finished flag cleared before Play, because the coroutine
            // reads _opaque and isFinished is read from this flag.
            _opaque = chest.sprite;
            _opaque.opacity = 0f;
            _finishedAnimating = false;

            animationSequence.Play(this);
        }
    }

    /// <summary>
    /// Without coinsCountAbsolute, coins scale with the owner's starting stack. The first ten
    /// creatures each roll on their own, and the rest share one roll multiplied by how many remain.
    /// For example, startCount 13 with a range of 1 to 3 gives ten summed rolls plus 3 times one
    /// more roll.
    /// </summary>
    private int GetCoins()
    {
        if (owner != null && !coinsCountAbsolute)
        {
            const int cascadeLimit = 10;
            int count = owner.startCount;
            int sum = 0;
            for (int i = 0; i < cascadeLimit && count > 0; i++, count--)
                sum += Random.Range(coinsMin, coinsMax + 1); // max inclusive
            return sum + count * Random.Range(coinsMin, coinsMax + 1); // max inclusive
        }
        return Random.Range(coinsMin, coinsMax + 1); // max inclusive
    }

    private IEnumerator AnimateOpacity()
    {
        if (waitForTextures)
        {
            do
            {
                yield return null;
            }
            while (GlobalSingleton<PPTextureManager>.current.isLoading);
        }

        if (!animateOpacity)
        {
            _opaque.opacity = 1f;
        }
        else
        {
            // At 2 opacity per second, the fade from 0 takes about half a second.
            const float step = 2f;

            while (_opaque.opacity < 1f)
            {
                yield return null;
                _opaque.opacity += step*Time.deltaTime;
            }
        }

        // Once the reference to the sprite is dropped, isFinished reports true.
        _opaque = null;
        _finishedAnimating = true;
    }

    public override bool CanRetaliate()
    {
        return false;
    }

    public override bool CanProvokeRetaliation(CreatureStack retaliator)
    {
        return false;
    }

    public override int GetDistanceToAct(FieldTile tile, out FieldTile from)
    {
        from = owner != null ? owner.tile : null;
        return 0;
    }
}
