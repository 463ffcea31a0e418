/*
 * A debug action that grants every skill whose prerequisite is empty or already owned. It calls
 * OnAchieve only for skills that were newly added, then sets the fire, nature and ice branch save
 * variables to true.
 */
using UnityEngine;
using Braveland.Book2.GameData;
using Braveland.GameData;
using LitJson;
using Player = Braveland.Book2.GameData.Player;

namespace Braveland.Book2 {
public class WorldMapDebugExtras : MonoBehaviour {
	public void OnButtonSkillsTap() {
		var player = Player.Current;
		foreach (var info in GameData.Tables.Skills) {
			// Skills are checked in table order within a single pass. A prerequisite granted
			// earlier in the loop counts, but one that comes later in the table does not.
			if (string.IsNullOrEmpty(info.DependsOn) || player.Skills.Contains(info.DependsOn)) {
				if (player.Skills.Add(info.Id)) {
					if (info.OnAchieve != null)
						info.OnAchieve(player);
				}
			}
		}

		Save.Current.Variables.Data["enableFireBranch"] = true;
		Save.Current.Variables.Data["enableNatureBranch"] = true;
		Save.Current.Variables.Data["enableIceBranch"] = true;
	}
}

}
