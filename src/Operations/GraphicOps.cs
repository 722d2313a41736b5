using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace GrapeCity.Installers.Ultimate.Operations
{
    /// <summary>
    /// How long a size animation takes.
    /// </summary>
    internal enum AnimationMode
    {
        Fast,
        Medium
    }

    internal static class GraphicOps
    {
        /// <summary>
        /// Animates the main window's Height and Width to the given values.
        /// </summary>
        internal static void AnimateSize(double height, double width, AnimationMode mode)
        {
            Window window = Application.Current.MainWindow;
            Duration duration = new Duration(TimeSpan.FromMilliseconds(mode == AnimationMode.Fast ? 200 : 400));
            window.BeginAnimation(FrameworkElement.HeightProperty, new DoubleAnimation(height, duration));
            window.BeginAnimation(FrameworkElement.WidthProperty, new DoubleAnimation(width, duration));
        }
    }
}
