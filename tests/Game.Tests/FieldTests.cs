using System.Collections.Generic;
using RalteNex;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The battle field's rules that the battle jobs rest on, through a Field built as a battle scene
	/// holds it: a Field component with its inspector values, its tiles made from the tile prototype.
	/// </summary>
	public class FieldTests
	{
		private const int Columns = 5;
		private const int Rows = 4;

		/// <summary>A plain placeable: an obstacle that blocks its tile.</summary>
		private class Stone : Placeable
		{
		}

		private static Field BuildField(params IntVector2[] hidden)
		{
			Engine.Reset();
			Field field = null;
			Engine.RegisterScene("b2_mission_test", () => {
				var prototype = new GameObject("TilePrototype");
				prototype.AddComponent<PPSprite>().startSprite = "tile";
				prototype.SetActive(false);
				var go = new GameObject("Field");
				// The battle scene builder moves the field to z 145.
				go.transform.position = new Vector3(0.0f, -40.0f, 145.0f);
				field = go.AddComponent<Field>();
				field.tilePrototype = prototype;
				field.columns = Columns;
				field.rows = Rows;
				field.tileWidth = 100.0f;
				field.rowHeight = 75.0f;
				field.hiddenTiles = hidden;
			});
			Engine.LoadScene("b2_mission_test");
			Engine.RunFrame();
			return field;
		}

		/// <summary>Steps from the tile to every tile reachable over passable tiles.</summary>
		private static Dictionary<FieldTile, int> Steps(FieldTile from)
		{
			var steps = new Dictionary<FieldTile, int> { { from, 0 } };
			var queue = new Queue<FieldTile>();
			queue.Enqueue(from);
			while (queue.Count > 0) {
				var tile = queue.Dequeue();
				foreach (var neighbour in tile) {
					if (!steps.ContainsKey(neighbour) && neighbour.isPassableThrough) {
						steps[neighbour] = steps[tile] + 1;
						queue.Enqueue(neighbour);
					}
				}
			}
			return steps;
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
			var field = BuildField();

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
		public void ATileEnumeratesTheNeighboursThatExistInDirectionOrder()
		{
			var field = BuildField();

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
		}

		[Fact]
		public void StepsBetweenTilesAreTheHexDistance()
		{
			var field = BuildField();
			var from = field.GetTileAtIndex(0, 0);

			var steps = Steps(from);

			Assert.Equal(Columns * Rows, steps.Count);
			foreach (var pair in steps) {
				var d = pair.Key.index - from.index;
				Assert.Equal(Mathf.Max(Mathf.Abs(d.x), Mathf.Max(Mathf.Abs(d.y), Mathf.Abs(d.x - d.y))), pair.Value);
			}
			// Straight up the left edge, zigzagging between the shifted rows, takes one step a row.
			Assert.Equal(Rows - 1, steps[field.GetTileAtIndex((Rows - 1 + 1) / 2, Rows - 1)]);
		}

		[Fact]
		public void AnObstacleBlocksItsTileUntilItIsTakenOff()
		{
			var field = BuildField(new IntVector2(3, 2));
			var tile = field.GetTileAtIndex(1, 0);
			var root = new GameObject("Placeables");
			var stone = new GameObject("Stone").AddComponent<Stone>();
			stone.transform.parent = root.transform;
			stone.transform.position = tile.transform.position + new Vector3(20.0f, 10.0f, 0.0f);

			field.AssignPlaceables(root.transform);

			Assert.Same(tile, stone.tile);
			Assert.Equal(new List<Placeable> { stone }, tile.placeables);
			Assert.Equal(tile.transform.position.x, stone.transform.position.x);
			Assert.True(stone.transform.position.z < 145.0f);
			Assert.False(tile.isPassableThrough);
			Assert.False(tile.IsFreeFor(null));
			Assert.False(tile.IsFreeFor(new GameObject("Other").AddComponent<Stone>()));
			// Around the stone: from (0,0) to (2,0) takes the way through row 1.
			Assert.Equal(3, Steps(field.GetTileAtIndex(0, 0))[field.GetTileAtIndex(2, 0)]);

			var hidden = field.GetTileAtIndex(3, 2);
			Assert.True(hidden.isHidden);
			Assert.Same(hidden, field.GetTileAtPosition(hidden.transform.position));
			Assert.False(hidden.isPassableThrough);
			Assert.False(hidden.IsFreeFor(null));

			tile.DetachPlaceable(stone);

			Assert.Null(stone.tile);
			Assert.Empty(tile.placeables);
			Assert.True(tile.isPassableThrough);
			Assert.True(tile.IsFreeFor(null));
		}

		[Fact]
		public void LowerRowsAreDrawnInFrontAndHexSidesJoinUp()
		{
			var field = BuildField();
			var low = field.GetTileAtIndex(0, 0).transform.position.y;
			var high = field.GetTileAtIndex(2, Rows - 1).transform.position.y;

			Assert.True(field.GetZForY(low) < field.GetZForY(high));
			Assert.True(field.GetZForY(high) < 145.0f);

			var perimeter = 0.0f;
			for (var i = 0; i < Utilities.DirectionCount; ++i) {
				Vector2 from, to, nextFrom, nextTo;
				field.GetBorderLine(i, out from, out to);
				field.GetBorderLine(i + 1, out nextFrom, out nextTo);
				Assert.Equal(to, nextFrom);
				perimeter += field.GetBorderLength(i);
			}
			// Two upright sides of 2/3 of the row height and four slanted ones.
			Assert.Equal(2 * 50.0f + 4 * Mathf.Sqrt(50.0f * 50.0f + 25.0f * 25.0f), perimeter, 3);
		}
	}
}
