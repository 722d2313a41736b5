/*
 * Builds a WPF dialog that shows a title, a message and a row of buttons created in code to match
 * a MessageBoxButton value. Each case adds one grid column per button and places the buttons left
 * to right, labelled from resource strings and styled with the application resource
 * ExitPageButtonStyle. OK and Yes set DialogResult to true, while Cancel and No set it to false.
 * Setting DialogResult closes a window shown with ShowDialog, so the caller gets the result from
 * ShowDialog.
 */
using System.Windows;
using System.Windows.Controls;
using GrapeCity.Installers.Ultimate.Operations;

namespace GrapeCity.Installers.Ultimate
{
    /// <summary>
    /// Interaction logic for DTIMessageBox.xaml
    /// </summary>
    public partial class DTIMessageBox : Window
    {
        /// <summary>
        /// InitializeComponent must run before Title and Message are set, because both write into
        /// named text elements it creates. Each case creates its own columns and buttons, and the
        /// button variables are not kept after construction.
        /// </summary>
        public DTIMessageBox(string title, string message, MessageBoxButton button)
        {
            this.InitializeComponent();
            // this.Title resolves to the Title property declared in this class, which hides
            // Window.Title. The text therefore goes into the MessageBoxTitle element, not the
            // window caption.
            this.Title = title;
            this.Message = message;
            Button button1;
            Button button2;
            Button button3;
            Button button4;
            Button button5;
            switch (button)
            {
                case MessageBoxButton.OK:
                    {
                        button1 = new Button();
                        this.ButtonGrid.ColumnDefinitions.Add(new ColumnDefinition());
                        button1.HorizontalAlignment = HorizontalAlignment.Center;
                        button1.Content = CommonOps.GetResourceString("OK");
                        button1.Click += this.OKButton_Click;
                        // A missing resource key returns null, which the cast accepts, so the
                        // button keeps its default style.
                        button1.Style = (Style)Application.Current.Resources["ExitPageButtonStyle"];
                        Grid.SetColumn(button1, 0);
                        this.ButtonGrid.Children.Add(button1);
                        break;
                    }
                   case MessageBoxButton.OKCancel:
                    {
                        this.ButtonGrid.ColumnDefinitions.Add(new ColumnDefinition());
                        this.ButtonGrid.ColumnDefinitions.Add(new ColumnDefinition());
                        button2 = new Button();
                        button2.HorizontalAlignment = HorizontalAlignment.Center;
                        button2.Content = CommonOps.GetResourceString("OK");
                        button2.Click += this.OKButton_Click;
                        button2.Style = (Style)Application.Current.Resources["ExitPageButtonStyle"];
                        Grid.SetColumn(button2, 0);
                        this.ButtonGrid.Children.Add(button2);
                        button3 = new Button();
                        button3.HorizontalAlignment = HorizontalAlignment.Center;
                        button3.Content = CommonOps.GetResourceString("Cancel");
                        button3.Style = (Style)Application.Current.Resources["ExitPageButtonStyle"];
                        button3.Click += this.CancelButton_Click;
                        Grid.SetColumn(button3, 1);
                        this.ButtonGrid.Children.Add(button3);
                         break;
                    }
                   case MessageBoxButton.YesNo:
                    {
                        this.ButtonGrid.ColumnDefinitions.Add(new ColumnDefinition());
                        this.ButtonGrid.ColumnDefinitions.Add(new ColumnDefinition());
                        button4 = new Button();
                        button4.HorizontalAlignment = HorizontalAlignment.Center;
                        button4.Content = CommonOps.GetResourceString("Yes");
                        button4.Click += this.OKButton_Click;
                        button4.Style = (Style)Application.Current.Resources["ExitPageButtonStyle"];
                        Grid.SetColumn(button4, 0);
                        this.ButtonGrid.Children.Add(button4);
                        button5 = new Button();
                        button5.HorizontalAlignment = HorizontalAlignment.Center;
                        button5.Content = CommonOps.GetResourceString("No");
                        button5.Style = (Style)Application.Current.Resources["ExitPageButtonStyle"];
                        button5.Click += this.CancelButton_Click;
                        Grid.SetColumn(button5, 1);
                        this.ButtonGrid.Children.Add(button5);
                        break;
                    }
                // No and Cancel both set DialogResult to false, so a caller cannot tell them apart
                // from the result alone.
                case MessageBoxButton.YesNoCancel:
                    {
                        this.ButtonGrid.ColumnDefinitions.Add(new ColumnDefinition());
                        this.ButtonGrid.ColumnDefinitions.Add(new ColumnDefinition());
                        this.ButtonGrid.ColumnDefinitions.Add(new ColumnDefinition());
                        Button button6 = new Button();
                        button6.HorizontalAlignment = HorizontalAlignment.Center;
                        button6.Content = CommonOps.GetResourceString("Yes");
                        button6.Click += this.OKButton_Click;
                        button6.Style = (Style)Application.Current.Resources["ExitPageButtonStyle"];
                        Grid.SetColumn(button6, 0);
                        this.ButtonGrid.Children.Add(button6);
                        Button button7 = new Button();
                        button7.HorizontalAlignment = HorizontalAlignment.Center;
                        button7.Content = CommonOps.GetResourceString("No");
                        button7.Style = (Style)Application.Current.Resources["ExitPageButtonStyle"];
                        button7.Click += this.CancelButton_Click;
                        Grid.SetColumn(button7, 1);
                        this.ButtonGrid.Children.Add(button7);
                        Button button8 = new Button();
                        button8.HorizontalAlignment = HorizontalAlignment.Center;
                        button8.Content = CommonOps.GetResourceString("Cancel");
                        button8.Style = (Style)Application.Current.Resources["ExitPageButtonStyle"];
                        button8.Click += this.CancelButton_Click;
                        Grid.SetColumn(button8, 2);
                        this.ButtonGrid.Children.Add(button8);
                        break;
                    }
            }
        }

        /// <summary>
        /// Setting DialogResult closes the dialog only when it was opened with ShowDialog. Setting
        /// it on a window shown any other way throws InvalidOperationException.
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
        
        /// <summary>
        /// Hides the inherited Window.Title. Code that holds this dialog through a Window reference
        /// reaches the caption instead of this text.
        /// </summary>
        public string Title
        {
            get
            {
                return MessageBoxTitle.Text;
            }
            set
            {
                MessageBoxTitle.Text = value;
            }
        }

        /// <summary>
        /// Reads and writes the MessageBoxMessage element's text directly, with no separate
        /// storage.
        /// </summary>
        public string Message
        {
            get
            {
                return MessageBoxMessage.Text;
            }
            set
            {
                MessageBoxMessage.Text = value;
            }
        }
    }
}
