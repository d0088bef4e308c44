/*
 * Animates a collectible pickup: each Update spins it 2.5 degrees and pulses its scale up and down
 * between 0.8 and 1.1 in 0.01 steps, keeping X and Y scale equal.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace SuperShootEmUp.Components
{
    public class Powerup : Destructable
    {
        public PowerupType Type { get; set; }

        public Powerup(string image, int count, int frameDelay)
            : base(image, count, frameDelay)
        {
            MoveSteps = 1;
        }

        public override void Update()
        {
            base.Update();
            Rotation += 2.5;

            // Direction flips at each bound after clamping, so the scale bounces between 0.8 and
            // 1.1.
            if (_scalingUp)
            {
                ScaleTransform.ScaleX += 0.01;
                if (ScaleTransform.ScaleX > 1.1)
                {
                    ScaleTransform.ScaleX = 1.1;
                    _scalingUp = false;
                }
            }
            else
            {
                ScaleTransform.ScaleX -= 0.01;
                if (ScaleTransform.ScaleX < 0.8)
                {
                    ScaleTransform.ScaleX = 0.8;
                    _scalingUp = true;
                }                
            }
            ScaleTransform.ScaleY = ScaleTransform.ScaleX;
        }

        /// <summary>
        /// Starts false, so the first pulse shrinks toward 0.8.
        /// </summary>
        private bool _scalingUp = false;
    }
}
