namespace Braveland.GameData
{
	/// <summary>
	/// One point of DifficultyInfo.leadershipExtra: the extra army factor at a leadership value.
	/// </summary>
	public struct DifficultyExtraInfo
	{
		public int leadership;
		public float extra;
	}
}
