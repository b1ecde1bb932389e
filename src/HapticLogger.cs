/*
 * Writes log lines and the connection status to named window controls through UpdateUI. A
 * connected status turns labelStatus green and logs the event, a not-connected status turns it
 * red, and any other code, such as the read-timeout value, changes nothing.
 */
using System.Windows.Media;

namespace SeltaVan
{
    class HapticLogger
    {
        public static MainWindow mainWindow = null;

        public static void Log(string str)
        {
            UpdateUI.UpdateControlTextAndColor("textBox_print", str, null, true);
        }

        public static void SetConnectionStatus(int status)
        {
            switch (status)
            {
                case DeviceControlSignal.DEVICE_CONNECTED:
                    UpdateUI.UpdateControlTextAndColor("labelStatus", "연결됨", Brushes.Green, false);
                    UpdateUI.UpdateControlTextAndColor("textBox_print", "device is connected\n", null, true);
                    break;

                case DeviceControlSignal.DEVICE_NOT_CONNECTED:
                    UpdateUI.UpdateControlTextAndColor("labelStatus", "연결 재시도 중", Brushes.Red, false);
                    break;
            }
        }
    }
}
