using UnityEngine;

/// <summary>
/// A short-lived sign shown above a tile (damage, healing, miss, coins, fear): once a tile shows
/// it (FieldTile.AddIndicator) it flies out like any fly-out: it rises, fades out and destroys
/// itself after its time in gameplay time.
/// </summary>
public class FieldTileIndicator : FlyOut
{
	/// <summary>
	/// The number shown, when the indicator has one.
	/// </summary>
	public PPTextMesh value;
}
