/*
 * Drives a pulsing-ring animation over three ellipses from the XAML, switched on and off through
 * the bindable Start property. The constructor builds one shared storyboard that grows width and
 * height from 150 to 250 while fading opacity from 1 to 0, repeating forever. Changes to Start
 * reach StartChanged, which calls StartEffect or StopEffect only when the value really flips,
 * using _isStart to ignore repeated values.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using System.Windows.Media.Animation;

namespace UnicornHTTPS.Views
{
    /// <summary>
    /// CircleEffect.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class CircleEffect : UserControl
    {
        /// <summary>
        /// Two-way by default, so a bound source sees the value the control holds; every change
        /// runs StartChanged.
        /// </summary>
        public static readonly DependencyProperty StartProperty =
            DependencyProperty.Register("Start", typeof(bool), typeof(CircleEffect), new FrameworkPropertyMetadata(false, StartChanged)
            {
                BindsTwoWayByDefault = true,
            });

        public bool Start
        {
            get { return (bool)GetValue(StartProperty); }
            set { SetValue(StartProperty, value); }
        }

        /// <summary>
        /// Filled in the constructor with the three XAML ellipses in order; the loops index it from
        /// 0 to CircleNum - 1, so it must hold at least CircleNum items.
        /// </summary>
        private readonly List<Ellipse> _circles = new List<Ellipse>();
        private readonly Storyboard _storyboard;
        private bool _isStart;

        /// <summary>
        /// Length of one pulse in milliseconds, shared by all three animations and used to space
        /// the circles.
        /// </summary>
        private const int Duration = 3500;
        private const int CircleNum = 3;

        public CircleEffect()
        {
            InitializeComponent();

            _circles.Add(First);
            _circles.Add(Second);
            _circles.Add(Third);

            _storyboard = new Storyboard();
            var widthAnimation = new DoubleAnimation()
            {
                From = 150,
                To = 250,
                Duration = new Duration(TimeSpan.FromMilliseconds(Duration))
            };
            widthAnimation.RepeatBehavior = RepeatBehavior.Forever;

            var heightAnimation = new DoubleAnimation()
            {
                From = 150,
                To = 250,
                Duration = new Duration(TimeSpan.FromMilliseconds(Duration))
            };
            heightAnimation.RepeatBehavior = RepeatBehavior.Forever;

            var rateAnimation = new DoubleAnimation()
            {
                From = 1,
                To = 0,
                Duration = new Duration(TimeSpan.FromMilliseconds(Duration))
            };
            rateAnimation.RepeatBehavior = RepeatBehavior.Forever;

            Storyboard.SetTargetProperty(heightAnimation, new PropertyPath(HeightProperty));
            Storyboard.SetTargetProperty(widthAnimation, new PropertyPath(WidthProperty));
            // No target object is set on the animations; the ellipse passed to Begin or Stop
            // becomes the target.
            Storyboard.SetTargetProperty(rateAnimation, new PropertyPath(OpacityProperty));

            // Caps the animation at 12 frames per second.
            Timeline.SetDesiredFrameRate(_storyboard, 12);

            _storyboard.Children.Add(heightAnimation);
            _storyboard.Children.Add(widthAnimation);
            _storyboard.Children.Add(rateAnimation);

            _isStart = false;
        }

        private void StartEffect()
        {
            _isStart = true;
            // Integer division: 3500 / 3 = 1166, so the circles start at 0, 1166 and 2332 ms and
            // their pulses are evenly staggered.
            int durationRate = Duration / CircleNum;
            for (int i = 0;i < CircleNum;i++)
            {
                _storyboard.BeginTime = TimeSpan.FromMilliseconds(i * durationRate);
                // BeginTime is read when Begin is called, so each circle gets its own offset.
                // Passing true makes the animation controllable, which Stop needs later.
                _storyboard.Begin(_circles[i], true);
            }
        }

        private void StopEffect()
        {
            _isStart = false;
            for (int i = 0;i < CircleNum;i++)
            {
                _storyboard.Stop(_circles[i]);
                // Once stopped, the animated values are gone, and setting the size to 0 keeps the
                // circles from showing at their base size.
                _circles[i].Width = _circles[i].Height = 0;
            }
        }

        private static void StartChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var newValue = (bool)e.NewValue;
            var control = d as CircleEffect;
            if (control != null)
            {
                // Acts only on a real transition, so setting true twice does not restart the
                // pulses.
                if (!control._isStart && newValue)
                {
                    control.StartEffect();
                }
                else if (control._isStart && !newValue)
                {
                    control.StopEffect();
                }
            }
        }

    }
}
