/*
 * Offers free tiles chosen by the battle scene's InfernalPoints component for a given creature, at
 * most maxPoints of them. The tile list is built lazily and cached. UpdateState only flags it as
 * stale, and the next CheckTarget call or currentTargets read rebuilds it.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

public class ActionTargetingInfernalPoints : ActionTargetingBase
{
    public Creature creature;
    public int maxPoints = 5;
    private bool _loaded;
    private List<FieldTile> _targets;
    private ReadOnlyCollection<FieldTile> _currentTargets;

    public ReadOnlyCollection<FieldTile> currentTargets
    {
        get
        {
            if (!_loaded)
                PrepareList();
            // The read-only wrapper is created once over the same list, so it reflects later
            // rebuilds.
            return _currentTargets ?? (_currentTargets = _targets.AsReadOnly());
        }
    }

    public override void UpdateState()
    {
        _loaded = false;
    }

    public override ActionTargetType GetTargetType()
    {
        return ActionTargetType.FreeTile;
    }

    public override ActionTargetCheckInfo CheckTarget(FieldTile target)
    {
        if (!_loaded)
            PrepareList();
        if (_targets.Contains(target))
            return ActionTargetCheckInfo.Action;
        return ActionTargetCheckInfo.None;
    }

    public override void ModifyTileAccent(FieldTile tile, ActionTargetCheckInfo check, ref FieldTileAccent accent)
    {
        if (check == ActionTargetCheckInfo.Action) accent = FieldTileAccent.InfernalPoint;
    }

    public override int GetDistanceToAct(FieldTile tile, out FieldTile from)
    {
        from = owner != null ? owner.tile : null;
        return 0;
    }

    private List<FieldTile> PrepareList()
    {
        _loaded = true;
        if (_targets == null) _targets = new List<FieldTile>(maxPoints);
        _targets.Clear();
        InfernalPoints ip = SingletonBehaviour<BattleScene>.current.GetComponent<InfernalPoints>();
        // Without the component the list stays empty and every tile is refused.
        if (ip) ip.FillTilesFor(creature, maxPoints, _targets);
        return _targets;
    }
}
