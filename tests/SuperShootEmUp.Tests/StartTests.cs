/*
 * Drives the game through Game.Start and the text commands of Page.Execute, then finds named
 * controls with Game.Find and asserts on them. The tests cover highscores posted to the site and
 * shown on the front page, the guest notice and the play counter kept by Game.Site, music options
 * surviving a restart, Space key handling and unhandled error reporting. Common.IsMusicEnabled is
 * static, so its value carries from one test to the next.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Host;
using Liquid;
using SuperShootEmUp.Components;
using Xunit;

namespace SuperShootEmUp.Tests
{
	/// <summary>
	/// Jobs run from the start: App, Startup and frames, as stubs/Host runs them.
	/// </summary>
	public class StartTests
	{
		[Fact]
		public async System.Threading.Tasks.Task FrontPageShowsUserAndHighscoresFromTheSite()
		{
			int score = 420;
			// The key is derived from the score and the name length: 6 letters give 6*5 = 30,
			// 420*30 = 12600, and shifting right by 3 gives 1575.
			var form = new FormUrlEncodedContent(new Dictionary<string, string> { { "username", "Tester" }, { "gamePageID", "515" },
				{ "score", score.ToString() }, { "key", ((score * ("Tester".Length * 5)) >> 3).ToString() }, { "level", "-1" } });
			(await new HttpClient().PostAsync(Game.Url("/App_CMS/services/Game.asmx/RegisterHighscore"), form)).EnsureSuccessStatusCode();
			var output = new StringWriter();
			Page page = Game.Start(output, "un=Tester");
			page.Execute("wait 70");
			page.Execute("show");

			Assert.Equal("Tester", Game.Find<TextBlock>("userLogin").Text);
			Assert.Contains("MyButton startGame", output.ToString());
			Highscores table = Game.Find<Canvas>("highscoresTableContainer").Children.OfType<Highscores>().Single();
			// The score rows are TextBlocks inside the Grid held by the "scroller" ContentControl,
			// and the logged-in user's row is picked by its text.
			TextBlock name = ((Grid)((ContentControl)table.FindName("scroller")).Content).Children.OfType<TextBlock>().First(t => t.Text == "Tester");
			Assert.Equal(Colors.Yellow, ((SolidColorBrush)name.Foreground).Color);
			Assert.Equal(Common.IsMusicEnabled ? MediaElementState.Playing : MediaElementState.Stopped, Game.Find<MediaElement>("ElementFrontMusic").CurrentState);
		}

		[Fact]
		public void GuestStartShowsNoticeOnceThenRecordsPlay()
		{
			Page page = Game.Start(null);
			page.Execute("wait 70");
			// Plays is read after startup, so only the click below can change it.
			int plays = Game.Site.Plays;
			page.Execute("click startGame");
			Assert.Equal(Visibility.Visible, Game.Find<Dialog>("notLoggedInDialog").Visibility);
			// Showing the notice alone must not count a play.
			Assert.Equal(plays, Game.Site.Plays);

			page.Execute("click notLoggedInDialog");
			page.Execute("wait 1");
			Assert.Equal(Visibility.Collapsed, Game.Find<Dialog>("notLoggedInDialog").Visibility);
			// The play is counted only after the notice is dismissed and a frame has run.
			Assert.Equal(plays + 1, Game.Site.Plays);
		}

		[Fact]
		public void OptionsActAtOnceAndHoldAfterRestart()
		{
			Page page = Game.Start(null);
			page.Execute("wait 1");
			page.Execute("click optionsButton");
			Assert.Equal(Visibility.Visible, Game.Find<Dialog>("optionsDialog").Visibility);
			page.Execute("click ElementMusicOption");
			// IsChecked.Value throws if the box is in the null state.
			bool music = Game.Find<CheckBox>("ElementMusicOption").IsChecked.Value;
			Assert.Equal(music, Common.IsMusicEnabled);
			// On the front page the choice starts or stops the front music, not the game's.
			Assert.Equal(music ? MediaElementState.Playing : MediaElementState.Stopped, Game.Find<MediaElement>("ElementFrontMusic").CurrentState);
			Assert.Equal(MediaElementState.Stopped, Game.Find<MediaElement>("ElementGameMusic").CurrentState);
			page.Execute("click optionsDialog");
			page.Exit();

			// A new process starts with music on; the stored choice must win.
			Common.IsMusicEnabled = !music;
			Game.Start(null);
			Assert.Equal(music, Game.Find<CheckBox>("ElementMusicOption").IsChecked);
			Assert.Equal(music, Common.IsMusicEnabled);
		}

		[Fact]
		public void SpaceReachesNeitherMyButtonNorMyCheckBox()
		{
			Page page = Game.Start(null);
			page.Execute("click optionsButton");
			// Clicking a button leaves no element focused.
			Assert.Null(FocusManager.GetFocusedElement());

			page.Execute("click ElementSFXOption");
			var sfx = Game.Find<CheckBox>("ElementSFXOption");
			bool? before = sfx.IsChecked;
			Assert.Same(sfx, FocusManager.GetFocusedElement());
			page.Execute("down Space");
			page.Execute("up Space");
			// The CheckBox keeps focus, but pressing Space must leave its state unchanged.
			Assert.Equal(before, sfx.IsChecked);
		}

		[Fact]
		public void UnhandledErrorIsReportedToTheScriptConsoleAndTheProgramGoesOn()
		{
			TextWriter error = Console.Error;
			var console = new StringWriter();
			Console.SetError(console);
			try
			{
				Page page = Game.Start(null);
				// Pause with no level running throws inside the click handler.
				page.Execute("click pauseButton");
				page.Execute("wait 70");
			}
			finally
			{
				// Restoring in finally keeps later tests writing to the real error stream even if
				// Execute throws.
				Console.SetError(error);
			}
			Assert.Contains("throw new Error(\"Unhandled Error in Silverlight Application", console.ToString());
			// The front page's start button still showing proves the program went on after the
			// error.
			Assert.Equal(Visibility.Visible, Game.Find<Button>("startGame").Visibility);
		}
	}
}
