/*
 * Drives a game character that moves in small checked steps, fires with a cooldown, takes bullet
 * damage and raises events that outside code can cancel to veto moving, firing, dying or
 * selection. Up, Down, Left and Right go through TryMove, which asks GetNextPosition for a target
 * in four quarter-steps and commits it with SetNewPosition, raising ItemCheck and CharacterMoved.
 * Update only works while the character is alive; it ticks the fire cooldown and eases the health
 * bar toward HP. Fire spends rocket pickups and arms the cooldown through UpdateFireCounters.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Liquid.Components;
namespace SuperShootEmUp.Components
{
    public class Character : Destructable
    {
        /// <summary>
        /// Updates left before the next shot: UpdateFireCounters sets it, UpdateFiring lowers it by
        /// one per Update, and Fire only shoots when it is zero or below.
        /// </summary>
        protected int LastFireCounter;
        /// <summary>
        /// Of these counts, only _rocketPickups is changed in this class, by Fire; all five are
        /// read-only from outside.
        /// </summary>
        protected int _speedPickups, _wheelPickups, _rocketPickups, _energyPickups, _shieldPickups;
        public int RocketPickups { get { return _rocketPickups; }}
        public int SpeedPickups { get { return _speedPickups; } }
        public int WheelPickups { get { return _wheelPickups; } }
        public int EnergyPickups { get { return _energyPickups; } }
        public int ShieldPickups { get { return _shieldPickups; } }

        public int Index { get; set; }
        public int ServerID { get; set; }
        public bool IsRemote { get; set; }
        public bool IsEnemy { get; set; }

        protected bool IsStopped = true;
        public double Acceleration { get; set; }
        public WeaponType WeaponType { get; set; }
        public Moving Moving { get; set; }
        /// <summary>
        /// Kept between 0 and 1 here: Reset sets 1 and WeaponHit clamps at 0; the health bar
        /// follows it gradually rather than jumping.
        /// </summary>
        public double HP { get; set; }

        public Destructable Enemy { get; set; }

        public event GameVisualEventHandler MoveStart;
        public event GameVisualEventHandler MoveEnd;
        public event GameVisualEventHandler CanCharacterMove;
        public event GameVisualEventHandler ItemCheck;
        public event GameVisualEventHandler CharacterMoved;
        public event GameVisualEventHandler WeaponFire;
        public event GameVisualEventHandler CharacterDied;
        public event GameVisualEventHandler CharacterSelected;

        protected HealthBar _health;

        /// <summary>
        /// New characters start with no server ID (-1), as local enemies with a full health bar; a
        /// left click is routed to CharacterSelected.
        /// </summary>
        public Character(string image, int count, int frameDelay)
            : base(image, count, frameDelay)
        {
            ServerID = -1;
            Index = 1;
            IsRemote = false;
            IsEnemy = true;

            _health = new HealthBar();
            _health.Value = 1;
            // A negative top draws the bar 8 units above the sprite's origin.
            System.Windows.Controls.Canvas.SetTop(_health, -8);
            Children.Add(_health);
            MouseLeftButtonDown += new MouseButtonEventHandler(OnMouseLeftButtonDown);
        }

        /// <summary>
        /// Restores movement tuning and full HP; with Speed (1,1) and Acceleration 0.1 a single
        /// move travels 0.1 units.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            Speed = new Point(1, 1);
            IsDead = false;
            Acceleration = 0.1;
            HP = 1;
            if (_health != null)
                _health.Value = 1;
        }

        /// <summary>
        /// The killer is passed as Source; a CharacterDied handler that sets Cancel keeps the
        /// character visible and alive.
        /// </summary>
        public virtual void Died(object source)
        {
            GameVisualEventArgs args = new GameVisualEventArgs();
            args.Source = source;
            if (CharacterDied != null)
                CharacterDied(this, args);
            if (!args.Cancel)
            {
                Visibility = System.Windows.Visibility.Collapsed;
                IsDead = true;
            }
        }

        public virtual void Stop()
        {
            // Truncates to whole coordinates so a stopped character rests on integers, e.g. 12.7
            // becomes 12.
            x = (int)x;
            y = (int)y;
            IsStopped = true;
        }

        public virtual void Start()
        {
            IsStopped = false;
        }

        public virtual void Up()
        {
            // Negative Y is up, since screen Y grows downward.
            TryMove(new Point(0,-1));
        }

        public virtual void Down()
        {
            TryMove(new Point(0,1));
        }

        public virtual void Left()
        {
            TryMove(new Point(-1,0));
        }        

        public virtual void Right()
        {
            TryMove(new Point(1,0));
        }

        public override void Update()
        {
            // Dead characters neither animate nor tick their cooldown or health bar.
            if (!IsDead)
            {
                base.Update();
                UpdateFiring();
            }
        }

        /// <summary>
        /// Besides the cooldown, moves the bar 0.05 per call toward HP and clamps so it never
        /// overshoots; with HP 0.6 and the bar at 1.0 it takes about eight calls to settle.
        /// </summary>
        public void UpdateFiring()
        {
            if (LastFireCounter > 0)
                LastFireCounter--;
            if (HP < _health.Value)
            {
                _health.Value -= 0.05;
                if (HP > _health.Value)
                    _health.Value = HP;
            }
            else if (HP > _health.Value)
            {
                _health.Value += 0.05;
                if (HP < _health.Value)
                    _health.Value = HP;
            }
            else _health.Value = HP;
        }

        /// <summary>
        /// Returns false both during cooldown and when a WeaponFire handler cancels; speculative
        /// callers can probe without triggering CannotFireTargetBlocked.
        /// </summary>
        public virtual bool Fire(bool speculative)
        {
            GameVisualEventArgs args;
            bool fired = false;
            if (LastFireCounter <= 0)
            {
                args = new GameVisualEventArgs();
                if (WeaponFire != null) WeaponFire(this, args);
                if (!args.Cancel)
                {
                    // Each rocket shot spends one pickup; at zero the weapon falls back to
                    // MachineGun.
                    if (WeaponType == SuperShootEmUp.Components.WeaponType.Rocket)
                    {
                        _rocketPickups--;
                        if (_rocketPickups <= 0)
                        {
                            _rocketPickups = 0;
                            WeaponType = WeaponType.MachineGun;
                        }
                    }
                    UpdateFireCounters();
                    fired = true;
                }
                else if (!speculative)
                    CannotFireTargetBlocked();
            }
            return fired;
        }

        /// <summary>
        /// Only bullets hurt, costing Strength × 0.2, so strength 2 takes 0.4 HP; Died runs only
        /// when HP drops below zero, not when it lands exactly on 0.
        /// </summary>
        public virtual void WeaponHit(GameVisual hit)
        {
            if (hit is Bullet)
            {
                HP -= (hit as Bullet).Strength * 0.2;
                if (HP < 0)
                {
                    HP = 0;
                    Died(hit as Bullet);
                }
            }
        }

        public virtual void SelectNextTarget(List<Destructable> targets)
        {
        }

        public virtual void SetEnemy(Destructable enemy)
        {
            Enemy = enemy;
        }

        public virtual void EnemyDied()
        {
        }

        protected void UpdateFireCounters()
        {
            // Cooldowns in updates: 14 for machine gun, 50 for tank shells and rockets; any other
            // weapon type leaves the counter unchanged.
            if (WeaponType == SuperShootEmUp.Components.WeaponType.MachineGun)
                LastFireCounter = 14;
            else if (WeaponType == SuperShootEmUp.Components.WeaponType.TankShell)
                LastFireCounter = 50;
            else if (WeaponType == SuperShootEmUp.Components.WeaponType.Rocket)
                LastFireCounter = 50;
        }

        protected virtual void CannotFireTargetBlocked()
        {
            
        }

        /// <summary>
        /// Default accepts every position; overrides may reject a step or adjust it through the ref
        /// argument.
        /// </summary>
        protected virtual bool CheckPosition(ref Point newPosition, double scope)
        {
            return true;
        }

        private void TryMove(Point direction)
        {
            // Must be set before GetNextPosition, whose step offset reads Direction rather than
            // its dir argument.
            Direction = direction;
            Point newPosition = GetNextPosition(direction, Rotation, false);
            SetNewPosition(newPosition);
            // Together with the raise inside SetNewPosition, CharacterMoved fires twice per
            // directional move.
            if (CharacterMoved != null) CharacterMoved(this, new GameVisualEventArgs());
        }

        protected void SetNewPosition(Point newPosition)
        {
            x = newPosition.X;
            y = newPosition.Y;
            // Raised after x and y are written so handlers see the new location.
            if (ItemCheck != null) ItemCheck(this, new GameVisualEventArgs());
            if (CharacterMoved != null) CharacterMoved(this, new GameVisualEventArgs());
        }

        /// <summary>
        /// Splits a move into four quarter-steps of Direction × Speed × Acceleration × 0.25, 0.025
        /// each with defaults; a step vetoed by CanCharacterMove or CheckPosition is skipped while
        /// later steps still try from the last accepted point. The same args object is reused, so a
        /// Cancel set in one step carries into the later steps.
        /// </summary>
        protected virtual Point GetNextPosition(Point dir, double rotation, bool forcedCheck)
        {
            Point newPosition = new Point(x, y);
            Point tmpPosition = new Point(x, y);
            GameVisualEventArgs args = new GameVisualEventArgs();
            
            RaiseMoveStart(new GameVisualEventArgs());

            for (int i = 0; i < 4; i++)
            {
                tmpPosition = new Point(newPosition.X, newPosition.Y);
                Point offset = new Point(Direction.X * (Speed.X * Acceleration) * 0.25, Direction.Y * (Speed.Y * Acceleration) * 0.25);
                tmpPosition.X += offset.X;
                tmpPosition.Y += offset.Y;
                args.Index = i;
                args.NewPosition = tmpPosition;
                args.Direction = dir;
                args.Offset = offset; ;
                args.UseNewPosition = false;
                args.ForcedCheck = forcedCheck;
                if (CanCharacterMove != null) CanCharacterMove(this, args);
                if (!args.Cancel)
                {
                    bool ok = CheckPosition(ref tmpPosition, 1);
                    if (ok)
                    {
                        newPosition = new Point(tmpPosition.X, tmpPosition.Y);
                        // Rotation changes only when at least one step is accepted.
                        Rotation = rotation;
                    }
                }
            }
            RaiseMoveEnd(new GameVisualEventArgs());
            return newPosition;
        }

        protected void RaiseMoveStart(GameVisualEventArgs args)
        {
            if (MoveStart != null)
                MoveStart(this, args);
        }
        
        protected void RaiseMoveEnd(GameVisualEventArgs args)
        {
            if (MoveEnd != null)
                MoveEnd(this, args);
        }

        protected void RaiseCanCharacterMove(GameVisualEventArgs args)
        {
            if (CanCharacterMove != null)
                CanCharacterMove(this, args);
        }

        /// <summary>
        /// The click is marked handled only when a handler exists and did not cancel, otherwise it
        /// keeps routing to other elements.
        /// </summary>
        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            GameVisualEventArgs args = new GameVisualEventArgs();
            if (CharacterSelected != null)
            {
                CharacterSelected(this, args);
                if (!args.Cancel)
                    e.Handled = true;
            }
        }
    }
}
