/*
 * A spinning fragment that drifts along its direction and lives a random 50 to 109 ticks. It fades
 * out over its last 20 ticks and then deletes itself.
 */
using System;
using System.Windows;

namespace SuperShootEmUp.Components
{
  public class Debris : GameVisual
  {
    private int _existedTicks;

    public override double Rotation
    {
      get
      {
        return RotationTransform.Angle;
      }
      set
      {
        RotationTransform.Angle = value;
      }
    }

    public double RotationSpeed { get; set; }

    public Debris(string image, int count, int frameDelay) : base(image, count, frameDelay)
    {
      this._existedTicks = Common.Random.Next(60) + 50;
    }

    public override void Update()
    {
      Move();
      if (this._existedTicks <= 20)
      {
        // Each remaining tick adds 5% opacity, so 20 ticks left gives full opacity and 10 gives
        // 0.5.
        base.Opacity = (double)this._existedTicks * 0.05;
      }
      else
      {
        base.Opacity = 1.0;
      }
      // Both speed components drop by 0.004 on every tick, so the drift slows over time.
      this.Speed = new Point(this.Speed.X - 0.004, this.Speed.Y - 0.004);
      this.Rotation += this.RotationSpeed;
      this._existedTicks--;
      if (this._existedTicks < 0)
      {
        Delete();
      }
    }

    public override void Move()
    {
      Point direction = base.Direction;
      if (direction.X != 0 || direction.Y != 0)
      {
        this.x += base.Direction.X * base.Speed.X;
        this.y += base.Direction.Y * base.Speed.Y;
      }
    }
  }
}
