using System.Collections.Generic;
using UnityEngine;

public class SingleStackBuilder : CreatureStackBuilderBase
{
  public const string SingleUnitKey = "SingleUnit";


  /// <summary>
  /// Configure this script.
  /// </summary>
  /// <returns>True, if all data was configured correctly.</returns>
  public override bool Configure()
  {
    // Valid only when a Creature sits on the same object, since ConfigureStack reads it.
    var creature = this.GetComponent<Creature>();
    return (creature != null);
  }

  /// <summary>
  /// Setups the stack.
  /// </summary>
  /// <param name="stack">Stack.</param>
  /// <returns>Creature to be contained in this stack.</returns>
  public override Creature ConfigureStack(CreatureStack stack)
  {
    var creature = this.GetComponent<Creature>();

    // A boss is marked with the boss indication and shows no health bar; other creatures show one.
    stack.count = 1;
    stack.indicationType = creature.metadata.isBoss ? CreatureStackIndicationType.Boss : CreatureStackIndicationType.None;
    stack.showHealthBar = !creature.metadata.isBoss;
    // The key's presence marks the stack as single-unit; the stored value is null.
    stack.scriptData[SingleUnitKey] = null;

    // The builder removes itself after one use, so ConfigureStack runs once per object.
    Destroy(this);

    return creature;
  }
}
