/*
 * Plays the game through the host page. Each test calls Game.StartLevel to get a new page with
 * level 1 running. It then drives the page with page.Execute commands: key down and up, wait a
 * number of frames, and click a named element or a point. Afterwards it checks the level's
 * objects, the local player, and the texts and visibilities on the page. The helpers reach the
 * level's Objects layer by reflection through Game.Layer, and they build shots strong enough to
 * destroy a tank in one hit. Wait lengths are chosen around the level's end, which comes 300
 * frames after the deciding death.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using Host;
using SuperShootEmUp.Components;
using Xunit;

namespace SuperShootEmUp.Tests
{
	/// <summary>
	/// Jobs played from the host: levels built from levels/N.xml and run by the page.
	/// </summary>
	public class LevelTests
	{
		/// <summary>
		/// Objects is a property of the level's first child, read by reflection, so a renamed
		/// property fails here at run time.
		/// </summary>
		static Canvas Objects(Level level)
		{
			return Game.Layer<Canvas>(level, "Objects");
		}

		/// <summary>
		/// ToList takes a snapshot. WeaponHit removes a dead tank from Objects (see the DeadTank
		/// test), so WinLevel could not loop over the live Children collection while destroying
		/// tanks.
		/// </summary>
		static IEnumerable<CpuPlayer> Cpus(Level level)
		{
			return Objects(level).Children.OfType<CpuPlayer>().ToList();
		}

		/// <summary>
		/// A shot strong enough to destroy a tank at once.
		/// </summary>
		static Bullet Shot(Character owner)
		{
			// The owner is the tank the hit is credited to. The DeadTank test expects the local
			// player's score to reach 1000 after a kill with a shot it owns.
			return new Bullet("../images/bullet", 1, 1) { Strength = 10, Owner = owner };
		}

		/// <summary>
		/// Destroys every CPU tank, then runs the 300 frames to the level's end.
		/// </summary>
		static void WinLevel(Page page)
		{
			// Game.Level is read again for each tank rather than kept. After the destroy loop, 301
			// frames is one past the 300 that the DeadTank test shows the level needs before it
			// ends.
			foreach (CpuPlayer cpu in Cpus(Game.Level))
			{
				cpu.WeaponHit(Shot(Game.Level.LocalPlayer));
			}
			page.Execute("wait 301");
		}

		[Fact]
		public void LevelIsLoadedFromItsFile()
		{
			Game.StartLevel();
			Level level = Game.Level;
			Canvas objects = Objects(level);

			Assert.Equal(1, level.LevelNo);
			Assert.True(level.UseShadows && level.ShowTracks && !level.UseReflections);
			Assert.Equal(new Point(32, 32), new Point(level.LocalPlayer.x, level.LocalPlayer.y));
			Assert.Equal(135, level.LocalPlayer.Rotation);
			Assert.Single(Cpus(level));
			Assert.Equal(8, objects.Children.OfType<Barrel>().Count());
			// The exact-type check leaves out every subclass, so only plain obstacles are counted,
			// not barrels.
			Assert.Equal(14, objects.Children.OfType<Collidable>().Count(c => c.GetType() == typeof(Collidable)));
			// Each barrel has its shadow canvas behind the sprite.
			Assert.All(objects.Children.OfType<Barrel>(), b => Assert.Equal(2, b.Children.Count));
			Assert.All(objects.Children.OfType<Barrel>(), b => Assert.True(b.IsShadowEnabled()));

			// A reflection added beside the tank's shadow stays when the shadow goes.
			HumanPlayer player = level.LocalPlayer;
			player.SetReflectionEnabledState(true, 6.0, false);
			Assert.True(player.IsShadowEnabled() && player.IsReflectionEnabled());
			player.SetShadowEnabledState(false, 0);
			Assert.False(player.IsShadowEnabled());
			Assert.True(player.IsReflectionEnabled());
		}

		[Fact]
		public void ArrowKeysDriveAndTurnAndTheBorderStops()
		{
			// The tank starts at (32,32) facing 135, which moves it right and down. After 20
			// frames of Up, both coordinates must pass 40.
			Page page = Game.StartLevel();
			HumanPlayer player = Game.Level.LocalPlayer;
			page.Execute("down Up");
			page.Execute("wait 20");
			page.Execute("up Up");
			Assert.True(player.x > 40 && player.y > 40);

			// Holding Left for 45 frames must bring the rotation from 135 to exactly 0, which
			// faces up. The 200 frames of Up then run the tank into the top border, where y has to
			// be held between -4 and 0.
			page.Execute("down Left");
			page.Execute("wait 45");
			page.Execute("up Left");
			Assert.Equal(0, player.Rotation);
			page.Execute("down Up");
			page.Execute("wait 200");
			page.Execute("up Up");
			Assert.InRange(player.y, -4, 0);
		}

		[Fact]
		public void SpaceFiresAndDestroysTheBarrelInLine()
		{
			// The barrel at (96,96) lies on the 135 line from (32,32), since both coordinates grow
			// by 64. Firing for 80 frames must destroy it, and the score shows its 150 points
			// padded to six digits.
			Page page = Game.StartLevel();
			page.Execute("down Space");
			page.Execute("wait 80");
			page.Execute("up Space");

			Assert.DoesNotContain(Objects(Game.Level).Children.OfType<Barrel>(), b => b.x == 96 && b.y == 96);
			Assert.Equal("000150", Game.Find<TextBlock>("MyScore").Text);
		}

		[Fact]
		public void DrivingOntoAPowerupPicksItUp()
		{
			Page page = Game.StartLevel();
			// The barrel's content is swapped for a speed powerup. Shooting the barrel open and
			// then driving forward for 120 frames must reach the dropped powerup.
			Barrel barrel = Objects(Game.Level).Children.OfType<Barrel>().Single(b => b.x == 96 && b.y == 96);
			barrel.Child = Game.Level.CreatePowerup(PowerupType.Speed);
			page.Execute("down Space");
			page.Execute("wait 80");
			page.Execute("up Space");
			page.Execute("down Up");
			page.Execute("wait 120");
			page.Execute("up Up");

			// 350 is the barrel's 150 plus the 200 the test expects from picking the powerup up.
			Assert.Equal(1, Game.Level.LocalPlayer.SpeedPickups);
			Assert.Equal("x 1", Game.Find<TextBlock>("SpeedBonuses").Text);
			Assert.Equal("000350", Game.Find<TextBlock>("MyScore").Text);
		}

		[Fact]
		public void CpuTanksGetTheirLevelsDifficultyAndSetOff()
		{
			Page page = Game.StartLevel();
			CpuPlayer cpu = Cpus(Game.Level).Single();
			page.Execute("wait 200");
			// The tank starts at (480,416). After 200 frames it must have moved off that point.
			Assert.NotEqual(new Point(480, 416), new Point(cpu.x, cpu.y));
			// No path to the target: the tank stays, tracking.
			cpu.SetPath(null, true);
			Assert.Equal(CpuState.Tracking, cpu.State);

			// Level 3 is built straight from its class without a page. It exists only to read the
			// difficulty each tank gets from the level.
			var level3 = new Level(new levels.Lv3(), 3, null, default(System.Windows.Media.Color));
			// Ordering by Index gives a fixed order, so the three arrays can be compared element
			// by element.
			CpuPlayer[] tanks = Cpus(level3).OrderBy(c => c.Index).ToArray();
			Assert.Equal(new[] { 2, 3 }, tanks.Select(c => c.Index));
			Assert.Equal(new[] { 8, 3 }, tanks.Select(c => c.ChanceShootDestructibles));
			Assert.Equal(new[] { 2, 1 }, tanks.Select(c => c.SpeedPickups));
		}

		[Fact]
		public void DeadTankExplodesLeavesDirtAndTheLevelEndsWon()
		{
			Page page = Game.StartLevel();
			Level level = Game.Level;
			CpuPlayer cpu = Cpus(level).Single();
			// The tank must leave Objects at once and award 1000 points. The level still ends only
			// at the 300-frame mark: it is not over after 299 frames, and it is won by 301.
			cpu.WeaponHit(Shot(level.LocalPlayer));

			Assert.DoesNotContain(cpu, Objects(level).Children);
			Assert.Equal(1000, level.LocalPlayer.Score);
			page.Execute("wait 299");
			Assert.Equal(Visibility.Collapsed, Game.Find<Canvas>("gameOver").Visibility);
			page.Execute("wait 2");
			Assert.True(level.PlayerWon);
			Assert.Equal(Visibility.Visible, Game.Find<TextBlock>("win").Visibility);
		}

		[Fact]
		public void WinningGoesThroughTheTenLevelsToGameOver()
		{
			// One HumanPlayer is carried through all ten levels. Its score must reach at least ten
			// times the 1000 that a kill gives in level 1.
			Page page = Game.StartLevel();
			HumanPlayer player = Game.Level.LocalPlayer;
			for (int n = 1; n <= 10; n++)
			{
				Assert.Equal(n, Game.Level.LevelNo);
				Assert.Same(player, Game.Level.LocalPlayer);
				Assert.Equal(n < 10 ? "Level " + n : "Final Level", Game.Find<TextBlock>("levelText").Text);
				// Only the tenth win shows the game-over logo. Before that, gameoverButton leads
				// to the next level, and 70 frames pass its banner as in StartLevel.
				WinLevel(page);
				Assert.Equal(n == 10 ? Visibility.Visible : Visibility.Collapsed, Game.Find<TextBlock>("gameoverLogo").Visibility);
				page.Execute(n < 10 ? "click gameoverButton" : "wait 1");
				page.Execute("wait 70");
			}
			Assert.Equal(Visibility.Visible, Game.Find<Canvas>("gameOver").Visibility);
			Assert.True(player.Score >= 10000);
		}

		[Fact]
		public void LostGameSendsTheHighscoreAndRebuildsTheTable()
		{
			// The score is set to 777 before the human is killed by the CPU's shot, so the
			// submitted highscore is known.
			Page page = Game.StartLevel();
			Level level = Game.Level;
			level.LocalPlayer.Score = 777;
			level.LocalPlayer.WeaponHit(Shot(Cpus(level).Single()));
			page.Execute("wait 301");
			page.Execute("wait 1");
			page.Execute("click gameoverButton");
			Assert.Equal("000777", Game.Find<TextBlock>("yourHighScore").Text);
			// Submitting posts to the Site, whose RegisterHighscore keeps a score only when its
			// key checks. The Site is shared by the whole run and may hold earlier scores, so the
			// table is only checked to contain 000777.
			page.Execute("click highscoreSubmitButton");
			page.Execute("wait 70");

			Assert.Equal(Visibility.Visible, Game.Find<Canvas>("Front").Visibility);
			Highscores table = Game.Find<Canvas>("highscoresTableContainer").Children.OfType<Highscores>().Single();
			Grid items = (Grid)((ContentControl)table.FindName("scroller")).Content;
			Assert.Contains(items.Children.OfType<TextBlock>(), t => t.Text == "000777");

			// Building the same table again lays it out afresh.
			table.Build(new List<Highscore> { new Highscore { Username = "Sam", Score = 5 } });
			Grid header = (Grid)table.FindName("Header");
			Assert.Equal(new[] { 1, 3, 1, 3 }, new[] { header.RowDefinitions.Count, header.ColumnDefinitions.Count,
				items.RowDefinitions.Count, items.ColumnDefinitions.Count });
		}

		[Fact]
		public void TracksFadeAfter25FramesAndVanishAfter50()
		{
			Page page = Game.StartLevel();
			var tracks = Game.Layer<InkPresenter>(Game.Level, "Tracks");
			// Counting the strokes first lets the test follow only the strokes laid by this one
			// frame of driving.
			int before = tracks.Strokes.Count;
			page.Execute("down Up");
			page.Execute("wait 1");
			page.Execute("up Up");
			List<Stroke> laid = tracks.Strokes.Skip(before).ToList();
			Assert.NotEmpty(laid);

			// New strokes must keep alpha 32 through 25 frames and be between 1 and 31 at 35
			// frames. By 55 frames they must be removed from the layer.
			page.Execute("wait 25");
			Assert.All(laid, s => Assert.Equal(32, s.DrawingAttributes.Color.A));
			page.Execute("wait 10");
			Assert.All(laid, s => Assert.InRange(s.DrawingAttributes.Color.A, 1, 31));
			page.Execute("wait 20");
			Assert.All(laid, s => Assert.DoesNotContain(s, tracks.Strokes));
		}

		[Fact]
		public void ClickingATankMakesItTheEnemy()
		{
			Page page = Game.StartLevel();
			// Pausing first keeps the tank from moving between reading its position and clicking.
			// The click lands 15 right of and 16 below its top-left corner.
			page.Execute("click pauseButton");
			CpuPlayer cpu = Cpus(Game.Level).Single();
			page.Execute("click " + (cpu.x + 15) + " " + (cpu.y + 16));

			Assert.Same(cpu, Game.Level.LocalPlayer.Enemy);
		}

		[Fact]
		public void PauseButtonStopsAndResumesTheLevel()
		{
			Page page = Game.StartLevel();
			page.Execute("click pauseButton");
			Assert.True(Game.Level.Paused);
			// Up stays held and is never released. While the level is paused x stays at 32, and
			// once it resumes the same held key moves the tank on.
			page.Execute("down Up");
			page.Execute("wait 20");
			Assert.Equal(32, Game.Level.LocalPlayer.x);
			page.Execute("click pauseButton");
			page.Execute("wait 20");
			Assert.True(Game.Level.LocalPlayer.x > 32);
		}
	}
}
