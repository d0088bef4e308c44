/*
 * Runs a computer-controlled player that picks targets, walks grid paths toward them and turns to
 * fire at them. Each live frame, Update picks a target when it is not following a path and raises
 * SelectTarget, then runs the handler for State. In the Moving state, CalculateMove steers along
 * _path and moves through GetNextPosition, whose CheckPosition pops each waypoint as it is
 * reached. In the Tracking state, CalculateTracking stands still, turns toward Enemy and fires.
 * SetPath fills _path and switches to Moving, and emptying the path switches back to Tracking; the
 * host's handlers answer the events through GameVisualEventArgs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace SuperShootEmUp.Components {
	public class CpuPlayer : Player {

		#region Events
		public event GameVisualEventHandler SelectTarget;
		public event GameVisualEventHandler SelectEnemy;
		public event GameVisualEventHandler CheckExists;
		public event GameVisualEventHandler CheckCellIsEmpty;
		public event GameVisualEventHandler CanSeeTarget;
		#endregion

		#region Fields
		/// <summary>
		/// Heading the player turns toward: the angle to Enemy while tracking, or to the next
		/// waypoint while moving.
		/// </summary>
		private double _targetAngle = 0;
		/// <summary>
		/// Waypoints in pixels (cell coordinates times 32), with the next one at index 0;
		/// CheckPosition removes each one on arrival.
		/// </summary>
		private List<Point> _path = new List<Point>();
		/// <summary>
		/// Speed multiplier used by GetNextPosition: 0.1 while turning more than 10 away from
		/// _targetAngle, otherwise 1.0.
		/// </summary>
		private double _speedMod = 1.0;
		/// <summary>
		/// While true, Update counts _timeOnPath and skips target selection.
		/// </summary>
		private bool _hasTargetToMoveTo = false;
		/// <summary>
		/// Frames spent on the current path; PickNewEnemy acts only once this exceeds
		/// StayOnPathTime.
		/// </summary>
		private int _timeOnPath = 0;
		/// <summary>
		/// Weighted count of shots at Enemy, where a rocket counts 5; SetEnemy resets it.
		/// </summary>
		private int _shotsAtCurrentTarget = 0;
		private bool _canSeeTargetCalculated = false;
		/// <summary>
		/// Set while turning in CalculateTracking so that one random offset is applied on the frame
		/// the turn completes.
		/// </summary>
		private bool _randomizeAngle = false;
		#endregion

		#region Properties
		public List<Point> Path { 
			get { return _path; } 
		}

		/// <summary>
		/// AI - Basically sets the turning speed to one step above a normal player
		/// </summary>
		public double TurningSpeedX {
			get { return TurningSpeed + 2; }
		}

		/// <summary>
		/// AI current state machine
		/// </summary>
		public CpuState State { 
			get; 
			set; 
		}

		/// <summary>
		/// AI - Odds on picking a new enemy when changing from one to another
		/// </summary>
		public int PickNewEnemySpeed { get; set; }

		/// <summary>
		/// AI - Time the AI will move until it thinks it can pick a new target
		/// </summary>
		public int StayOnPathTime { get; set; }

		/// <summary>
		/// AI - Moving and firing frequency
		/// </summary>
		public int MoveAndFire { get; set; }

		/// <summary>
		/// AI - How often the cpu will fire while facings its target
		/// </summary>
		public int ConsecutiveFiring { get; set; }

		/// <summary>
		/// AI - If it spends this amount of shots attacking one target, it will move
		/// </summary>
		public int MaxFiringAtCurrentTarget { get; set; }

		/// <summary>
		/// AI - Odds on chasing a powerup after seeing one
		/// </summary>
		public int ChanceGrabPowerups { get; set; }

		/// <summary>
		/// AI - Odds on ignoring players and shooting blocks
		/// </summary>
		public int ChanceShootDestructibles { get; set; }

		/// <summary>
		/// AI - Odds of finding players
		/// </summary>
		public int ChanceGetOtherPlayers { get; set; }

		/// <summary>
		/// AI - Odds on retaliating ccurring an attack
		/// </summary>
		public int ChanceRetaliate { get; set; }
		#endregion

		#region Constructor
		public CpuPlayer(string image, 
						 int count,
						 int frameDelay) : base(image, count, frameDelay) {
			// Starting in Tracking with no Enemy makes the first update try to pick one.
			State = CpuState.Tracking;
		}
		#endregion

		#region Member Functions
		/// <summary>
		/// This function sets all the factors
		/// </summary>
		/// <param name="diff">
		/// A <see cref="System.Int32"/>
		/// </param>
		public void SetDifficulty(Int32 diff) {
			// Each Chance and odds value n is used as Random.Next(n) == 0, so it means 1-in-n and
			// lower values are more likely; for example ChanceGrabPowerups 5 gives a 1-in-5 roll
			// per powerup considered. Values outside 0 to 4 change nothing. The PickUp calls give
			// starting powerups.
			switch(diff) {
				// Mice
				case 0:
					PickNewEnemySpeed = 1;
                    MoveAndFire = 60;
                    ConsecutiveFiring = 6;
                    StayOnPathTime = 100;
                    MaxFiringAtCurrentTarget = 10;
					ChanceGrabPowerups = 5;
					ChanceShootDestructibles = 3;
					ChanceGetOtherPlayers = 6;
					ChanceRetaliate = 5;
					break;
				// Dumb
				case 1:
					PickNewEnemySpeed = 1;
                    MoveAndFire = 60;
                    ConsecutiveFiring = 6;
                    StayOnPathTime = 100;
                    MaxFiringAtCurrentTarget = 12;
					ChanceGrabPowerups = 2;
					ChanceShootDestructibles = 3;
					ChanceGetOtherPlayers = 6;
					ChanceRetaliate = 7;
					PickUp(PowerupType.Speed);
					PickUp(PowerupType.Wheel);
					break;
				// Aggressive
				case 2:
					PickNewEnemySpeed = 1;
                    MoveAndFire = 60;
                    ConsecutiveFiring = 6;
                    StayOnPathTime = 100;
                    MaxFiringAtCurrentTarget = 12;
					ChanceGrabPowerups = 7;
					ChanceShootDestructibles = 8;
					ChanceGetOtherPlayers = 2;
					ChanceRetaliate = 3;
					PickUp(PowerupType.Speed);
					PickUp(PowerupType.Wheel);
					PickUp(PowerupType.Speed);
					PickUp(PowerupType.Wheel);
					break;
				// Normal
                case 3:
                    PickNewEnemySpeed = 1;
                    MoveAndFire = 60;
                    ConsecutiveFiring = 6;
                    StayOnPathTime = 100;
                    MaxFiringAtCurrentTarget = 12;
					ChanceGrabPowerups = 6;
					ChanceShootDestructibles = 1;
					ChanceGetOtherPlayers = 7;
					ChanceRetaliate = 5;
					PickUp(PowerupType.Wheel);
					break;
				// Challenging
                case 4:
                    PickNewEnemySpeed = 1;
					MoveAndFire = 60;
                    ConsecutiveFiring = 6;
                    StayOnPathTime = 100;
                    MaxFiringAtCurrentTarget = 12;
					ChanceGrabPowerups = 1;
					ChanceShootDestructibles = 1;
					ChanceGetOtherPlayers = 3;
					ChanceRetaliate = 3;
					PickUp(PowerupType.Speed);
					PickUp(PowerupType.Wheel);
					PickUp(PowerupType.Speed);
					PickUp(PowerupType.Wheel);
					PickUp(PowerupType.Rocket);
					break;
			}
		}

		public override void Update() {
            // A single args object serves both events; Cancel is cleared before CheckExists.
            GameVisualEventArgs args = new GameVisualEventArgs();
            if (!IsDead) {
				if (_hasTargetToMoveTo) {
                    _timeOnPath++;
				}
				else {
					if (Enemy == null) {
						// Pushing the counter past StayOnPathTime (100 on every difficulty) lets
						// PickNewEnemy act at once.
						_timeOnPath = 200;
						PickNewEnemy();
					}

					if (SelectTarget != null) {
                        args.Source = Enemy;
						SelectTarget(this, args);
					}
				}

				if (Enemy != null) {
					if(CheckExists != null) {
                        args.Cancel = false;
						CheckExists(this, args);
					}
				}

				switch (State) {
                    case CpuState.Moving: CalculateMove();  break;
                    case CpuState.Tracking: CalculateTracking();  break;
                    case CpuState.Camping: CalculateCamping(); break;
				}

				// Firing, energy and powerups update on every live frame whatever the state.
				UpdateFiring();
				UpdateEnergyRecovery();
				UpdatePowerups();
			}
		}

		public void CalculateCamping() {
		}

		public void CalculateTracking() {
			// Read once so the same frame gate covers both the give-up check and the re-pick when
			// Enemy is null.
			bool turnToUpdate = TurnToUpdate();
			if (Enemy != null)
			{
				if (!Enemy.IsDead)
				{
                    GameVisualEventArgs args = new GameVisualEventArgs();
                    _targetAngle = Common.CalculateAngle(new Point(x, y), new Point(Enemy.x, Enemy.y));

					// Stop moving
					if (!IsStopped)
						Stop();

					double diffAngles = Common.CalculateDifferenceBetweenAngles(Rotation, _targetAngle);
					// Turns at most TurningSpeedX per frame. With a TurningSpeedX of 5, a gap of
					// 12 closes as 12, 7, 2, and at 2 the player counts as aligned.
					if (diffAngles > TurningSpeedX) {
						_randomizeAngle = true;
						Rotation += TurningSpeedX;
					}
					else if (diffAngles < -TurningSpeedX) {
                        _randomizeAngle = true;
                        Rotation -= TurningSpeedX;
					}
					else {
						if (_randomizeAngle) {
                            // NextDouble is in [0,1), so the offset lies in (-2, 2] around the
                            // exact angle.
                            Rotation = _targetAngle + (2.0 - (Common.Random.NextDouble() * 4.0));
                        }
                        _randomizeAngle = false;

						// Remember: Power ups cannot be shot at
						if (!(Enemy is Powerup))
						{
							if (turnToUpdate)
							{
								// Checked only on gated frames, so the count can pass the limit.
								// With a limit of 12, that is 12 machine-gun shots or 3 rockets
								// (15).
								if (_shotsAtCurrentTarget >= MaxFiringAtCurrentTarget)
								{
									_shotsAtCurrentTarget = 0;
									PickNewEnemy();
									return;
								}
							}

							// Is it my turn to fire?
							if (Common.Random.Next(ConsecutiveFiring) != ConsecutiveFiring - 1)
							{
								if (Fire(false))
								{
									switch (WeaponType)
									{
										case WeaponType.MachineGun: _shotsAtCurrentTarget++; break;
										case WeaponType.Rocket: _shotsAtCurrentTarget += 5; break;
                                        default: _shotsAtCurrentTarget++; break;
									}
								}
							}
						}
						else
						{
							// Target is a powerup, so pick it up and then continue tracking
							_hasTargetToMoveTo = false;
						}
					}
				}
				else
				{
					// Target destroyed
					SetEnemy(null);
				}
			}
			else
			{
				if (turnToUpdate)
					PickNewEnemy();
			}
		}

		public override void Hit(Bullet bullet) {
			base.Hit(bullet);
			if(!IsDead) {
				// After base damage, a 1-in-ChanceRetaliate chance turns the AI on the bullet's
				// owner.
				if(Common.Random.Next(ChanceRetaliate) == 0) {
					Enemy = bullet.Owner;
					ChangeState(CpuState.Tracking);
				}
			}
		}

		public override void EnemyDied() {
			Enemy = null;
			PickNewEnemy();
		}

		public override void SetEnemy(Destructable enemy) {
			// Every change of target restarts the give-up count.
			_shotsAtCurrentTarget = 0;
			_canSeeTargetCalculated = false;
			base.SetEnemy(enemy);
		}

		public void PickNewEnemy() {
            Common.Debug("PickNewEnemy");
			// Gated by time on the path and by 1-in-PickNewEnemySpeed odds, which is always with
			// 1. With no SelectEnemy handler, nothing happens.
			if (_timeOnPath > StayOnPathTime) {
				if (Common.Random.Next(PickNewEnemySpeed) == 0)
				{
					if (SelectEnemy != null)
					{
                        GameVisualEventArgs args = new GameVisualEventArgs();
                        SelectEnemy(this, args);
						_canSeeTargetCalculated = false;
					}
				}
			}
		}

		/// <summary>
		/// A null endCell means no route, so the player keeps tracking. Otherwise the Parent chain
		/// runs from the end back to the start, and each cell is inserted at the front so that
		/// _path runs from start to end. For example, (1,1)→(2,1)→(3,1) gives
		/// (32,32),(64,32),(96,32), then (64,32),(96,32) once the start is dropped. A single-cell
		/// path keeps its only point. With firstPath, the player snaps to _path[0] and faces
		/// _path[1].
		/// </summary>
		public void SetPath(CellRef endCell,
							Boolean firstPath) {
			CellRef cell = endCell;
			if (endCell == null) {
				ChangeState(CpuState.Tracking);
				return;
			}

			// From end cell, add backwards until the starting cell
			_path.Clear();
			while (cell != null) {
				_path.Insert(0, new Point(cell.X * 32, cell.Y * 32));
				cell = cell.Parent;
			}

			if (_path.Count > 1) {
				// Throw away first as we're already there!
				_path.RemoveAt(0);
			}

            // Initial move. No point wasting time turning a few times for the first move
            if (firstPath) {
                x = _path[0].X;
                y = _path[0].Y;
                if (_path.Count > 1) {
                    Rotation = Common.CalculateAngle(new Point(x, y), _path[1]);
                }
            }

            MoveToNewTarget();
		}

		/// <summary>
		/// Resets the path timer, enters Moving and starts motion.
		/// </summary>
		public void MoveToNewTarget()
		{
			_hasTargetToMoveTo = true;
			_timeOnPath = 0;
			ChangeState(CpuState.Moving);
			
			// Check Vector and make sure we're moving in right direction
			Start();
		}

		public void CalculateMove()
		{
			// Done?
			if (_path.Count == 0 || IsStopped)
			{
				// The state stays as it is, so a stopped player with waypoints left is still
				// Moving but lets Update select targets again.
				_hasTargetToMoveTo = false;
			}
			else
			{
				if (TurnToUpdate())
				{
					// Going for only a powerup so go back to enemy selection
					if (Common.Random.Next(MoveAndFire) == MoveAndFire - 1)
					{
						if (Enemy == null)
						{
							PickNewEnemy();
						}
					}
				}

				// Now walk to target
				double diffAngles = 0;
				if (Rotation != _targetAngle) {
					diffAngles = Common.CalculateDifferenceBetweenAngles(Rotation, _targetAngle);

					if (diffAngles != 0) {
						Direction = GetDirection(new Point(0, -1));
					}
				}

				// Moves with the current heading first, then steers for the next frame.
				Point newPosition = GetNextPosition(new Point(0, -1), Rotation, false);
				x = newPosition.X;
				y = newPosition.Y;

				// More than 10 off course: turn by TurningSpeedX and crawl at 10% speed. Within
				// 10: snap to the target heading at full speed.
				if (diffAngles > 10) {
					Rotation += TurningSpeedX;
					_speedMod = 0.1;
				}
				else if (diffAngles < -10) {
					Rotation -= TurningSpeedX;
					_speedMod = 0.1;
				}
				else {
					_speedMod = 1.0;
					Rotation = _targetAngle;

					if (_path.Count > 0) {
						GameVisualEventArgs args = new GameVisualEventArgs();
						// Raised without a null check. A Cancel from the handler stops the player;
						// otherwise it aims at the next waypoint and restarts if it was stopped.
						CheckCellIsEmpty(this, args);
						if (!args.Cancel) {
							_targetAngle = Common.CalculateAngle(new Point(x, y), _path[0]);
							if (IsStopped)
								Start();
						}
						else
							Stop();
					}
				}

				Point dir = Direction;
				if (dir.X != 0 || Direction.Y != 0) {
					// Ramps by 0.05 per frame up to 1.0, so 20 frames from zero to full.
					Acceleration += 0.05;
					if (Acceleration > 1.0)
						Acceleration = 1.0;
				}
			}
		}

		public override Boolean PickUp(Powerup powerup)
		{
			// Clears the current target before the base class handles the powerup.
			SetEnemy(null);
			return base.PickUp(powerup);
		}

		/// <summary>
		/// Walks the targets in order with up to three independent rolls for each: powerup, player,
		/// then any target. A target for which IsTargetInLOS returns true is skipped. A shield adds
		/// ChanceGetOtherPlayers*2 to the powerup and any-target odds; for example, Mice odds go
		/// from 1 in 5 to 1 in 17 for powerups. If nothing is chosen, the fallback is targets[0].
		/// </summary>
		public override void SelectNextTarget(List<Destructable> targets)
		{
            Boolean targetSet = false;
            Int32 shieldMod = 0;
            Common.Debug("SelectNextTarget");
            if (IsShieldEnabled)
            {
                shieldMod = ChanceGetOtherPlayers * 2;
            }

			foreach(Destructable target in targets)
			{
				if (target is Powerup && Common.Random.Next(ChanceGrabPowerups + shieldMod) == 0)
				{
                    if (IsTargetInLOS(target))
                        continue;

					Common.Debug("Going for a powerup");
					SetEnemy(target);
					// Choosing a powerup clears the flag, while the fallback's MoveToNewTarget
					// sets it.
					_hasTargetToMoveTo = false;
					targetSet = true;
					break;
				}

				if (target is Player && Common.Random.Next(ChanceGetOtherPlayers) == 0)
				{
                    if (IsTargetInLOS(target))
                        continue;

					Common.Debug("Going for an enemy");
					SetEnemy(target);
					targetSet = true;
					break;
				}

				if (Common.Random.Next(ChanceShootDestructibles + shieldMod) == 0)
				{
                    if (IsTargetInLOS(target))
                        continue;

					Common.Debug("Going for a destructable");
					SetEnemy(target);
					targetSet = true;
					break;
				}
			}

			// Default if nothing is chosen
			if (!targetSet)
			{
				if(targets.Count > 0)
				{
					// Set target first one which is the closest
					SetEnemy(targets[0]);
                    MoveToNewTarget();
				}
				else
					_hasTargetToMoveTo = false;
			}
		}

        /// <summary>
        /// Returns the Cancel value set by the CanSeeTarget handler, which is raised without a null
        /// check.
        /// </summary>
        private bool IsTargetInLOS(Destructable target) {
            GameVisualEventArgs args = new GameVisualEventArgs();
            args.Source = target;
            CanSeeTarget(this, args);
            return args.Cancel;
        }

		protected override Point GetNextPosition(Point dir,
												 Double rotation,
												 Boolean forcedCheck) {
			// Conver direction to new position using speed and direction
			Point ret = new Point(x, y);
			// Each axis moves by Direction × Speed × Acceleration × _speedMod. For example, with
			// Direction (0,-1), Speed.Y 4, Acceleration 0.5 and _speedMod 1, y falls by 2.
			Point newPosition = new Point(x + (Direction.X * (Speed.X * Acceleration) * _speedMod),
										  y + (Direction.Y * (Speed.Y * Acceleration) * _speedMod));

			// try to move in the specified direction
			GameVisualEventArgs e = new GameVisualEventArgs();
			Boolean success = CheckPosition(ref newPosition, 1.0);

			e.NewPosition = newPosition;
			RaiseMoveStart(e);
			RaiseCanCharacterMove(e);
			RaiseMoveEnd(e);

			// When CheckPosition returns false, as it does on reaching a waypoint, the player
			// keeps its old position this frame and Rotation is unchanged.
			if (success) {
				ret = new Point(newPosition.X, newPosition.Y);
				Rotation = rotation;
			}

			return ret;
		}

		private Boolean TurnToUpdate() {
            // Compares the low two bits of Index with Common.UpdateNibble, so Index 6 passes only
            // when the nibble is 2.
            Int32 val = Index & 3;
            return (val == Common.UpdateNibble);
		}

		private void ChangeState(CpuState newState) {
			State = newState;
		}

		protected override void CannotFireTargetBlocked() { 
            Common.Debug("CannotFireTargetBlocked");
            // A blocked shot asks for a new target, subject to PickNewEnemy's gates.
            PickNewEnemy();
		}

		protected override Boolean CheckPosition(ref Point newPosition,
												 Double scope) {
			Boolean ret = true;
			// A candidate within a ±3-pixel box of the next waypoint counts as arrival. It snaps
			// to the waypoint and pops it, and switches to Tracking once the path is empty.
			if (_path.Count > 0) {
				if (newPosition.X >= _path[0].X - 3 && newPosition.X <= _path[0].X + 3 &&
					newPosition.Y >= _path[0].Y - 3 && newPosition.Y <= _path[0].Y + 3) {
					
					newPosition.X = _path[0].X;
					newPosition.Y = _path[0].Y;
					_path.RemoveAt(0);
					if (_path.Count == 0) {
						ChangeState(CpuState.Tracking);
					}

					// We already hit it so it passes
					ret = false;
				}
			}

			return ret;
		}
		#endregion
	}
}
