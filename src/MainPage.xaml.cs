/*
 * Runs the game's single page: a per-frame loop driven by CompositionTarget.Rendering updates
 * either the current Level or, on the front screen, the highscore table, and also steps the music
 * fades. OnGameStart builds the Level for _currentLevelNumber, hands it the page's sound elements
 * and key events, and starts it paused. The level's GameOver event then decides between advancing
 * a level and ending the run. Storyboard Completed handlers chain the screen changes: GameFadeIn
 * unpauses play, GameOverFadeOut either starts the next level or returns to the front, and
 * GameFadeOut detaches the level. Highscores are fetched from and posted to a web service as XML,
 * and music and sound settings are kept through StorageHandler.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using SuperShootEmUp.Components;
using System.Xml;
using System.Windows.Media.Effects;
using Liquid;
using Liquid.Components;
using System.Windows.Browser;
using System;
using System.IO;

namespace SuperShootEmUp
{
	public partial class MainPage : UserControl
	{
		/// <summary>
		/// Once a game has started this stays non-null, because OnGameStart replaces it in the same
		/// call that clears it; while non-null, OnTick runs the level loop instead of the highscore
		/// table.
		/// </summary>
		private Level _level;
		/// <summary>
		/// Applied to the level at game over; while _blurOut is set, OnTick shrinks its radius by
		/// 0.5 per frame, so the starting radius of 5 reaches 0 in 10 frames.
		/// </summary>
		private BlurEffect _levelBlur;
		private bool _blurOut;
		List<Highscore> _highscores = new List<Highscore>();
		/// <summary>
		/// 0 means no run in progress, and 1 to 10 is the level OnGameStart builds next;
		/// GameOverFadeOut_Completed tests for a value above 0 to decide whether play continues.
		/// </summary>
		int _currentLevelNumber = 0;
		/// <summary>
		/// Kept after a win so the next Level is built with the same player; set to null when a run
		/// ends, which gameoverButton_Click reads as "run finished".
		/// </summary>
		HumanPlayer _currentPlayer;
		Highscores highscoresTable;
		/// <summary>
		/// Makes the not-logged-in dialog appear at most once, so the second pass through
		/// startGame_Click can start the game.
		/// </summary>
		bool _shownNotLoggedInDialog;
		/// <summary>
		/// Fade counters count down once per frame while their MusicState is a fading state.
		/// </summary>
		int _fadeoutTimer = 0;
		int _gameMusicFadeinTimer = 0;
		int _frontMusicFadeoutTimer = 0;
		MusicState _frontMusicState = MusicState.Playing;
		MusicState _gameMusicState;
		/// <summary>
		/// Target volume for the game music fade-in and the level restored to the front music;
		/// taken before any fade changes the volume.
		/// </summary>
		double _defaultVolume;

		public MainPage()
		{
			// Must run before any named element below is touched.
			InitializeComponent();
			// Asynchronous; the table is drawn later, when EndGetHighscores receives the response.
			LoadHighscores();
			
			// CompositionTarget.RenderingEvent is awesome, and gives you an existing OnTick like methodology in Silverlight!!!
			CompositionTarget.Rendering += new EventHandler(CompositionTarget_Rendering);
			// Caps Rendering callbacks, so a 100-frame fade lasts about 1.7 seconds at full rate.
			App.Current.Host.Settings.MaxFrameRate = 60;

			((System.Windows.Media.Animation.Timeline)(this.GameOverFadeOut)).Completed += new System.EventHandler(this.GameOverFadeOut_Completed);
			((System.Windows.Media.Animation.Timeline)(this.GameFadeIn)).Completed += new System.EventHandler(this.GameFadeIn_Completed);
			((System.Windows.Media.Animation.Timeline)(this.GameFadeOut)).Completed += new System.EventHandler(this.GameFadeOut_Completed);
			// Its Completed handler shows the start buttons and calls DisposeLevel, which does
			// nothing while no level exists.
			this.GameFadeOut.Begin();
			
			// Only a non-empty "un" resource replaces Common.Username; otherwise it is left as it
			// is.
			if (App.Current.Resources.Contains("un") && App.Current.Resources["un"].ToString().Length > 0)
			{
				Common.Username = App.Current.Resources["un"].ToString();
			}
			// An empty username is shown as a guest.
			if (Common.Username.Length > 0)
				this.userLogin.Text = Common.Username;
			else
				this.userLogin.Text = "Guest";

			// setup dialog button actions
			notLoggedInDialog.OkButtonContent = this.CreateDialogButtonContent("OK");
			optionsDialog.OkButtonContent = this.CreateDialogButtonContent("OK");
			helpDialog.OkButtonContent = this.CreateDialogButtonContent("OK");

			// set source for sounds and music
			ElementGameMusic.Source = new System.Uri(Common.MusicWebsiteURL + "music/D146-DogsOfWar-Villepigue.mp3", System.UriKind.Absolute);
			// Both music elements share this handler, which restarts whichever element ended, so
			// each track loops.
			ElementGameMusic.MediaEnded += new RoutedEventHandler(ElementGameMusic_MediaEnded);
			ElementFrontMusic.Source = new System.Uri(Common.MusicWebsiteURL + "music/SE13-HardScore-Schmidt.mp3", System.UriKind.Absolute);
			ElementFrontMusic.MediaEnded += new RoutedEventHandler(ElementGameMusic_MediaEnded);
			// The front music starts only once its media has opened.
			ElementFrontMusic.MediaOpened += new RoutedEventHandler(ElementFrontMusic_MediaOpened);

			// load preferences
			ElementMusicOption.IsChecked = StorageHandler.Get(StorageHandler.MusicEnabledName) as bool?;
			ElementSFXOption.IsChecked = StorageHandler.Get(StorageHandler.SfxEnabledName) as bool?;
			if (ElementMusicOption.IsChecked == null) ElementMusicOption.IsChecked = true;
			if (ElementSFXOption.IsChecked == null) ElementSFXOption.IsChecked = true;
			Common.IsMusicEnabled = ElementMusicOption.IsChecked.GetValueOrDefault();
			Common.IsSfxEnabled = ElementSFXOption.IsChecked.GetValueOrDefault();
			// True only on the run where the FirstPlay key has never been stored; it is written at
			// once, so later runs see false.
			Common.IsFirstPlay = StorageHandler.Get(StorageHandler.FirstPlay) == null;
			StorageHandler.Set(StorageHandler.FirstPlay, false);
			// The instance ID is generated once and then reused from storage on every later run.
			if (StorageHandler.Get(StorageHandler.InstanceIDName) == null) StorageHandler.Set(StorageHandler.InstanceIDName, Guid.NewGuid().ToString());
			if (StorageHandler.Get(StorageHandler.InstanceIDName) != null)
				Common.InstanceID = StorageHandler.Get(StorageHandler.InstanceIDName).ToString();

			// Captured before any fade lowers the volume.
			_defaultVolume = ElementGameMusic.Volume;

			((System.Windows.Media.Animation.Timeline)(this.LevelNoFadeOut)).Completed += new System.EventHandler(this.LevelNoFadeOut_Completed);
		}

		

		private void LevelNoFadeOut_Completed(object sender, System.EventArgs e)
		{
			// Hides the "get ready" banner once its fade has finished; OnGameStart makes it
			// visible again for each level.
			getReady.Visibility = Visibility.Collapsed;
		}

		void ElementFrontMusic_MediaOpened(object sender, RoutedEventArgs e)
		{
			Common.PlayMusic(ElementFrontMusic);
		}

		private object CreateDialogButtonContent(string text)
		{
			TextBlock item = new TextBlock
			{
				Text = text,
				FontFamily = new FontFamily("Arial"),
				FontSize = 16.0,
				Foreground = new SolidColorBrush(Colors.White)
			};

			return item;
		}

		/// <summary>
		/// One frame of the game. A level, once it exists, takes priority over the menu; the
		/// highscore table updates only after a fetch has built it.
		/// </summary>
		void OnTick(object sender, EventArgs e)
		{
			// Only the level loop runs while in the level otherwise the menu loop runs when the
			//   front page is visible
			if (_level != null)
			{
				_level.Update();
			}
			else if (Front.Visibility == Visibility.Visible && highscoresTable != null)
			{
				highscoresTable.Update();
			}

			if (_blurOut)
			{
				_levelBlur.Radius -= 0.5;
				if (_levelBlur.Radius < 0)
					_levelBlur.Radius = 0;
			}

			// UpdateNibble cycles 0, 1, 2, 3 through the low two bits; for example, Ticks 6 gives
			// 2.
			Common.Ticks++;
			Common.UpdateNibble = Common.Ticks & 3;

			UpdateMusic();
		}

		private void UpdateMusic()
		{
			// While music is disabled the fade timers and states are frozen rather than reset.
			if (!Common.IsMusicEnabled)
			{
				return;
			}

			// With a timer of 100, the volume drops by 0.01 on 99 frames, and the element stops on
			// the 100th.
			if (_gameMusicState == MusicState.FadingOut)
			{
				_fadeoutTimer--;

				if (_fadeoutTimer <= 0)
				{
					_fadeoutTimer = 0;
					_gameMusicState = MusicState.Stopped;
					ElementGameMusic.Stop();
				}
				else
				{
					ElementGameMusic.Volume -= 0.01;
				}
			}
			else if (_gameMusicState == MusicState.FadingIn)
			{
				_gameMusicFadeinTimer--;

				if (_gameMusicFadeinTimer <= 0)
				{
					_gameMusicFadeinTimer = 0;
					_gameMusicState = MusicState.Playing;
				}
				else
				{
					ElementGameMusic.Volume += 0.01;
					if (ElementGameMusic.Volume >= _defaultVolume)
					{
						ElementGameMusic.Volume = _defaultVolume;
					}
				}
			}

			// The front music fades on its own 50-frame timer, so it is lowered 49 times before
			// stopping.
			if (_frontMusicState == MusicState.FadingOut)
			{
				_frontMusicFadeoutTimer--;

				if (_frontMusicFadeoutTimer <= 0)
				{
					_frontMusicFadeoutTimer = 0;
					_frontMusicState = MusicState.Stopped;
					ElementFrontMusic.Stop();
				}
				else
				{
					ElementFrontMusic.Volume -= 0.01;
					Common.Debug(ElementFrontMusic.Volume);
				}
			}
		}

		void CompositionTarget_Rendering(object sender, EventArgs e)
		{
			OnTick(sender, e);
		}

		/// <summary>
		/// Starts the level numbered _currentLevelNumber. It is called both for a new run and
		/// between levels, so any previous level is cleaned up first.
		/// </summary>
		void OnGameStart(string userOrder)
		{
			var gameusers = new List<GameUser>();
			var p1 = new GameUser(0,"Sam")
			{
				IsCpu = false,
				IsLocal = true
			};
			var p2 = new GameUser(1, "Com")
			{
				IsCpu = true
			};
			gameusers.Add(p1);
			gameusers.Add(p2);

			if (_level != null)
			{
				_level.Cleanup();
				_level = null;
			}

			// A play is recorded only when a run begins at level 1, not on each later level.
			if (_currentLevelNumber == 1)
			{
				RecordGamePlay();
			}
			// Each case pairs a level definition with its tint colour, whose first argument is
			// alpha. Any number outside 1 to 10 falls to the default case.
			switch (_currentLevelNumber)
			{
				case 1:
					_level = new Level(new levels.Lv1(), 1, _currentPlayer, Color.FromArgb(32, 41, 21, 0));
					break;

				case 2:
					_level = new Level(new levels.Lv2(), 2, _currentPlayer, Color.FromArgb(16, 128, 128, 128));
					break;

				case 3:
					_level = new Level(new levels.Lv3(), 3, _currentPlayer, Color.FromArgb(32, 41, 21, 0));
					break;

				case 4:
					_level = new Level(new levels.Lv4(), 4, _currentPlayer, Color.FromArgb(32, 79, 77, 62));
					break;

				case 5:
					_level = new Level(new levels.Lv5(), 5, _currentPlayer, Color.FromArgb(32, 79, 77, 62));
					break;

				case 6:
					_level = new Level(new levels.Lv6(), 6, _currentPlayer, Color.FromArgb(32, 79, 77, 62));
					break;

				case 7:
					_level = new Level(new levels.Lv7(), 7, _currentPlayer, Color.FromArgb(32, 79, 77, 62));
					break;

				case 8:
					_level = new Level(new levels.Lv8(), 8, _currentPlayer, Color.FromArgb(32, 79, 77, 62));
					break;

				case 9:
					_level = new Level(new levels.Lv9(), 9, _currentPlayer, Color.FromArgb(32, 151, 102, 68));
					break;

				case 10:
					_level = new Level(new levels.Lv10(), 10, _currentPlayer, Color.FromArgb(32, 151, 102, 68));
					break;

				default:
					_level = new Level(new levels.Lv5(), 5, _currentPlayer, Color.FromArgb(32, 41, 21, 0));
					break;
			}
			// The level starts paused; GameFadeIn_Completed or GameOverFadeOut_Completed unpauses
			// it.
			_level.GameOver += new EventHandler(_level_GameOver);
			_level.BonusCollected += new EventHandler(_level_BonusCollected);
			_level.Paused = true;

			// Each effect type gets a pool of six MediaElements, and the player explosion and the
			// pickups get one each.
			_level.SoundsBullet.Add(ElementGun1);
			_level.SoundsBullet.Add(ElementGun2);
			_level.SoundsBullet.Add(ElementGun3);
			_level.SoundsBullet.Add(ElementGun4);
			_level.SoundsBullet.Add(ElementGun5);
			_level.SoundsBullet.Add(ElementGun6);
			_level.SoundsRocket.Add(ElementRocket1);
			_level.SoundsRocket.Add(ElementRocket2);
			_level.SoundsRocket.Add(ElementRocket3);
			_level.SoundsRocket.Add(ElementRocket4);
			_level.SoundsRocket.Add(ElementRocket5);
			_level.SoundsRocket.Add(ElementRocket6);
			_level.SoundsBarrel.Add(ElementExpBarrel1);
			_level.SoundsBarrel.Add(ElementExpBarrel2);
			_level.SoundsBarrel.Add(ElementExpBarrel3);
			_level.SoundsBarrel.Add(ElementExpBarrel4);
			_level.SoundsBarrel.Add(ElementExpBarrel5);
			_level.SoundsBarrel.Add(ElementExpBarrel6);
			_level.SoundPlayerExp = ElementExpPlayer;
			_level.SoundsHit.Add(ElementHit1);
			_level.SoundsHit.Add(ElementHit2);
			_level.SoundsHit.Add(ElementHit3);
			_level.SoundsHit.Add(ElementHit4);
			_level.SoundsHit.Add(ElementHit5);
			_level.SoundsHit.Add(ElementHit6);
			_level.SoundMissilePickup = ElementMissilePickup;
			_level.SoundEnergyPickup = ElementEnergyPickup;
			_level.SoundShieldPickup = ElementShieldPickup;
			_level.SoundSpeedPickup = ElementSpeedPickup;
			_level.SoundWheelPickup = ElementWheelPickup;

			// Called only after all sound elements are attached.
			_level.Ready();

			GameRoot.Children.Add(_level);
			// Key events reach the level through the page; DisposeLevel detaches them again.
			this.KeyDown += new KeyEventHandler(_level.MainPage_KeyDown);
			this.KeyUp += new KeyEventHandler(_level.MainPage_KeyUp);
			GameRoot.Visibility = System.Windows.Visibility.Visible;

			// Crossfade: the game music rises from silence over 100 frames while the front music
			// fades over 50.
			ElementGameMusic.Volume = 0;
			_gameMusicState = MusicState.FadingIn;
			_gameMusicFadeinTimer = 100;			
			Common.PlayMusic(ElementGameMusic);

			_frontMusicFadeoutTimer = 50;
			_frontMusicState = MusicState.FadingOut;

			// Level 10 is labelled "Final Level" instead of by number.
			if (_level.LevelNo < 10)
			{
				levelText.Text = "Level " + _level.LevelNo.ToString();
			}
			else
			{
				levelText.Text = "Final Level";
			}
			// Reset each level because LevelNoFadeOut leaves the banner collapsed.
			this.getReady.Opacity = 1;
			this.getReady.Visibility = Visibility.Visible;
			this.LevelNoFadeOut.Begin();
		}

		void _level_BonusCollected(object sender, EventArgs e)
		{
			// Only HumanPlayer senders update the HUD. The score is zero-padded to six digits, so
			// 1234 shows as "001234".
			if (sender is HumanPlayer)
			{
				HumanPlayer myPlayer = (HumanPlayer)sender;
				RocketBonuses.Text = "x " + myPlayer.RocketPickups.ToString();
				SpeedBonuses.Text = "x " + myPlayer.SpeedPickups.ToString();
				WheelBonuses.Text = "x " + myPlayer.WheelPickups.ToString();
				ShieldBonuses.Text = "x " + myPlayer.ShieldPickups.ToString();
				MyScore.Text = myPlayer.Score.ToString().PadLeft(6, '0');
			}
		}

		/// <summary>
		/// Blurs the level and shows the win or lose panel. A visible gameoverLogo afterwards marks
		/// the run as finished, either lost or won past the last level.
		/// </summary>
		void _level_GameOver(object sender, EventArgs e)
		{
			_levelBlur = new BlurEffect();
			_levelBlur.Radius = 5;
			_level.Effect = _levelBlur;

			gameOver.Visibility = Visibility.Visible;
			gameOver.Opacity = 0;
			if (_level.PlayerWon)
			{
				_currentPlayer = _level.LocalPlayer;
				gameoverLogo.Visibility = Visibility.Collapsed;
				win.Visibility = Visibility.Visible;
				loose.Visibility = Visibility.Collapsed;
				win.Opacity = 0;
				WinFadeIn.Begin();

				// Winning level 10 makes this 11, which ends the run and resets the counters like
				// a loss.
				_currentLevelNumber++;
				if (_currentLevelNumber > 10)
				{
					this.gameoverLogo.Visibility = Visibility.Visible;
					_currentPlayer = null;
					_currentLevelNumber = 0;
				}
			}
			else
			{
				this.gameoverLogo.Visibility = Visibility.Visible;
				loose.Visibility = Visibility.Visible;
				win.Visibility = Visibility.Collapsed;
				loose.Opacity = 0;
				LooseFadeIn.Begin();

				_currentLevelNumber = 0;
				_currentPlayer = null;
			}
			// Only a finished run saves its score and fades the game music out; a mid-run win
			// keeps the music playing.
			if (this.gameoverLogo.Visibility == Visibility.Visible)
			{
				if (Common.Username.Length > 0)
				{
					SaveHighscore(_level.LocalPlayer.Score);
				}
				_gameMusicState = MusicState.FadingOut;
				_fadeoutTimer = 100;
			}
			GameOverFadeIn.Begin();
			this.gameoverButton.IsEnabled = true;
		}

		private void startGame_Click(object sender, RoutedEventArgs e)
		{
			// The first start without a username shows the dialog and returns; closing the dialog
			// sets the flag and calls back here, and that second pass starts the game.
			if (!_shownNotLoggedInDialog && Common.Username.Length == 0)
			{
				notLoggedInDialog.ShowAsModal();
				return;
			}

			_currentLevelNumber = 1;
			this.OnGameStart("");
			// Its completion hides Front and unpauses the level.
			this.GameFadeIn.Begin();
			this.startGame.Visibility = Visibility.Collapsed;
			this.moreGames.Visibility = Visibility.Collapsed;
		}

		private void GameFadeOut_Completed(object sender, EventArgs e)
		{
			this.startGame.Visibility = Visibility.Visible;
			this.moreGames.Visibility = Visibility.Visible;
			// Runs at construction and after each return to the front.
			DisposeLevel();
		}
		
		/// <summary>
		/// Does nothing unless the level is still in GameRoot, so repeated calls are harmless. The
		/// removal with a new delegate works because delegates compare equal by target and method.
		/// </summary>
		private void DisposeLevel()
		{
			if (_level != null && GameRoot.Children.Contains(_level))
			{
				this.KeyDown -= new KeyEventHandler(_level.MainPage_KeyDown);
				this.KeyUp -= new KeyEventHandler(_level.MainPage_KeyUp);
				_level.GameOver -= new EventHandler(_level_GameOver);

				GameRoot.Children.Remove(_level);
				
				_level.Paused = true;
			}
		}

		private void GameFadeIn_Completed(object sender, EventArgs e)
		{
			this.Front.Visibility = Visibility.Collapsed;
			this.Front.Opacity = 1;
			_level.Paused = false;
		}

		/// <summary>
		/// A positive level number means a won, non-final level. The next level is built and
		/// unpaused at once, since no GameFadeIn runs in this case. Otherwise the front is
		/// restored, the blur is removed and GameFadeOut detaches the level.
		/// </summary>
		private void GameOverFadeOut_Completed(object sender, EventArgs e)
		{
			_blurOut = false;
			if (_currentLevelNumber > 0)
			{
				DisposeLevel();
				this.OnGameStart("");
				_level.Paused = false;
			}
			else
			{
				this.Front.Visibility = Visibility.Visible;
				_level.Effect = null;
				this.GameFadeOut.Begin();
			}
		}

		private void DrawHighscoreTable()
		{
			// A new Highscores control replaces whatever the container held, and OnTick updates it
			// from then on.
			highscoresTable = new Highscores();
			highscoresTable.Build(_highscores);

			this.highscoresTableContainer.Children.Clear();
			this.highscoresTableContainer.Children.Add(highscoresTable);
		}

		private void LoadHighscores()
		{
			// Posts with level "-1"; the reply is parsed by EndGetHighscores.
			Comms c = new Comms(new Uri(Common.WebsiteURL + "App_CMS/services/Game.asmx/FetchHighscores"), "POST", false,
				new KeyValuePair<string, string>("gamePageID", "515"),
				new KeyValuePair<string, string>("level", "-1"));
			c.ResponseComplete += new HttpResponseCompleteEventHandler(EndGetHighscores);
			c.Execute(null);
		}

		private void SaveHighscore(int score)
		{
			// Just a light key, as anyone with source code or can use Fiddler can submit whatever they
			//   want to the webservice
			int key = (score * (Common.Username.Length * 5)) >> 3;
			// Nothing is sent for a zero score or a guest. Key example: score 1000 with a
			// 4-character username gives (1000 * 20) >> 3 = 2500.
			if (score > 0 && Common.Username.Length > 0)
			{
				Comms c = new Comms(new Uri(Common.WebsiteURL + "App_CMS/services/Game.asmx/RegisterHighscore"), "POST", false,
					new KeyValuePair<string, string>("username", Common.Username),
					new KeyValuePair<string, string>("gamePageID", "515"),
					new KeyValuePair<string, string>("score", score.ToString()),
					new KeyValuePair<string, string>("key", key.ToString()),
					new KeyValuePair<string, string>("level", "-1"));
				// The reply is parsed as a highscore list, so the table is redrawn from it.
				c.ResponseComplete += new HttpResponseCompleteEventHandler(EndGetHighscores);
				c.Execute(null);
			}
		}

		private void RecordGamePlay()
		{
			Comms c = new Comms(new Uri(Common.WebsiteURL + "App_CMS/services/Game.asmx/RegisterGamePlay"), "POST", false,
				new KeyValuePair<string, string>("username", Common.Username),
				new KeyValuePair<string, string>("gamePageID", "515"),
				new KeyValuePair<string, string>("instanceID", Common.InstanceID.ToString()));
			c.ResponseComplete += new HttpResponseCompleteEventHandler(EndRecordGamePlay);
			c.Execute(null);
		}

		void EndRecordGamePlay(HttpResponseCompleteEventArgs e)
		{
			// do nothing
		}

		/// <summary>
		/// Replaces _highscores with one entry per "s" element, read from its user, date and score
		/// attributes. DateTime.Parse and int.Parse throw if an attribute is missing or malformed.
		/// </summary>
		void EndGetHighscores(HttpResponseCompleteEventArgs e)
		{
			System.Xml.XmlReader xml = System.Xml.XmlReader.Create(new StringReader(e.Response));

			this._highscores.Clear();
			while (xml.Read())
			{
				if (xml.NodeType == System.Xml.XmlNodeType.Element)
				{
					if (xml.Name == "s")
					{
						Highscore h = new Highscore
						{
							Username = xml.GetAttribute("user"),
							Date = DateTime.Parse(xml.GetAttribute("date")),
							Score = int.Parse(xml.GetAttribute("score"))
						};
						this._highscores.Add(h);
					}
				}
			}
			xml.Close();

			DrawHighscoreTable();
		}

		private void notLoggedInDialog_Closed(object sender, Liquid.DialogEventArgs e)
		{
			_shownNotLoggedInDialog = true;
			startGame_Click(sender, null);
		}

		private void Button_Click(object sender, RoutedEventArgs e)
		{
			// Toggles pause on the current level, which must exist.
			_level.Paused = !_level.Paused;
		}

		private void gameoverButton_Click(object sender, RoutedEventArgs e)
		{
			// The personal highscore panel appears only for a logged-in user with a positive score
			// whose run has ended; otherwise the page goes straight to the continue path.
			if (Common.Username.Length > 0 && _level.LocalPlayer.Score > 0 && _currentPlayer == null)
			{
				yourHighScore.Text = _level.LocalPlayer.Score.ToString().PadLeft(6, '0');
				youHaveAHighScore.Visibility = Visibility.Visible;
				gameOver.Visibility = Visibility.Collapsed;
			}
			else
			{
				highscoreSubmitButton_Click(sender, e);
			}
		}

		/// <summary>
		/// Starts the game-over fade and the blur removal, and returns keyboard focus to the page
		/// so key events reach the level. The front music restarts at full volume; if the run
		/// continues, OnGameStart begins fading it out again.
		/// </summary>
		private void highscoreSubmitButton_Click(object sender, RoutedEventArgs e)
		{
			youHaveAHighScore.Visibility = Visibility.Collapsed;
			GameOverFadeOut.Begin();
			_blurOut = true;
			this.gameoverButton.IsEnabled = false;
			this.Focus();
			ElementFrontMusic.Volume = _defaultVolume;
			Common.PlayMusic(ElementFrontMusic);
		}

		void ElementGameMusic_MediaEnded(object sender, RoutedEventArgs e)
		{
			// Restarts whichever element ended, which keeps the music looping.
			Common.PlayMusic((MediaElement)sender);
		}

		private void ElementMusicOption_Click(object sender, RoutedEventArgs e)
		{
			// Applies immediately to the track that matches the visible screen, and the choice is
			// saved for later runs.
			Common.IsMusicEnabled = ElementMusicOption.IsChecked.GetValueOrDefault();
			Common.PlayMusic(Front.Visibility == Visibility.Visible ? ElementFrontMusic : ElementGameMusic);
			StorageHandler.Set(StorageHandler.MusicEnabledName, Common.IsMusicEnabled);
		}

		private void ElementSFXOption_Click(object sender, RoutedEventArgs e)
		{
			// Saved for later runs; it does not change any sound that is already playing.
			Common.IsSfxEnabled = ElementSFXOption.IsChecked.GetValueOrDefault();
			StorageHandler.Set(StorageHandler.SfxEnabledName, Common.IsSfxEnabled);
		}

		private void optionsButton_Click(object sender, RoutedEventArgs e)
		{
			this.optionsDialog.ShowAsModal();
		}

		private void helpButton_Click(object sender, RoutedEventArgs e)
		{
			this.helpDialog.ShowAsModal();
		}
	}
}
