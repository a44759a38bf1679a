/*
 * Shows a seconds countdown as a number and a circular arc. A System.Timers.Timer ticks every
 * second on a pool thread and decrements remainingTime, sending label updates and OnFinished to
 * the UI thread. Setting RemainingTime starts an animation that redraws the arc from a full circle
 * down to nothing over that many seconds. The timer runs from construction; Start restarts its
 * interval and Interrupt stops it.
 */
using System;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;

namespace SymeRio.Controls
{
    public partial class CountDownControl : UserControl
    {
        private System.Timers.Timer countDownTimer;
        private int remainingTime;
        private ArcSegment arcSegment;

        public int RemainingTime
        {
            get => remainingTime;
            set
            {
                // Writes the label and starts the animation, so it has to be set on the UI thread.
                remainingTime = value;
                NumerLbl.Text = value.ToString();
                StartArcAnimation(value);
            }
        }

        public event EventHandler? OnFinished;

        public CountDownControl()
        {
            InitializeComponent();

            countDownTimer = new System.Timers.Timer(1000);
            countDownTimer.Elapsed += OnTimedEvent;
            countDownTimer.AutoReset = true;
            countDownTimer.Enabled = true;
            // Expects ArcPath to hold a PathGeometry whose first figure's first segment is an
            // ArcSegment; UpdateArc moves its end point.
            arcSegment = (ArcSegment)((PathGeometry)ArcPath.Data).Figures[0].Segments[0];
        }

        private void StartArcAnimation(int seconds)
        {
            DoubleAnimation arcAnimation = new DoubleAnimation(360, 0, TimeSpan.FromSeconds(seconds))
            {
                FillBehavior = FillBehavior.HoldEnd
            };

            arcAnimation.CurrentTimeInvalidated += (s, e) =>
            {
                // On each clock tick, reads the animated value, which falls from 360 to 0, and
                // redraws the arc at that angle.
                UpdateArc(arcAnimation.GetCurrentValue(360, 1, (AnimationClock)s));
            };

            arcAnimation.Completed += (s, e) =>
            {
                arcSegment.IsLargeArc = false;
            };

            BeginAnimation(OpacityProperty, arcAnimation);
        }

        private void UpdateArc(double angle)
        {
            if (ArcPath == null || arcSegment == null) return;

            double strokeThickness = ArcPath.StrokeThickness;
            double size = Math.Min(ActualWidth, ActualHeight);
            double centerX = size / 2;
            double centerY = size / 2;
            // For a 100-pixel control with stroke 4: radius = (100 - 4) / 2 - 1 = 47, around the
            // center (50, 50).
            double radius = (size - strokeThickness) / 2-1;

            // Subtracting 90 puts angle 0 at the top. In the example above, angle 90 gives radian
            // 0 and the point (97, 50), at three o'clock.
            double radianAngle = (angle - 90) * Math.PI / 180;
            double x = centerX + radius * Math.Cos(radianAngle);
            double y = centerY + radius * Math.Sin(radianAngle);

            arcSegment.Point = new Point(x, y);
            arcSegment.IsLargeArc = angle >= 180;
        }

        public void Start()
        {
            countDownTimer.Stop();
            countDownTimer.Start();
        }

        private void OnTimedEvent(Object source, ElapsedEventArgs e)
        {
            // With remainingTime 3, the ticks go from 3 to 2 and from 2 to 1. The third tick stops
            // the timer and raises OnFinished.
            if (remainingTime > 1)
            {
                remainingTime--;
                UpdateNumber(remainingTime);
            }
            else
            {
                countDownTimer.Stop();
                Dispatcher.Invoke(new Action(() => { OnFinished?.Invoke(this, e); }));
            }
        }

        private void UpdateNumber(int secNumber)
        {
            if (Dispatcher.CheckAccess())
            {
                NumerLbl.Text = secNumber.ToString();
            }
            else
            {
                Dispatcher.Invoke(() => NumerLbl.Text = secNumber.ToString());
            }
        }

        public void Interrupt()
        {
            countDownTimer.Stop();
        }
    }
}
