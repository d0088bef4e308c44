using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace SuperShootEmUp.Components {
	/// <summary>
	/// Represents a bullet
	/// </summary>
	public class Bullet : GameVisual {
		public WeaponType Type { get; set; }
		public Character Owner { get; set; }
		public double Strength { get; set; }
		int _delay;

		/// <summary>
		/// Grid x
		/// </summary>
		public int GridX {
			// Cells are 32 pixels; x = 80 gives 2.5, and Math.Round rounds to even, so the result
			// is 2.
			get { return (int)Math.Round(x / 32); }
			// Setting snaps to the cell's corner: GridX = 3 puts x at 96.
			set { x = value * 32; }
		}

		/// <summary>
		/// Grid y
		/// </summary>
		public int GridY {
			get { return (int)Math.Round(y / 32); }
			set { y = value * 32; }
		}

		/// <summary>
		/// Returns items in bullet path
		/// </summary>
		public List<Collidable> ItemsInPath { get; set; }

		/// <summary>
		/// Creates new bullet
		/// </summary>
		/// <param name="image">bullet image to use</param>
		/// <param name="count">number of bullet animation frames</param>
		/// <param name="frameDelay">bullet animation speed</param>
		public Bullet(string image, int count, int frameDelay) : base(image, count, frameDelay) {
			Owner = null;
			MoveSteps = 4;
			Strength = 0.5;

			// Starts hidden and shows on the third update, covering the frames where the shot
			// overlaps the barrel.
			Opacity = 0;
			_delay = 3;
		}

		/// <summary>
		/// Updates bullet
		/// </summary>
		public override void Update() {
			// Only one update in four, picked by the low two bits of Index, runs the checked Move;
			// bullets with different Index values spread their checks across ticks.
			if ((Index & 3) == Common.UpdateNibble) {
				Move();
			} else {
				// Move without checks to maintain the same speed as moving with checks
				// but avoid unecessary collisions
				MoveNoChecks();
			}
			UpdateFrame();

			// Hide the initial deployment shot in front of the weapon barrel
			if (_delay > 0) {
				_delay--;
				if (_delay == 0) {
					Opacity = 1;
				}
			}
		}

		/// <summary>
		/// Moves the object without checks
		/// </summary>
		public void MoveNoChecks() {
			// A zero direction leaves the position untouched.
			if ((Direction.X != 0) || (Direction.Y != 0)) {
				x += Direction.X * Speed.X;
				y += Direction.Y * Speed.Y;
			}
		}

		/// <summary>
		/// Returns explosion scale
		/// </summary> 
		/// <returns>explosion scale</returns>
		public double GetExplosionScale() {
			double scale = 1;

			// Reads the owner's current weapon, so Owner must be set before a hit; it is null
			// after construction.
			switch (Owner.WeaponType) {
			case WeaponType.MachineGun:
				scale = 0.3;
				break;
			}
			return scale;
		}

		/// <summary>
		/// Called when the bullet hits something
		/// </summary>
		/// <param name="hit">hit</param>
		public virtual void Explode(GameVisual hit) {
		}
	}
}
