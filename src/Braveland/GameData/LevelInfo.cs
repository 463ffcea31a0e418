namespace Braveland.GameData
{
	/// <summary>
	/// One row of a hero level table: the total XP that ends the level, the leadership it gives
	/// and the monster power it stands for.
	/// </summary>
	public struct LevelInfo
	{
		public int XP;
		public int Leadership;
		public int MonsterPower;
	}
}
