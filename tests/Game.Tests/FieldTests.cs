using System.Collections.Generic;
using Braveland.GameData;
using RalteNex;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The battle field's rules that the battle jobs rest on, on the field of mission 5 as the host
	/// builds it (9 tiles a row, 5 rows; a chest at 3,3, the goblins at 8,2), with the distances of
	/// BattleScene.GetDistance.
	/// </summary>
	public class FieldTests
	{
		private const int Columns = Host.BattleScenes.Columns;
		private const int Rows = Host.BattleScenes.Rows;

		/// <summary>The program's start, then mission 5 as the map starts it; its first popup is left open, so nothing moves.</summary>
		private static BattleScene StartMission()
		{
			GameRun.Start();
			GameRun.Do("wait 2");
			Save.Current.Player.AddCreatures(CreatureMetadata.Find("Neophyte"), 3);
			BattleScene.StartBattle("mission5");
			GameRun.Do("wait 2");
			Assert.Equal("b2_mission5", Application.loadedLevelName);
			return BattleScene.current;
		}

		private static List<IntVector2> Indices(IEnumerable<FieldTile> tiles)
		{
			var indices = new List<IntVector2>();
			foreach (var tile in tiles) {
				indices.Add(tile.index);
			}
			return indices;
		}

		[Fact]
		public void EveryTileIsFoundAtItsOwnPositionAndNothingOffTheField()
		{
			StartMission();
			var field = Object.FindObjectOfType<Field>();

			Assert.Equal(Columns + Rows / 2, field.tilesWidth);
			Assert.Equal(Rows, field.tilesHeight);
			var count = 0;
			foreach (var tile in field.tiles) {
				if (!tile) {
					continue;
				}
				count++;
				Assert.Same(field, tile.field);
				Assert.Equal(field.GetPositionAtIndex(tile.tileX, tile.tileY), tile.transform.position);
				Assert.Same(tile, field.GetTileAtPosition(tile.transform.position));
			}
			Assert.Equal(Columns * Rows, count);

			// Row 1 is shifted half a tile to the right; its first tile has the index (1, 1).
			var corner = field.GetTileAtIndex(0, 0);
			var center = (Vector2)corner.transform.position;
			Assert.Same(corner, field.GetTileAtPosition(center + new Vector2(40.0f, 0.0f)));
			Assert.Same(field.GetTileAtIndex(1, 0), field.GetTileAtPosition(center + new Vector2(60.0f, 0.0f)));
			Assert.Same(corner, field.GetTileAtPosition(center + new Vector2(30.0f, 30.0f)));
			Assert.Same(field.GetTileAtIndex(1, 1), field.GetTileAtPosition(center + new Vector2(30.0f, 45.0f)));
			Assert.Null(field.GetTileAtPosition(center + new Vector2(-80.0f, 0.0f)));
			Assert.Null(field.GetTileAtPosition(center + new Vector2(0.0f, -60.0f)));
			Assert.Null(field.GetTileAtIndex(0, 1));
			Assert.Null(field.GetTileAtIndex(-1, 0));
			Assert.Null(field.GetTileAtIndex(field.tilesWidth, 0));
		}

		[Fact]
		public void ATileHasItsNeighboursInDirectionOrderAndTheRangeIsTheHexDistance()
		{
			var scene = StartMission();
			var field = Object.FindObjectOfType<Field>();

			// Tiles enumerate their neighbours, so they are compared by index, not as collections.
			Assert.Equal(new[] { new IntVector2(1, 0), new IntVector2(1, 1) }, Indices(field.GetTileAtIndex(0, 0)));
			// The last tile of row 0 still has both upper neighbours, because row 1 is shifted right.
			Assert.Equal(3, new List<FieldTile>(field.GetTileAtIndex(Columns - 1, 0)).Count);
			var middle = field.GetTileAtIndex(2, 1);
			var neighbours = new List<FieldTile>(middle);
			Assert.Equal(6, neighbours.Count);
			for (var i = 0; i < neighbours.Count; ++i) {
				Assert.Equal(Utilities.Directions[i], neighbours[i].index - middle.index);
				Assert.Contains(middle.index, Indices(neighbours[i]));
			}

			// The range goes over stacks and placeables.
			var from = field.GetTileAtIndex(0, 0);
			foreach (var tile in field.tiles) {
				if (tile) {
					var d = tile.index - from.index;
					Assert.Equal(Mathf.Max(Mathf.Abs(d.x), Mathf.Max(Mathf.Abs(d.y), Mathf.Abs(d.x - d.y))), scene.GetDistance(from.index, tile.index, true));
				}
			}
		}

		[Fact]
		public void AChestAndAStackBlockTheWayButNotTheRange()
		{
			var scene = StartMission();
			var field = Object.FindObjectOfType<Field>();
			var chestTile = field.GetTileAtIndex(3, 3);
			var chest = chestTile.GetActivatable();
			var left = new IntVector2(2, 3);
			var right = new IntVector2(5, 3);

			Assert.Same(chestTile, chest.tile);
			Assert.False(chestTile.isPassableThrough);
			Assert.False(chestTile.IsFreeFor(null));
			Assert.Equal(3, scene.GetDistance(left, right, true));
			Assert.Equal(4, scene.GetDistance(left, right, false));

			// The way around the goblins comes back from the target, without the start, a step at a time.
			var goblins = field.GetTileAtIndex(8, 2);
			Assert.NotNull(goblins.creature);
			var path = new List<IntVector2>();
			Assert.Equal(4, scene.GetDistance(new IntVector2(6, 2), new IntVector2(9, 2), path, false));
			path.Add(new IntVector2(6, 2));
			Assert.Equal(new IntVector2(9, 2), path[0]);
			for (var i = 0; i < 4; ++i) {
				Assert.NotEqual(goblins.index, path[i]);
				Assert.Equal(1, scene.GetDistance(path[i], path[i + 1], true));
			}

			// Taken off, the chest leaves its tile free.
			chestTile.DetachPlaceable(chest);

			Assert.Null(chest.tile);
			Assert.True(chestTile.IsFreeFor(null));
			Assert.Equal(3, scene.GetDistance(left, right, false));
		}
	}
}
