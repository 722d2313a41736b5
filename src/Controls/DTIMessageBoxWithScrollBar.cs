using System.Windows;
using System.Windows.Controls;

namespace GrapeCity.Installers.Ultimate.Controls
{
    /// <summary>
    /// A DTIMessageBox whose message sits in a scrolling area, for messages that may be long.
    /// </summary>
    public class DTIMessageBoxWithScrollBar : DTIMessageBox
    {
        /// <summary>
        /// topmost keeps the box above other windows, since it may show before any window of the
        /// program exists.
        /// </summary>
        public DTIMessageBoxWithScrollBar(string title, string message, MessageBoxButton button, bool topmost)
            : base(title, message, button)
        {
            Topmost = topmost;
            Grid parent = (Grid)MessageBoxMessage.Parent;
            parent.Children.Remove(MessageBoxMessage);
            ScrollViewer scrollViewer = new ScrollViewer
            {
                Content = MessageBoxMessage,
                MaxHeight = 300,
                MaxWidth = 500,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto
            };
            Grid.SetRow(scrollViewer, 1);
            parent.Children.Add(scrollViewer);
        }
    }
}
