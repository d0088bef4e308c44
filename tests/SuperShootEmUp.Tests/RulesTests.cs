/*
 * Checks game rules directly on HumanPlayer, Barrel, Collidable, PathFindingMap and the helper
 * classes. Most tests make bare tanks and bullets and call update methods one frame at a time. Two
 * tests start a full level through Game and count frames on the page. xUnit builds a new instance
 * for each test, so the constructor opens a guest page before every test.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Media3D;
using System.Xml;
using Host;
using SuperShootEmUp.Components;
using Xunit;

namespace SuperShootEmUp.Tests
{
	/// <summary>
	/// The rules the jobs rest on, through the game's own classes.
	/// </summary>
	public class RulesTests
	{
		/// <summary>
		/// Always the highest value: drops land on the far edge of their window.
		/// </summary>
		class HighestRandom : Random
		{
			/// <summary>
			/// Only Next(int) is overridden, so other Random methods keep their normal results.
			/// Next(8), for example, gives 7.
			/// </summary>
			public override int Next(int maxValue) { return maxValue - 1; }
		}

		public RulesTests()
		{
			Game.Start(null);
		}

		static HumanPlayer Tank()
		{
			return new HumanPlayer("../images/tank", 1, 1) { WeaponType = WeaponType.MachineGun };
		}

		static Bullet Shot(double strength, Character owner = null)
		{
			// A shot without an owner gets a fresh tank, so every bullet here has an owner.
			return new Bullet("../images/bullet", 1, 1) { Strength = strength, Owner = owner ?? Tank() };
		}

		[Fact]
		public void LineOfSightStopsAtWallsAndNearCellsAreFreeAndAway()
		{
			var map = new PathFindingMap();
			for (int x = 0; x < map.Width; x++)
			{
				for (int y = 0; y < map.Height; y++)
				{
					map.Grid[x, y] = new CellContent(x == 5 && y == 2 ? GridElement.Object : GridElement.Empty, null);
				}
			}
			map.WalkableTypes.Add(GridElement.Empty);

			// The single object at (5,2) blocks sight along row 2 but not along row 3.
			Assert.False(map.TestLOS(2, 2, 8, 2));
			Assert.True(map.TestLOS(2, 3, 8, 3));
			int cx, cy;
			map.GetCellNearTarget(8, 8, 0, 0, TargetMovePosition.Medium, out cx, out cy);
			// A negative cx stands for no cell found. Otherwise the cell must be empty and lie
			// outside the 4 by 4 corner at the origin.
			Assert.True(cx < 0 || (map.Get(cx, cy).Type == GridElement.Empty && (cx >= 4 || cy >= 4)));
		}

		[Fact]
		public void WheelAndSpeedPickupsStopAddingAtTheirCaps()
		{
			HumanPlayer tank = Tank();
			for (int i = 0; i < 8; i++)
			{
				tank.PickUp(PowerupType.Wheel);
				tank.PickUp(PowerupType.Speed);
			}
			// Eight pickups of each kind stop at the caps of 4 wheels and 6 speed. With the cap,
			// turning speed is 2 + 4 × 0.3 = 3.2 and speed is 1 + 6 × 0.15 = 1.9.
			Assert.Equal(4, tank.WheelPickups);
			Assert.Equal(2 + 4 * 0.3, tank.TurningSpeed, 6);
			Assert.Equal(6, tank.SpeedPickups);
			Assert.Equal(1 + 6 * 0.15, tank.Speed.X, 6);
		}

		[Fact]
		public void EnergyRecoversGraduallyToItsCapAndShieldLastsItsTimer()
		{
			HumanPlayer tank = Tank();
			tank.HP = 0.7;
			tank.PickUp(PowerupType.Energy);
			tank.UpdateEnergyRecovery();
			// One update after the energy pickup raises HP from 0.7 to 0.71. Forty more at that
			// rate would give 1.11, so HP of 1 shows the cap.
			Assert.Equal(0.71, tank.HP, 6);
			for (int i = 0; i < 40; i++)
			{
				tank.UpdateEnergyRecovery();
			}
			Assert.Equal(1, tank.HP);

			tank.PickUp(PowerupType.Shield);
			tank.PickUp(PowerupType.Shield);
			// After two shield pickups, the shield must still be on after 1399 updates and off at
			// the 1400th.
			for (int i = 0; i < 1399; i++)
			{
				tank.UpdatePowerups();
			}
			Assert.True(tank.IsShieldEnabled);
			tank.UpdatePowerups();
			Assert.False(tank.IsShieldEnabled);
		}

		[Fact]
		public void MachineGunWaits14FramesAndRocketsRunOutToTheMachineGun()
		{
			HumanPlayer tank = Tank();
			// A shot is refused for 13 frames and allowed on the 14th. Rockets are then fired
			// whenever allowed, and the count stops at 10 before the weapon goes back to the
			// machine gun.
			Assert.True(tank.Fire(false));
			for (int i = 0; i < 13; i++)
			{
				tank.UpdateFiring();
				Assert.False(tank.Fire(false));
			}
			tank.UpdateFiring();
			Assert.True(tank.Fire(false));

			tank = Tank();
			tank.PickUp(PowerupType.Rocket);
			int rockets = 0;
			for (int i = 0; i < 20 * 50; i++)
			{
				tank.UpdateFiring();
				if (tank.WeaponType == WeaponType.Rocket && tank.Fire(false))
				{
					rockets++;
				}
			}
			Assert.Equal(10, rockets);
			Assert.Equal(WeaponType.MachineGun, tank.WeaponType);
		}

		[Fact]
		public void CancelledShotIsNotTaken()
		{
			HumanPlayer tank = Tank();
			// A WeaponFire handler that sets Cancel makes Fire return false.
			tank.WeaponFire += (sender, e) => e.Cancel = true;
			Assert.False(tank.Fire(false));
		}

		[Fact]
		public void HitTestsTakeLeftAndTopEdgesAndCountCollisionPoints()
		{
			var box = new Collidable("", 1, 1) { x = 10, y = 20, Width = 30, Height = 40 };
			// The box covers x from 10 up to but not including 40, and y from 20 up to but not
			// including 60. The left and top edges hit, while x = 40 and y = 60 miss.
			Assert.True(box.HitTest(new Point(10, 20)));
			Assert.False(box.HitTest(new Point(40, 20)));
			Assert.False(box.HitTest(new Point(10, 60)));

			HumanPlayer tank = Tank();
			tank.Width = 30;
			tank.Height = 32;
			tank.CollisionPoints = new[] { new Point(3, 2), new Point(27, 2) };
			tank.UpdateTransformedPoints();
			// The expected results are 0 when only the first collision point (3,2) falls in the
			// box, 999 when both points do, and -1 when neither does.
			Assert.Equal(0, tank.HitTest(new Point(0, 0), new Size(10, 10), 0, 2));
			Assert.Equal(999, tank.HitTest(new Point(0, 0), new Size(30, 10), 0, 2));
			Assert.Equal(-1, tank.HitTest(new Point(0, 10), new Size(30, 10), 0, 2));
		}

		[Fact]
		public void DamageKillsOnlyBelowZeroAndShieldsAbsorbIt()
		{
			HumanPlayer tank = Tank();
			// HP is capped at 1, as the energy test shows. The expected values then fit a hit
			// taking a fifth of its strength: 2.5 leaves 0.5, and a second 2.5 leaves exactly 0,
			// which is not yet dead. A strength of 5.1 takes 1.02 and kills.
			tank.WeaponHit(Shot(2.5));
			Assert.Equal(0.5, tank.HP, 6);
			tank.WeaponHit(Shot(2.5));
			Assert.False(tank.IsDead);
			tank.PickUp(PowerupType.Shield);
			tank.WeaponHit(Shot(2.5));
			Assert.False(tank.IsDead);
			tank.SetShieldState(false);
			tank.UpdatePowerups();

			tank = Tank();
			tank.WeaponHit(Shot(5.1));
			Assert.True(tank.IsDead);

			var barrel = new Barrel("../images/barrel", 1, 1);
			int destroyed = 0;
			barrel.Destroyed += (sender, e) => destroyed++;
			// The barrel survives one 0.3 hit and raises Destroyed once, on the second hit.
			barrel.Hit(Shot(0.3));
			Assert.Equal(0, destroyed);
			barrel.Hit(Shot(0.3));
			Assert.Equal(1, destroyed);
		}

		[Fact]
		public void LevelEndsExactly300UnpausedFramesAfterTheHumanDies()
		{
			Page page = Game.StartLevel();
			Level level = Game.Level;
			level.LocalPlayer.WeaponHit(Shot(10));
			// The 400 frames spent paused must not count. After resuming, the game-over screen
			// appears only on the 300th frame.
			page.Execute("click pauseButton");
			page.Execute("wait 400");
			page.Execute("click pauseButton");
			page.Execute("wait 299");
			Assert.Equal(Visibility.Collapsed, Game.Find<Canvas>("gameOver").Visibility);
			page.Execute("wait 1");
			Assert.Equal(Visibility.Visible, Game.Find<Canvas>("gameOver").Visibility);
			Assert.False(level.PlayerWon);
			Assert.Equal(Visibility.Visible, Game.Find<TextBlock>("loose").Visibility);
		}

		[Fact]
		public void BonusesOfATankDyingInTheCornerStayOnTheGrid()
		{
			Game.StartLevel();
			Level level = Game.Level;
			var objects = Game.Layer<Canvas>(level, "Objects");
			CpuPlayer cpu = objects.Children.OfType<CpuPlayer>().Single();
			cpu.SetDifficulty(1);
			// Moving the tank to cell (16,14) puts it in the last cell of the 17 by 15 grid. With
			// HighestRandom, any drop lands at the far edge of its window, and the kill must still
			// complete and score.
			cpu.GridX = 16;
			cpu.GridY = 14;
			Random random = Common.Random;
			Common.Random = new HighestRandom();
			try
			{
				cpu.WeaponHit(Shot(10, level.LocalPlayer));
			}
			finally
			{
				// Common.Random is static and used by later tests, so it is put back even if the
				// hit throws.
				Common.Random = random;
			}
			Assert.DoesNotContain(cpu, objects.Children);
			Assert.Equal(1000, level.LocalPlayer.Score);
		}

		[Fact]
		public void HelpersComputeAnglesDistancesSegmentsMatricesAndUsers()
		{
			// 350 and 10 differ by 20 across 0. An angle of 135 for a point down and to the right
			// matches the arrow-key test, where 0 faces up.
			Assert.Equal(20, Common.CalculateDifferenceBetweenAngles(350, 10), 6);
			Assert.Equal(135, Common.CalculateAngle(new Point(0, 0), new Point(10, 10)), 3);
			Assert.Equal(44, Common.GetDistanceValue(0, 0, 3, 1));
			// A horizontal segment at y 15 must cross the rectangle, and one at y 25 must miss it.
			Assert.True(Common.SegmentIntersectRectangle(10, 10, 20, 20, 0, 15, 30, 15));
			Assert.False(Common.SegmentIntersectRectangle(10, 10, 20, 20, 0, 25, 30, 25));

			// Turning (1,0,0) a quarter turn about Y gives z -1. Scaling by 2 and then turning
			// about Z gives y 2.
			Point3 p = MatrixUtility.ApplyMatrixToVector(new Point3(1, 0, 0), MatrixUtility.CreateRotationY(Math.PI / 2));
			Assert.Equal(-1, p.Z, 6);
			Matrix3D both = MatrixUtility.ApplyMatrixToMatrix(MatrixUtility.CreateScale(2, 2, 2), MatrixUtility.CreateRotationZ(Math.PI / 2));
			Assert.Equal(2, MatrixUtility.ApplyMatrixToVector(new Point3(1, 0, 0), both).Y, 6);
			Assert.Equal("0,0,1", Point3.CrossProduct(new Point3(1, 0, 0), new Point3(0, 1, 0)).ToString());
			// A screen twice as wide as high halves the horizontal scale.
			Assert.Equal(0.5, MatrixUtility.CreateProjection(Math.PI / 2, 2, 1, 100).M11, 6);

			XmlReader reader = XmlReader.Create(new StringReader("<u i=\"7\" n=\"Sam\"/>"));
			reader.MoveToContent();
			// GameUser reads ID from the i attribute and Name from the n attribute.
			var user = new GameUser(reader);
			Assert.Equal(7, user.ID);
			Assert.Equal("Sam", user.Name);
		}
	}
}
