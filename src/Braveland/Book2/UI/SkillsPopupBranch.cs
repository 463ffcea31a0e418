using UnityEngine;

namespace Braveland.Book2.UI
{
	/// <summary>
	/// One branch of the skill tree: it opens when the save's variable is set, and plays its unlock
	/// animation on the first opening after that, remembered in animatedVariable.
	/// </summary>
	public class SkillsPopupBranch : MonoBehaviour
	{
		/// <summary>The variable that opens the branch (e.g. "enableIceBranch").</summary>
		public string variable;
		/// <summary>The variable set once the unlock animation has played.</summary>
		public string animatedVariable;
		/// <summary>The branch drawn open.</summary>
		public PPSprite branchSprite;
		/// <summary>The branch drawn closed.</summary>
		public PPSprite lockSprite;
		/// <summary>The branch's lock that breaks when it opens.</summary>
		public PPSprite branchLockSprite;
	}
}
