/*
 * Builds a ranked highscore table in two grids, a header grid and a body grid, whose cells are all
 * created in code, and fades it in cell by cell. Build clears both grids, the stored storyboards
 * and the cell counter, then adds the header and one row per score. Every cell goes through
 * CreateCell, which adds a bordered background and a text block and starts a storyboard that fades
 * them in. The shared _currentCell counter delays each cell's fade by 50 milliseconds more than
 * the one before, in creation order. Update only passes on to the scroller element.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using SuperShootEmUp.Components;

namespace SuperShootEmUp {
	public partial class Highscores : UserControl {
		/// <summary>
		/// False from construction until the first Build call completes.
		/// </summary>
		public bool Built { get; set; }
		/// <summary>
		/// Read from the "BlackBar" application resource with an as cast, so it is null when that
		/// resource is not a Brush.
		/// </summary>
		Brush _headerBackground;
		SolidColorBrush _rowBackground;
		SolidColorBrush _altRowBackground;
		SolidColorBrush _headerForeground;
		SolidColorBrush _RowForeground;
		SolidColorBrush _selectedForeground;
		/// <summary>
		/// Counts the cells created since the last Build, header and body together; CreateCell uses
		/// it to stagger each cell's fade.
		/// </summary>
		int _currentCell;
		List<Storyboard> _storyboards = new List<Storyboard>();

		/// <summary>
		/// Represents highscores table
		/// </summary>
		public Highscores() {
			InitializeComponent();
			_headerBackground = Application.Current.Resources["BlackBar"] as Brush;
			_rowBackground = new SolidColorBrush(Color.FromArgb(255, 128, 128, 128));
			_altRowBackground = new SolidColorBrush(Color.FromArgb(255, 90, 90, 90));
			_headerForeground = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
			_RowForeground = new SolidColorBrush(Color.FromArgb(255, 240, 240, 240));
			_selectedForeground = new SolidColorBrush(Color.FromArgb(255, 255, 255, 0));
			Built = false;
		}

		/// <summary>
		/// Update
		/// </summary>
		public void Update() {
			scroller.Update();
		}

		/// <summary>
		/// Creates rows
		/// </summary>
		/// <param name="scores">highscores</param>
		public void Build(List<Highscore> scores) {
			// Rebuilding clears the cells, their row and column definitions and the animations.
			Header.Children.Clear();
			Header.RowDefinitions.Clear();
			Header.ColumnDefinitions.Clear();
			Items.Children.Clear();
			Items.RowDefinitions.Clear();
			Items.ColumnDefinitions.Clear();
			_storyboards.Clear();
			// Reset so that the first header cell starts fading immediately.
			_currentCell = 0;

			AddHeader();
			// With an empty list the body grid gets no columns or rows, so only the header is
			// shown.
			if (scores.Count > 0) {
				Items.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });
				Items.ColumnDefinitions.Add(new ColumnDefinition());
				Items.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80) });
			}

			for (int i = 0; i < scores.Count; i++) {
				// Rows with even i (ranks 1, 3, 5 and so on) get the lighter grey, and ranks 2, 4
				// and so on get the darker one.
				AddRow(i + 1, scores[i], (i & 1) == 0 ? _rowBackground : _altRowBackground);
			}

			Built = true;
		}

		/// <summary>
		/// Create header
		/// </summary>
		public void AddHeader() {
			// The 50, star and 80 column widths match the body columns added in Build, so the
			// header lines up with the rows.
			Header.RowDefinitions.Add(new RowDefinition { Height = new GridLength(24) });
			Header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });
			Header.ColumnDefinitions.Add(new ColumnDefinition());
			Header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80) });
			// Header cells have a 1 pixel bottom border, and every column after the first also has
			// a 1 pixel left border as a divider.
			CreateCell(true, 0, 0, _headerBackground, new Thickness(0, 0, 0, 1), "Rank", FontWeights.Bold, _headerForeground);
			CreateCell(true, 1, 0, _headerBackground, new Thickness(1, 0, 0, 1), "Name", FontWeights.Bold, _headerForeground);
			CreateCell(true, 2, 0, _headerBackground, new Thickness(1, 0, 0, 1), "Score", FontWeights.Bold, _headerForeground);
		}

		/// <summary>
		/// Add row
		/// </summary>
		/// <param name="rank">rank number</param>
		/// <param name="score">score</param>
		/// <param name="background">background brush</param>
		public void AddRow(int rank, Highscore score, Brush background) {
			//Was it me who scored?
			var foreground = _RowForeground;
			// Rows whose name equals Common.Username get the yellow foreground.
			if (score.Username == Common.Username) {
				foreground = _selectedForeground;
			}

			Items.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });
			// RowDefinitions.Count - 1 is the index of the row just added; for example, the third
			// score goes into row 2.
			CreateCell(false, 0, Items.RowDefinitions.Count - 1, background, new Thickness(0, 0, 0, 0), rank.ToString(), FontWeights.Normal, foreground);
			CreateCell(false, 1, Items.RowDefinitions.Count - 1, background, new Thickness(1, 0, 0, 0), score.Username, FontWeights.Normal, foreground);
			// Pads the score to six digits, so 4200 shows as "004200"; longer scores are not cut.
			CreateCell(false, 2, Items.RowDefinitions.Count - 1, background, new Thickness(1, 0, 0, 0), score.Score.ToString().PadLeft(6, '0'), FontWeights.Normal, foreground);
		}

		/// <summary>
		/// Adds a table cell
		/// </summary>
		/// <param name="header">header or body</param>
		/// <param name="x">x column</param>
		/// <param name="y">y row</param>
		/// <param name="background">background paint</param>
		/// <param name="borderThickness">border thickness</param>
		/// <param name="content">innertxt</param>
		/// <param name="weight">font weight</param>
		/// <param name="foreground">forgroundpaint</param>
		public void CreateCell(bool header, int x, int y, Brush background, Thickness borderThickness, string content, FontWeight weight, Brush foreground) {
			var border = new Border { Opacity = 0 };
			var text = new TextBlock {
				Text = content,
				TextAlignment = TextAlignment.Center,
				FontFamily = new FontFamily("Arial"),
				FontSize = 14,
				FontWeight = weight,
				VerticalAlignment = VerticalAlignment.Center,
				Foreground = foreground,
				Opacity = 0,
				Margin = new Thickness(4, 0, 4, 0)
			};
			// The name column is left aligned, while the rank and score columns stay centered.
			if (x == 1) {
				text.TextAlignment = TextAlignment.Left;
			}
			border.Opacity = 0;
			border.BorderThickness = borderThickness;
			border.BorderBrush = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
			border.Background = background;
			border.HorizontalAlignment = HorizontalAlignment.Stretch;
			border.VerticalAlignment = VerticalAlignment.Stretch;
			border.SetValue(Grid.ColumnProperty, x);
			border.SetValue(Grid.RowProperty, y);
			text.SetValue(Grid.ColumnProperty, x);
			text.SetValue(Grid.RowProperty, y);

			if (header) {
				Header.Children.Add(border);
				Header.Children.Add(text);
			} else {
				Items.Children.Add(border);
				Items.Children.Add(text);
			}

			// The background fades only to 0.3 opacity while the text fades to full opacity.
			// Neither animation sets a Duration, so both use the default.
			var da1 = new DoubleAnimation { From = 0, To = 0.3 };
			Storyboard.SetTarget(da1, border);
			Storyboard.SetTargetProperty(da1, new PropertyPath("(UIElement.Opacity)"));

			var da2 = new DoubleAnimation { From = 0, To = 1 };
			Storyboard.SetTarget(da2, text);
			Storyboard.SetTargetProperty(da2, new PropertyPath("(UIElement.Opacity)"));

			var story = new Storyboard();
			story.Children.Add(da1);
			story.Children.Add(da2);
			// Delay is the cell index times 50 ms: the three header cells start at 0, 50 and 100
			// ms, and the name cell of rank 2 (cell 7) starts at 350 ms.
			story.BeginTime = new TimeSpan(0, 0, 0, 0, _currentCell * 50);
			_storyboards.Add(story);
			story.Begin();
			_currentCell++;
		}
	}
}
