/*
 * GameVisual is a Canvas sprite whose frame images sit in an inner canvas, _main, with at most one
 * visible at a time. A frame list maps animation ticks to image indexes, and Update moves the
 * sprite and then steps that animation. Optional shadow and reflection canvases sit behind _main
 * and share its rotation and scale transforms, so turning or scaling the sprite turns them too.
 * When any image finishes loading, the sprite resizes to that bitmap's pixel size and centres
 * every transform origin. Hit tests and collision points work in canvas coordinates from x, y,
 * Width and Height.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Media3D;
using System.Windows.Media.Imaging;

namespace SuperShootEmUp.Components
{
	public class GameVisual : Canvas
	{
		/// <summary>
		/// Holds one Image per animation frame. Frames stores indexes into its Children, so
		/// inserting at the front shifts every index.
		/// </summary>
		protected Canvas _main = new Canvas();
		private Canvas _sub;
		private Canvas _reflectionSub;
		private Image _reflection;
		private Image _shadow;

		/// <summary>
		/// Replaced by UpdateTransformedPoints; it is not recomputed when Rotation changes.
		/// </summary>
		private List<Point> _transformedPoints = new List<Point>();
		protected int MoveSteps { get; set; }

		public List<Point> TransformedPoints { get { return _transformedPoints; } }
		public ScaleTransform ScaleTransform { get; set; }
		public RotateTransform RotationTransform { get; set; }
		public PlayState PlayState { get; set; }
		public LoopState LoopState { get; set; }
		public List<int> Frames { get; set; }
		public int CurrentFrame { get; set; }
		public string ShadowImage { get; set; }
		public int Index { get; set; }
		/// <summary>
		/// Midpoint of the bounds: at (10, 20) with size 40x30 it is (30, 35).
		/// </summary>
		public Point Center { get { return new Point(x + Width * 0.5, y + Height * 0.5); } }

		public virtual double x
		{
			get { return Canvas.GetLeft(this); }
			// NaN writes are ignored, so the old position stays.
			set { if (double.IsNaN(value)) { return; } Canvas.SetLeft(this, value); }
		}
		public virtual double y
		{
			get { return Canvas.GetTop(this); }
			set { if (double.IsNaN(value)) { return; } Canvas.SetTop(this, value); }
		}
		public int z 
		{
			get { return Canvas.GetZIndex(this); }
			set { Canvas.SetZIndex(this, value); }
		}
		public virtual double Rotation 
		{
			get
			{
				return RotationTransform.Angle;
			}
			set
			{
				// The angle passes through Common.NormalizeAngle before reaching the shared
				// transform, so the getter can return a different value than the one set.
				RotationTransform.Angle = Common.NormalizeAngle(value);
			}
		}
		public Point Direction { get; set; }
		public Point Speed { get; set; }
		public double TurningSpeed { get; set; }
		public Point[] CollisionPoints { get; set; }
		public int Wait { get; set; }
		public double Depth { get; set; }
		public string OriginalImageString { get; set; }

		public event GameVisualEventHandler CanElementMove;
		public event GameVisualEventHandler RemoveElement;

		//	Initalize 1 time sets
		public GameVisual(string image, int count, int frameDelay)
		{
			// The constructor sets state and loads frames before building the group.
			// RotationTransform and ScaleTransform must exist first because the shadow and
			// reflection transforms reuse the same instances.
			_main = new Canvas();
			_main.RenderTransform = new RotateTransform();
			this.Children.Add(_main);
			OriginalImageString = image;
			CollisionPoints = null;
			MoveSteps = 1;

			Frames = new List<int>();
			CurrentFrame = 0;
			PlayState = PlayState.Forward;
			LoopState = LoopState.PlayOnce;

			ScaleTransform = new ScaleTransform();
			RotationTransform = new RotateTransform();

			ShadowImage = string.Empty;
			Wait = 0;
			Index = 0;

			// Loads image_1.png to image_count.png and builds the frame list.
			ResetVisual(image, count, frameDelay);

			TransformGroup t = new TransformGroup();
			t.Children.Add(RotationTransform);
			t.Children.Add(ScaleTransform);
			_main.RenderTransform = t;
			Depth = 2;
			Reset();
		}
		/// <summary>
		/// Picks two points on the midline of the longer side, at its ends. For a 64x32 sprite at
		/// (0,0) they are (0,16) and (64,16). Equal sides use the vertical pair.
		/// </summary>
		public void GetHitTestCenters(out Point a, out Point b)
		{
			if (Width > Height)
			{
				a = new Point(x, y + Height * 0.5);
				b = new Point(x + Width, a.Y);
			}
			else
			{
				a = new Point(x + Width * 0.5, y);
				b = new Point(a.X, y + Height);
			}
		}
		public bool IsShadowEnabled()
		{
			return (_shadow != null && _sub.Children.Contains(_shadow));
		}
		public void SetShadowEnabledState(bool state, double offset)
		{
			// No shadow is possible without an image path. An enabled shadow is built only once,
			// so a later call with a new offset changes nothing until it is disabled and
			// re-enabled.
			if (ShadowImage.Length == 0) { return; }
			if (state)
			{
				if (_shadow == null)
				{
					_shadow = new Image()
					{
						Source = new BitmapImage(new Uri(ShadowImage, UriKind.Relative)),
						Stretch = Stretch.None,
						Opacity = 0.5,
					};
					_sub = new Canvas();
					// Inserting at index 0 of this canvas draws the shadow behind _main.
					_sub.Children.Insert(0, _shadow);
					_sub.Width = Width;
					_sub.Height = Height;
					TransformGroup t = new TransformGroup();
					TranslateTransform l = new TranslateTransform()
					{
						X = 0,
						Y = offset,
					};
					ScaleTransform s = ScaleTransform;
					t.Children.Add(RotationTransform);
					t.Children.Add(s);
					// The translation comes after rotation and scale, so the shadow offset stays
					// vertical on screen whatever the sprite's angle.
					t.Children.Add(l);
					_sub.RenderTransform = t;
					this.Children.Insert(0, _sub);
				}
			}
			else
			{
				if (_shadow != null)
				{
					_sub.Children.Remove(_shadow);
					this.Children.Remove(_sub);
					_sub = null;
					_shadow = null;
				}
			}
		}

		public bool IsReflectionEnabled()
		{
			return (_reflection != null && _reflectionSub.Children.Contains(_reflection));
		}

		public void SetReflectionEnabledState(bool state, double offset, bool mirrorY)
		{
			// The reflection copies the URI of the frame shown right now. Frames must not be empty
			// here, or the lookup throws.
			BitmapImage s = (BitmapImage)((Image)_main.Children[Frames[CurrentFrame]]).Source;
			if (state)
			{
				if (_reflection == null)
				{
					_reflection = new Image()
					{
						Source = new BitmapImage(s.UriSource),
						Stretch = Stretch.None,
						Opacity = 0.1,
					};
					_reflectionSub = new Canvas();
					_reflectionSub.Children.Insert(0, _reflection);
					_reflectionSub.Width = Width;
					_reflectionSub.Height = Height;
					TransformGroup t = new TransformGroup();
					TranslateTransform l = new TranslateTransform()
					{
						X = 0,
						Y = offset,
					};
					ScaleTransform s2 = ScaleTransform;
					t.Children.Add(RotationTransform);
					t.Children.Add(s2);
					t.Children.Add(l);
					_reflectionSub.RenderTransform = t;
					this.Children.Insert(0, _reflectionSub);
				}
			}
			else
			{
				if (_reflection != null)
				{
					_reflectionSub.Children.Remove(_reflection);
					this.Children.Remove(_reflectionSub);
					_reflectionSub = null;
					_reflection = null;
				}
			}
		}
		public void ResetVisual(string image, int count, int frameDelay)
		{
			// Also resets playback, so a new image set starts stopped at the first tick and plays
			// once. An empty image name leaves Frames empty, which makes UpdateFrame do nothing.
			_main.Children.Clear();
			Frames = new List<int>();
			CurrentFrame = 0;
			PlayState = PlayState.Forward;
			LoopState = LoopState.PlayOnce;
			Wait = 0;
			if (image.Length == 0) { return; }
			for (int i = 1; i <= count; i++)
			{
				Image img = AddImage(image + "_" + i.ToString() + ".png", false);
				if (i == 1) { img.Visibility = Visibility.Visible; }
			}
			Add1TimeAnimation(count, frameDelay);
		}
		/// <summary>
		/// Repeats each image index frameDelay times. Count 3 with delay 2 gives [0,0,1,1,2,2]. It
		/// appends to Frames, so calling it again extends the sequence.
		/// </summary>
		public void Add1TimeAnimation(int count, int frameDelay)
		{
			for (int i = 0; i < count; i++)
			{
				for (int n = 0; n < frameDelay; n++)
				{
					Frames.Add(i);
				}
			}
		}

		public virtual void Reset()
		{
			Direction = new Point();
			Speed = new Point();
			TurningSpeed = 1;
		}
		/// <summary>
		/// Position changes first, then the animation steps by one tick.
		/// </summary>
		public virtual void Update()
		{
			Move();
			UpdateFrame();
		}

		public virtual void UpdateFrame()
		{
			if (Frames.Count == 0) { return; }

			// The image shown before stepping is kept so that only a real change of image swaps
			// visibility.
			UIElement old = _main.Children[Frames[CurrentFrame]];

			// A positive Wait holds the current entry for that many ticks before stepping resumes.
			// Stopped has no case, so a stopped sprite keeps its last frame.
			if (Wait == 0)
			{
				switch (PlayState)
				{
					case PlayState.Forward:
						if (CurrentFrame < Frames.Count - 1) { CurrentFrame++; }
						else
						{
							if (LoopState == LoopState.Loop) { CurrentFrame = 0; }
							else { PlayState = PlayState.Stopped; }
						}
						break;
					case PlayState.Backward:
						if (CurrentFrame > 0) { CurrentFrame--; }
						else
						{
							if (LoopState == LoopState.Loop) { CurrentFrame = Frames.Count - 1; }
							else { PlayState = PlayState.Stopped; }
						}
						break;
				}
			}
			else
			{
				Wait--;
				if (Wait < 0) { Wait = 0; }
			}
			UIElement u = _main.Children[Frames[CurrentFrame]];
			// With [0,0,1,1], moving from entry 1 to entry 2 swaps from image 0 to image 1. Moving
			// from entry 0 to entry 1 swaps nothing.
			if (old != u)
			{
				old.Visibility = Visibility.Collapsed;
				u.Visibility = Visibility.Visible;
			}
		}
		public virtual void Move()
		{
			// The step is Direction times Speed per axis. Direction (1,0) with Speed (4,4) moves 4
			// to the right. Without a CanElementMove handler the sprite never moves. The handler
			// may rewrite NewPosition or set Cancel.
			if ((Direction.X != 0) || (Direction.Y != 0))
			{
				GameVisualEventArgs arg = new GameVisualEventArgs();
				if (CanElementMove != null)
				{
					arg.NewPosition = new Point(x + Direction.X * Speed.X, y + Direction.Y * Speed.Y);
					CanElementMove(this, arg);
					if (!arg.Cancel) { x = arg.NewPosition.X; y = arg.NewPosition.Y; }
				}
			}
		}
		/// <summary>
		/// True when this sprite's centre lies inside a box three times the element's size, one
		/// width and one height beyond each side. An element at (100,100) of size 20x20 accepts
		/// centre x in [80,140).
		/// </summary>
		public bool RoughHitTest(GameVisual element)
		{
			double x1 = x + Width * 0.5;
			double y1 = y + Height * 0.5;
			if (element == null) { return false; }
			return (x1 >= element.x - element.Width && x1 < element.x + element.Width * 2 && y1 >= element.y - element.Height && y1 < element.y + element.Height * 2);
		}
		public bool HitTest(GameVisual element)
		{
			// Tests the element's centre against this sprite's bounds, which include the left and
			// top edges but exclude the right and bottom ones.
			return HitTest(new Point(element.x + element.Width * 0.5, element.y + element.Height * 0.5));
		}
		public bool HitTest(Point p) { return (p.X >= x && p.X < x + Width && p.Y >= y && p.Y < y + Height); }
		public int HitTest(UIElement element, int startPointIndex, int length)
		{
			Point pos = new Point(Canvas.GetLeft(element), Canvas.GetTop(element));
			Size size;
			// Sprites use Width and Height, which are set from the bitmap's pixel size. Other
			// elements use their rendered ActualWidth and ActualHeight.
			if (element is GameVisual)
			{
				size = new Size((double)element.GetValue(WidthProperty), (double)element.GetValue(HeightProperty));
			}
			else
			{
				size = new Size((double)element.GetValue(ActualWidthProperty), (double)element.GetValue(ActualHeightProperty));
			}
			return HitTest(pos, size, startPointIndex, length);
		}

		/// <summary>
		/// Rotated collision points are shifted by this sprite's position and checked against the
		/// rectangle. The result is -1 if none is inside, the index of the last one inside counted
		/// from startPointIndex, or 999 if two or more are inside.
		/// </summary>
		public int HitTest(Point pos, Size size, int startPointIndex, int length)
		{
			List<Point> points = GetTransformedCollisionPoints(startPointIndex, length);
			int result = -1;
			int count = 0;
			int col = 0;
			for (int i = startPointIndex; i < startPointIndex + length; i++)
			{
				Point p = points[i - startPointIndex];
				if (p.X + x >= pos.X && p.X + x < pos.X + size.Width &&
					p.Y + y >= pos.Y && p.Y + y < pos.Y + size.Height)
				{
					result = count;
					col++;
				}
				count++;
			}
			if (col > 1)
			{
				result = 999;
			}
			return result;
		}
		/// <summary>
		/// CollisionPoints must be set before these overloads are called, or reading its Length
		/// fails.
		/// </summary>
		public void UpdateTransformedPoints() { _transformedPoints = GetTransformedCollisionPoints(0, CollisionPoints.Length); }
		public List<Point> GetTransformedCollisionPoints() { return GetTransformedCollisionPoints(0, CollisionPoints.Length); }
		public List<Point> GetTransformedCollisionPoints(int startPointIndex, int length)
		{
			// Each point is moved so the sprite centre is the origin and turned by -Rotation with
			// a Y-axis matrix. The X/Z plane stands for screen X/Y. The point is then moved back.
			double ang = -Rotation;
			Point3 t;
			Matrix3D m = MatrixUtility.CreateRotationY(MatrixUtility.DegToRad(ang));
			List<Point> points = new List<Point>();

			double w = Width * 0.5;
			double h = Height * 0.5;

			for (int i = startPointIndex; i < startPointIndex + length; i++)
			{
				Point p = CollisionPoints[i];
				t = new Point3(p.X - w, 0, p.Y - h);
				t = MatrixUtility.ApplyMatrixToVector(t, m);
				points.Add(new Point(t.X + w, t.Z + h));
			}
			return points;
		}
		/// <summary>
		/// Applies the same rotation to an offset vector but leaves out the centring, so the result
		/// is a direction and not a position.
		/// </summary>
		public Point GetDirection(Point offset)
		{
			double ang = -Rotation;
			Point3 t;
			Matrix3D m = MatrixUtility.CreateRotationY(MatrixUtility.DegToRad(ang));

			t = new Point3(offset.X, 0, offset.Y);
			t = MatrixUtility.ApplyMatrixToVector(t, m);
			return new Point(t.X, t.Z);
		}
		public Image AddImage(string image, bool prepend)
		{
			BitmapImage b1 = new BitmapImage(new Uri(image, UriKind.Relative));
			Image img1 = new Image()
			{
				Source = b1,
				Stretch = Stretch.None,
				Visibility = Visibility.Collapsed
			};
			img1.ImageFailed += new EventHandler<ExceptionRoutedEventArgs>(img1_ImageFailed);
			img1.ImageOpened += new EventHandler<RoutedEventArgs>(bitmap_ImageOpened);
			// New frames start collapsed. Prepending shifts the indexes that Frames already holds.
			if (!prepend) { _main.Children.Add(img1); }
			else { _main.Children.Insert(0, img1); }
			return img1;
		}

		private void img1_ImageFailed(object sender, ExceptionRoutedEventArgs e)
		{
		}
		public void Delete()
		{
			// This only raises the event. Removing the sprite from its parent is up to the
			// handler.
			if (RemoveElement != null) { RemoveElement(this, new GameVisualEventArgs()); }
		}
		protected virtual void OnSizeChanged() { }
		public void UpdateZ()
		{
			// y weighs 17 times x. At (10,5) the result is 95, and at (0,6) it is 102, so the
			// lower sprite draws on top while x stays under 17.
			z = (int)(y * 17 + x);
		}

		private void bitmap_ImageOpened(object sender, RoutedEventArgs e)
		{
			Image img1 = (Image)sender;
			BitmapImage b1 = (BitmapImage)img1.Source;
			// Every frame that loads sets the sizes again, so frames of different pixel sizes
			// leave the last one loaded in charge.
			Width = b1.PixelWidth;
			Height = b1.PixelHeight;
			_main.Width = b1.PixelWidth;
			_main.Height = b1.PixelHeight;
			if (_sub != null)
			{
				_sub.Width = b1.PixelWidth;
				_sub.Height = b1.PixelHeight;
				_sub.RenderTransformOrigin = new Point(0.5, 0.5);
			}
			if (_reflectionSub != null)
			{
				_reflectionSub.Width = b1.PixelWidth;
				_reflectionSub.Height = b1.PixelHeight;
				_reflectionSub.RenderTransformOrigin = new Point(0.5, 0.5);
			}
			// Centring the origin makes rotation and scale turn about the sprite's middle and not
			// its top-left corner.
			_main.RenderTransformOrigin = new Point(0.5, 0.5);
			OnSizeChanged();
		}
	}
}
