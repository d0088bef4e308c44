/*
 * Collidable extends GameVisual with a list of local collision corner points, created empty. It
 * overrides the size-change hook with an empty body. UpdatePoints fills the list with the four
 * corners of a box centred on the origin, for example (-32,-16) to (32,16) for a 64x32 visual.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace SuperShootEmUp.Components
{
	public class Collidable : GameVisual
	{
		public List<Point> Points { get; set; }
		public Collidable(string image, int count, int frameDelay) : base(image, count, frameDelay)
		{
			Points = new List<Point>();
		}
		protected override void OnSizeChanged()
		{
		}
		private void UpdatePoints()
		{
			double w = Width * 0.5;
			double h = Height * 0.5;
			Points.Clear();

			Points.Add(new Point(-w, -h));
			Points.Add(new Point(w, -h));
			Points.Add(new Point(-w, h));
			Points.Add(new Point(w, h));
		}
	}
}
