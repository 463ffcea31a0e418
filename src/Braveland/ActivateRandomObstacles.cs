using System.Collections;
using UnityEngine;

namespace Braveland
{
	/// <summary>
	/// Скрипт, который случайным образом выбирает из контейнера <see cref="BattleScene.placeables"/> один объект и включает его, 
	/// а остальные объекты отключает.
	/// </summary>
	public class ActivateRandomObstacles : BattleSceneScript
	{
		/// <summary>
		/// Static, so the choice from the previous battle is remembered across battles in this run.
		/// </summary>
		static int _lastActive = -1;

		/// <inheritdoc />
		protected override IEnumerator OnConfigure()
		{
			var placeables = SingletonBehaviour<BattleScene>.current.placeables;
			if (!placeables) {
				return null;
			}
			var n = placeables.childCount;
			int i;
			// A fresh random pick when there is no valid previous choice or only one child.
			if (_lastActive < 0 || n <= 1 || _lastActive >= n) {
				i = Random.Range(0, n);
			} else {
				// Picks from n-1 slots and skips the last index, so the same obstacle never
				// appears twice in a row; e.g. n 4, last 1, roll 1 becomes 2.
				i = Random.Range(0, n - 1);
				if (i >= _lastActive) {
					i += 1;
				}
			}
			_lastActive = i;
			for (var a = placeables.childCount - 1; a >= 0; a--) {
				placeables.GetChild(a).gameObject.SetActive(a == i);
			}
			return null;
		}
	}
}
