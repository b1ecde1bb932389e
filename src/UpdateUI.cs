/*
 * Sets text, colour or image source on a window control looked up by its x:Name, from any thread.
 * The public overloads apply the change at once on the UI thread and otherwise queue it with
 * BeginInvoke, so callers on socket or timer threads return before the control changes. mainWindow
 * must be set before the first call. Controls are matched by exact type, so subclasses of TextBox,
 * Label, Rectangle or Image are ignored, as are unknown names.
 */
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Image = System.Windows.Controls.Image;

namespace SeltaVan
{
    class UpdateUI 
    {
        public static MainWindow mainWindow = null;

        public static void UpdateControlTextAndColor(string controlId, string str, SolidColorBrush color, bool doAppend)
        {
            //Check if the current thread that the app is running on, in the same thread as the Dispatcher.
            if (mainWindow.Dispatcher.CheckAccess())
                ChangeControlTextAndColor(controlId, str, color, doAppend);
            else
                mainWindow.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(() => {
                    ChangeControlTextAndColor(controlId, str, color, doAppend);
                }));
        }

        public static void UpdateControlTextAndColor(string controlId, string str, byte color, bool doAppend)
        {
            //Check if the current thread that the app is running on, in the same thread as the Dispatcher.
            if (mainWindow.Dispatcher.CheckAccess())
                ChangeControlTextAndColor(controlId, str, color, doAppend);
            else
                mainWindow.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(() => {
                    ChangeControlTextAndColor(controlId, str, color, doAppend);
                }));
        }

        /// <summary>
        /// A given brush becomes the background of a non-Rectangle control and the fill of a
        /// Rectangle. A TextBox or Label takes str as new or appended content, and an Image loads
        /// str as its source.
        /// </summary>
        private static void ChangeControlTextAndColor(string controlId, string str, SolidColorBrush color, bool doAppend)
        {
            object control = mainWindow.FindName(controlId);

            if (control == null)
                return;

            if ( (color != null) && (control.GetType() != typeof(Rectangle)))
                ((Control)control).Background = color;

            if (control.GetType() == typeof(TextBox))
            {
                TextBox textBox = (TextBox)control;
               
                if (doAppend) textBox.AppendText(str);
                else textBox.Text = str;

                // Only the log box scrolls to show the newest line.
                if (textBox.Equals(mainWindow.textBox_print))
                    textBox.ScrollToEnd();
            }
            else if (control.GetType() == typeof(Label))
            {
                Label tLabel = (Label)control;
                if (doAppend) tLabel.Content += str;
                else tLabel.Content = str;
            }
            else if (control.GetType() == typeof(Rectangle))
            {
                Rectangle r = (Rectangle)control;
                r.Fill = color;
            }
            else if (control.GetType() == typeof(Image))
            {
                // A string that cannot be converted is ignored, and the previous image stays.
                try
                {
                    Image img = (Image)control;
                    img.Source = new ImageSourceConverter().ConvertFromString(str) as ImageSource;
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// A Rectangle is filled with full red and with green and blue equal to 255 minus the
        /// value, so 0 gives white, 255 pure red and 168 gives (255, 87, 87). Images are not
        /// handled in this overload.
        /// </summary>
        private static void ChangeControlTextAndColor(string controlId, string str, byte color, bool doAppend)
        {
            object control = mainWindow.FindName(controlId);

            if (control == null)
                return;

            if (control.GetType() == typeof(TextBox))
            {
                TextBox textBox = (TextBox)control;

                if (doAppend) textBox.AppendText(str);
                else textBox.Text = str;

                if (textBox.Equals(mainWindow.textBox_print))
                    textBox.ScrollToEnd();
            }
            else if (control.GetType() == typeof(Label))
            {
                Label tLabel = (Label)control;
                if (doAppend) tLabel.Content += str;
                else tLabel.Content = str;
            }
            else if (control.GetType() == typeof(Rectangle))
            {
                Rectangle r = (Rectangle)control;

                int revVal = 255 - color;
                byte revColor = (byte)(revVal & 0xFF);

                r.Fill = new SolidColorBrush(Color.FromRgb(0xFF, revColor, revColor));
            }
        }
    }

    
}
