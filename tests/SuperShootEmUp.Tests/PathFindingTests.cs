/*
 * Checks PathFindingMap.FindPath on a map walled down column 5, where the only gap is the bottom
 * row.
 */
using System.Linq;
using SuperShootEmUp.Components;
using Xunit;

namespace SuperShootEmUp.Tests
{
	public class PathFindingTests
	{
		/// <summary>
		/// Open 17x15 ground with a wall down column 5, open only at the bottom row.
		/// </summary>
		static PathFindingMap WalledMap()
		{
			var map = new PathFindingMap();
			for (int x = 0; x < map.Width; x++)
			{
				for (int y = 0; y < map.Height; y++)
				{
					map.Grid[x, y] = new CellContent(x == 5 && y < 14 ? GridElement.Object : GridElement.Empty, null);
				}
			}
			// Only Empty is made walkable, so the Object cells of the wall block the path.
			map.WalkableTypes.Add(GridElement.Empty);
			return map;
		}

		[Fact]
		public void FindPathGoesAroundAWall()
		{
			PathFindingMap map = WalledMap();
			var path = map.FindPath(2, 2, 8, 2).GetPath();

			Assert.Equal("2,2", path.First().ToString());
			Assert.Equal("8,2", path.Last().ToString());
			Assert.DoesNotContain(path, c => c.X == 5 && c.Y < 14);
			// A path from (2,2) to (8,2) must detour down through the gap at (5,14).
			Assert.Contains(path, c => c.X == 5 && c.Y == 14);
		}

		[Fact]
		public void FindPathIsNullWhenTheTargetIsWalledOff()
		{
			PathFindingMap map = WalledMap();
			// Closing the gap seals column 5, and FindPath must then return null rather than an
			// empty path.
			map.Grid[5, 14] = new CellContent(GridElement.Object, null);

			Assert.Null(map.FindPath(2, 2, 8, 2));
		}
	}
}
