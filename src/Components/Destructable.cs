/*
 * Destructable adds strength, score value, a child visual and grid coordinates to a collidable
 * visual. Hit lowers Strength by each bullet's Strength and raises Destroyed, with the bullet as
 * Source, whenever the result is zero or below.
 */
using System;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace SuperShootEmUp.Components
{
	public class Destructable : Collidable
	{
		public int Value { get; set; }
		public double Strength { get; set; }
		public bool IsDead { get; set; }
		public GameVisual Child { get; set; }
		/// <summary>
		/// The grid cell is 32 pixels; Math.Round rounds halves to even, so x = 80 gives 2.5 and
		/// then 2. Setting 3 puts x at 96.
		/// </summary>
		public int GridX { get { return (int)Math.Round(x / 32); } set { x = value * 32; } }
		public int GridY { get { return (int)Math.Round(y / 32); } set { y = value * 32; } }
		public int GCost { get; set; }

		public event GameVisualEventHandler Destroyed;
		public Destructable(string image, int count, int frameDelay) : base(image, count, frameDelay)
		{
			MoveSteps = 1;
			Strength = 0.5;
			Child = null;
			Value = 0;
			GCost = 0;
		}
		public virtual void Hit(Bullet bullet)
		{
			GameVisualEventArgs arg = new GameVisualEventArgs();
			Strength -= bullet.Strength;

			// Strength 0.5 hit twice by 0.25 reaches 0 and fires. Each later hit fires again, and
			// nothing here sets IsDead.
			if (Strength <= 0)
			{
				if (Destroyed != null)
				{
					arg.Source = bullet;
					Destroyed(this, arg);
				}
			}
		}
		public override string ToString() { return GCost.ToString(); }
	}
}
