using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace SuperShootEmUp.Components {
	/// <summary>
	/// Represents the player
	/// </summary>
	public class Player : Character {
		public int Score { get; set; }

		/// <summary>
		/// The shield is on exactly while its timer is positive.
		/// </summary>
		public bool IsShieldEnabled {
			get { return _shieldTimer > 0; }
		}
		private double _targetHP = 1;
		private bool _useTargetHP;
		private int _shieldTimer;
		private bool _shieldOpacityDirForwards = true;

		/// <summary>
		/// x position
		/// When setting the property, we round the value so we're always on nice boundaries
		/// </summary>
		private double _x;
		public override double x {
			get { return _x; }
			set {
				// NaN bad
				if (double.IsNaN(value)) {
					_x = 0;
					return;
				}
				_x = value;

				// The exact value is kept for movement, while drawing uses the rounded pixel.
				Canvas.SetLeft(this, Math.Round(value));

				// Z order follows position, so it is refreshed on every move.
				UpdateZ();
			}
		}

		/// <summary>
		/// y position
		/// When setting the property, we round the value so we're always on nice boundaries
		/// </summary>
		private double _y;
		public override double y {
			get { return _y; }
			set {
				// NaN bad
				if (double.IsNaN(value)) {
					_y = 0;
					return;
				}
				_y = value;

				Canvas.SetTop(this, Math.Round(_y));

				UpdateZ();
			}
		}

		/// <summary>
		/// Represents player
		/// </summary>
		/// <param name="image">player image</param>
		/// <param name="count">player animation frames</param>
		/// <param name="frameDelay">player animation speed</param>
		public Player(string image, int count, int frameDelay) : base(image, count, frameDelay) {
			Score = 0;
			Value = 1000;
		}

		/// <summary>
		/// Pick up powerup
		/// </summary>
		/// <param name="powerup">powerup to pick up</param>
		public virtual bool PickUp(Powerup powerup) {
			return PickUp(powerup.Type);
		}

		/// <summary>
		/// Pick up powerup
		/// </summary>
		/// <param name="type">powerup to pick up</param>
		public virtual bool PickUp(PowerupType type) {
			switch (type) {
			case PowerupType.Wheel:
				_wheelPickups++;
				// Four wheel pickups add turning speed at most; a fifth and later still count as
				// collected.
				if (_wheelPickups <= 4) {
					TurningSpeed += 0.3;
				} else {
					_wheelPickups = 4;
				}
				return true;

			case PowerupType.Speed:
				_speedPickups++;
				// Speed gains stop after six pickups, a total of 0.9 on each axis.
				if (_speedPickups <= 6) {
					Speed = new Point(Speed.X + 0.15, Speed.Y + 0.15);
				} else {
					_speedPickups = 6;
				}
				return true;

			case PowerupType.Rocket:
				// Each rocket pickup adds ten to the count and switches the weapon at once.
				_rocketPickups += 10;
				WeaponType = WeaponType.Rocket;
				return true;

			case PowerupType.Energy:
				_energyPickups++;
				// Energy sets a target of HP plus 0.5, capped at 1; HP at 0.7 targets 1. Recovery
				// moves there gradually.
				_targetHP = HP + 0.5;
				if (_targetHP > 1) {
					_targetHP = 1;
				}
				_useTargetHP = true;
				return true;

			case PowerupType.Shield:
				_shieldPickups++;
				SetShieldState(true);
				return true;

			default:
				// Don't recognize powerup, so don't collide with it
				return false;
			}
		}

		/// <summary>
		/// Spawns the tank
		/// </summary>
		public override void Reset() {
			base.Reset();
			TurningSpeed = 2;
			// A respawned tank starts without a shield, and a shield still on loses its image.
			bool shielded = IsShieldEnabled;
			_shieldTimer = 0;
			if (shielded) {
				SetShieldState(false);
			}
		}

		/// <summary>
		/// Updates tank movement
		/// </summary>
		public override void Update() {
			base.Update();
		}

		/// <summary>
		/// Handle tank weapon hits
		/// If shields are on, tank won't die
		/// </summary>
		/// <param name="hit">item that hit tank</param>
		public override void WeaponHit(GameVisual hit) {
			// While shielded, hits only flash the shield and never reach base damage handling.
			if (IsShieldEnabled) {
				ShieldHit();
			} else {
				base.WeaponHit(hit);
			}
		}

		/// <summary>
		/// Updates powerups
		/// </summary>
		public void UpdatePowerups() {
			if (_shieldTimer > 0) {
				// The shield is assumed to be the last child of _main, as SetShieldState adds it.
				var image = _main.Children[_main.Children.Count - 1] as Image;
				if (_shieldOpacityDirForwards) {
					// Opacity pulses between 0.2 and 1 in steps of 0.02, about 40 ticks each way.
					image.Opacity += 0.02;
					if (image.Opacity >= 1) {
						_shieldOpacityDirForwards = false;
						image.Opacity = 1;
					}
				} else {
					image.Opacity -= 0.02;
					if (image.Opacity <= 0.2) {
						_shieldOpacityDirForwards = true;
						image.Opacity = 0.2;
					}
				}

				_shieldTimer--;
				// The shield is removed on the tick the timer reaches zero.
				if (_shieldTimer == 0) {
					SetShieldState(false);
				}
			}
		}

		/// <summary>
		/// Restores some energy
		/// </summary>
		public virtual void UpdateEnergyRecovery() {
			if (_useTargetHP) {
				// Recovers 0.01 per call, so half an energy bar takes about 50 calls.
				HP += 0.01;
				// Stops on passing the target and clamps to it, never above 1.
				if (HP > _targetHP || (HP > 1)) {
					HP = _targetHP;
					if (HP > 1) {
						HP = 1;
					}
					_useTargetHP = false;
				}
			}
		}

		/// <summary>
		/// Turns the tank
		/// </summary>
		public virtual void ForceTurnRight() {
		}

		/// <summary>
		/// Turns the tank
		/// </summary>
		public virtual void ForceTurnLeft() {
		}

		/// <summary>
		/// Sets shield state
		/// </summary>
		/// <param name="on">if shields are on</param>
		public void SetShieldState(bool on) {
			// shields are already on...
			if (IsShieldEnabled) {
				// A pickup while shielded adds 700 ticks rather than adding a second image.
				_shieldTimer += 700;
				return;
			}

			if (on) {
				// turn shields on
				var shield = AddImage("../images/tank_0.png", false);
				shield.Visibility = Visibility.Visible;
				// Offset by -2 so the shield image sits around the tank.
				Canvas.SetLeft(shield, -2);
				Canvas.SetTop(shield, -2);
				_shieldTimer = 700;
			} else {
				// turn shields off
				if (_main.Children.Count > 1) {
					_main.Children.RemoveAt(_main.Children.Count - 1);
				}
			}
		}

		/// <summary>
		/// Shield damage
		/// </summary>
		private void ShieldHit() {
			// Assumes the shield image is the last child, true only while the shield is on.
			var image = _main.Children[_main.Children.Count - 1] as Image;
			// The flash starts at full opacity and then fades back down.
			_shieldOpacityDirForwards = false;
			image.Opacity = 1;
		}
	}
}
