/*
 * Keyboard-driven player: KeyDown and KeyUp keep a press-ordered list of held arrow and Space
 * keys, and each Update turns that list into a rotation, a forward or backward step and an
 * optional shot before running the firing, energy and power-up updates. SetTarget, SetEnemy and
 * SetPath instead give it a destination point, an enemy to aim at, or a chain of 32-pixel grid
 * cells to follow. Death and a new level both empty the held-key list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace SuperShootEmUp.Components
{
	public class HumanPlayer : Player
	{
		public Point? TargetPoint
		{
			get { return _targetPoint; }
			set { _targetPoint = value; }
		}

		private double _targetAngle;

		public double TargetAngle
		{
			get { return _targetAngle; }
			set { _targetAngle = value; }
		}

		private List<Point> _path = new List<Point>();
		private List<Key> _keyState = new List<Key>();
		private Point? _targetPoint = null;

		public HumanPlayer(string image, int count, int frameDelay)
			: base(image, count, frameDelay)
		{

		}

		public override void Reset()
		{
			base.Reset();
		}

		public void ResetForNewLevel()
		{
			HP = 1;

			if (_health != null)
				_health.Value = 1;

			_keyState = new List<Key>();
		}

		/// <summary>
		/// Aims 16 pixels up and left of the enemy, so an enemy at (100, 80) gives target (84, 64);
		/// Enemy is assigned after SetTarget because SetTarget clears it.
		/// </summary>
		public override void SetEnemy(Destructable enemy)
		{
			int xx = (int)enemy.x - 16;
			int yy = (int)enemy.y - 16;
			SetTarget(new Point(xx, yy));
			Enemy = enemy;
			_targetPoint = null;
		}
		
		public void InitAtPosition()
		{
			_targetPoint = new Point(x, y);
			Enemy = null;
		}

		public void SetTarget(Point p)
		{
			_targetAngle = Common.CalculateAngle(new Point(x, y), p);
			_targetPoint = p;
			Enemy = null;

			// A remote player turns to the target angle at once and starts moving; a local one
			// stops.
			if (IsRemote)
			{
				Rotation = _targetAngle;
				Start();
			}
			else
				Stop();
		}

		public override void Update()
		{
			UpdateMovement();
			UpdateFiring();
			UpdateEnergyRecovery();
			UpdatePowerups();
		}

		public void SetPath(CellRef endCell, bool firstPath)
		{
			CellRef p = endCell;
			_path.Clear();

			while (p != null)
			{
				int xx = p.X * 32;
				int yy = p.Y * 32;
				// Inserting at the front reverses the Parent chain, so the list runs from the
				// start cell to endCell; cell (3, 5) becomes point (96, 160).
				_path.Insert(0, new Point(xx, yy));

				p = p.Parent;
			}

			// On the first path the player jumps to the start cell and faces the next one; a
			// one-cell path keeps its current rotation, and no path leaves the player in place.
			if (firstPath && _path.Count > 0)
			{
				x = _path[0].X;
				y = _path[0].Y;

				if (_path.Count > 1)
					Rotation = Common.CalculateAngle(new Point(x, y), _path[1]);
			}

			Start();
		}


		public void KeyDown(Key key)
		{
			switch (key)
			{
				case Key.Left:
				case Key.Up:
				case Key.Right:
				case Key.Down:
					UpdateKeyState(key, true);
					break;
				case Key.Space:
					UpdateKeyState(key, true);
					break;
			}
		}

		public void KeyUp(Key key)
		{
			switch (key)
			{
				case Key.Left:
				case Key.Up:
				case Key.Right:
				case Key.Down:
                    UpdateKeyState(key, false);
					break;
				case Key.Space:
					UpdateKeyState(key, false);
					break;
			}

			if (_keyState.Count == 0)
			{
				Acceleration = 0.2;	// slow down
			}
		}

		public override void ForceTurnLeft()
		{
			ForceTurn(Moving.Left);
		}

		public override void ForceTurnRight()
		{
			ForceTurn(Moving.Right);
		}

		public override void Died(object source)
		{				   
			base.Died(source);			
			_keyState.Clear();
		}

		private void ForceTurn(Moving moving)
		{
			Point dir = new Point();

			double currentRotation = Rotation;

			// Unlike the keyboard turn in UpdateMovement, this turn step also grows with Speed.Y.
			if (moving == Moving.Left)
				currentRotation -= TurningSpeed + (Speed.Y + Acceleration);
			else
				currentRotation += TurningSpeed + (Speed.Y + Acceleration);

			Rotation = currentRotation;
			GetNextPosition(dir, currentRotation, true);
		}

		private void UpdateMovement()
		{
			Point forward = new Point();
			Point newPosition = new Point();
			double rot = Rotation;
			bool wantsToFire = _keyState.Contains(Key.Space);

			if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
				wantsToFire = true;

			Direction = new Point();
			Moving = Moving.None;

			// Reset on every update, so each held turn key adds TurningSpeed + 1 to rot.
			Acceleration = 1;
			
			// process arrow key strokes, downwards
			for (int i = _keyState.Count - 1; i >= 0; i--)
			{
				// The list is walked from the newest key to the oldest, so the earliest held key
				// sets Moving last, while Left and Right turns add up in rot.
				switch (_keyState[i])
				{
					case Key.Up:
						forward = GetDirection(new Point(0, -1));
						Moving = Moving.Forward;
						break;
					case Key.Down:
						forward = GetDirection(new Point(0, 1));
						Moving = Moving.Backward;
						break;

					case Key.Left:
						rot -= TurningSpeed + Acceleration;
						Moving = Moving.Left;
						break;
					case Key.Right:
						rot += TurningSpeed + Acceleration;
						Moving = Moving.Right;
						break;
				}

				
				// the 'Space' key only fires and does not move
				if (_keyState[i] != Key.Space)
				{
					Direction = forward;
					newPosition = GetNextPosition(forward, rot, false);
				}
			}
			
			if(wantsToFire)
				Fire(false);

			Direction = forward;

			// forward stays (0, 0) when neither Up nor Down is held, so turn keys alone never call
			// SetNewPosition.
			if (Direction.X != 0 || Direction.Y != 0)
				SetNewPosition(newPosition);
		}

		/// <summary>
		/// Every position is accepted for this player.
		/// </summary>
		protected override bool CheckPosition(ref Point newPosition, double scope)
		{
			return true;
		}


		/// <summary>
		/// A key is stored at most once: a repeated press of a held key changes nothing, and
		/// releasing a key that is not held does nothing.
		/// </summary>
		private void UpdateKeyState(Key key, bool down)
		{		
			for (int i = _keyState.Count - 1; i >= 0; i--)
			{
				if(_keyState[i] == key)
				{
					if(!down)
						_keyState.RemoveAt(i);

					return;
				}
			}

			if(down)
				_keyState.Add(key);
		}
	}
}
