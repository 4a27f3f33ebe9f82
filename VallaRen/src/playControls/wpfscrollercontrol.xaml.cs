/*
 * Scrolls label1 leftward across canvas1 by animating Canvas.Left, sizing the animation when the
 * label loads and restarting it after each run so it repeats.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Drawing.Imaging;
using System.Collections;

using com.bramero.utils;
using com.bramero.utils.log;


namespace com.bramero.playControls
{
	/// <summary>
	/// Interaction logic for WpfScrollerControl.xaml
	/// </summary>
	public partial class WpfScrollerControl : System.Windows.Controls.UserControl
	{
        public WpfScrollerControl()
        {
            this.InitializeComponent();
        }

        private void da1_Completed(object sender, EventArgs e)
        {
            // Restarting the same animation when it ends makes the scroll loop.
            label1.BeginAnimation(Canvas.LeftProperty, da1);
        }

        private void label1_Loaded(object sender, RoutedEventArgs e)
        {
            da1.To = -label1.ActualWidth;
            // Duration grows with label width relative to the canvas: label 200, canvas 400 gives
            // 600*5/400 = 7.5 seconds.
            double speed = (label1.ActualWidth + canvas1.ActualWidth) * 5 / canvas1.ActualWidth;
            da1.Duration = TimeSpan.FromSeconds(speed);
        }

        public void playScroller(ArrayList args)
        {

        }

        public void stopScroller()
        {

        }
	}
}
