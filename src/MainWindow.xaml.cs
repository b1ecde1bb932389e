/*
 * Runs a WPF window where the user draws a haptic intensity curve for each channel on a chart,
 * sends the curves to a serial port device on a timer, and saves or loads them as .rhd files.
 * OnInitialized builds one data table and hands it to both the socket server and the sending
 * timer. It also connects the first listed device whose name contains HAPTIC_DEVICE_NAME; that
 * result is logged later, in OnContentRendered, once HapticLogger has the window. Sending reads
 * each chart, scales it by that channel's slider weight and enqueues it into the data table under
 * the chart's index, then starts the timer. The interval is kept in Config.SENDING_INTERVAL in
 * milliseconds, while the text box shows seconds from 0.01 to 1.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.DataVisualization.Charting;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using Microsoft.Win32;
using System.IO.Ports;
using System.IO;

namespace SeltaVan
{
    /// <summary>
    /// MainWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Channel count that sizes both the weight array and the data table; OnInitialized starts
        /// every weight at 100.
        /// </summary>
        private byte ChannelCnt = 6;
        private HapticsServer hapticsServer = null;
        private HapticsDataTable hapticsDataTable = null;
        private HapticsTimer hapticsTimer = null;
        private HapticsSerialPort hapticsSerialPort = null;
        /// <summary>
        /// Substring a device name must contain to be listed in the combobox or connected.
        /// </summary>
        private const string HAPTIC_DEVICE_NAME = "real";
        /// <summary>
        /// Stays -1 until a connect attempt; the startup result waits here because logging is not
        /// yet possible in OnInitialized.
        /// </summary>
        private int deviceConnectResult = -1;
        private SimulatorDeviceManager simulatorDeviceManager = null;
        /// <summary>
        /// Filled when the window object is created; OnInitialized lists from this snapshot and the
        /// search button replaces it.
        /// </summary>
        private DeviceInfo[] devicesInfo = HapticsSerialPort.GetBluetoothPort();

        public MainWindow()
        {
            InitializeComponent();
        }

        private void btn_apply_sending_time_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A parse failure or an out-of-range value goes to the catch below, which marks
                // the box red and leaves Config and the charts unchanged.
                double convertedVal = double.Parse(txtbox_least_sending_time.Text);

                if (convertedVal < 0.01 || convertedVal > 1)
                {
                    throw new OutOfPeriodRangeException();
                }

                // Seconds become milliseconds, so "0.05" stores 50 in Config.SENDING_INTERVAL.
                convertedVal *= 1000.0;
                Config.SENDING_INTERVAL = (int)convertedVal;

                txtbox_least_sending_time.Background = Brushes.LightGreen;

                for (int i = 0; i < grid_haptic_editer.Children.Count; i++)
                {
                    Chart chart = (Chart)grid_haptic_editer.Children[i];
                    LinearAxis axis = (LinearAxis)chart.Axes[0];

                    // The axis step goes back to seconds, and the maximum spans 20 steps, so 50 ms
                    // gives a step of 0.05 and an axis that ends at 1.0.
                    axis.Interval = convertedVal / 1000;
                    axis.Maximum = axis.Interval * 20;
                    axis.InputScope = new InputScope { RegularExpression = axis.Interval.ToString() };
                    HapticChartManager.ScalingXData(chart, (double)axis.Interval);
                }
            }
            catch
            {
                txtbox_least_sending_time.Background = Brushes.PaleVioletRed;
            }
        }

        private void txtbox_least_sending_time_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox txtbox = (TextBox)sender;

            try
            {
                double convertedVal = double.Parse(txtbox.Text);

                if (convertedVal < 0.01 || convertedVal > 1)
                {
                    throw new OutOfPeriodRangeException();
                }

                txtbox.Background = Brushes.White;

                // The null checks let this handler run before btn_apply_sending_time is assigned,
                // for example while InitializeComponent sets the initial text.
                if (btn_apply_sending_time != null)
                {
                    btn_apply_sending_time.IsEnabled = true;
                }
            }
            catch
            {
                txtbox.Background = Brushes.PaleVioletRed;
                if (btn_apply_sending_time != null)
                {
                    btn_apply_sending_time.IsEnabled = false;
                }
            }
        }

        private void txtbox_least_sending_time_LostFocus(object sender, RoutedEventArgs e)
        {
            double.TryParse(txtbox_least_sending_time.Text, out double convertedVal);

            // Text that is no number reads as 0. Like values outside the range, it is left as
            // typed, so TextChanged keeps it marked red.
            if (convertedVal >= 0.01 && convertedVal <= 1)
            {
                // N2 keeps two decimals, so 0.1 is shown as "0.10". Setting Text raises
                // TextChanged again, and that handler accepts the value.
                txtbox_least_sending_time.Text = convertedVal.ToString("N2");
            }
        }

        private void slider_channel_weight_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            Slider slider = (Slider)sender;
            // Each slider's Tag holds its channel index, which is also its position in
            // Config.SENDING_WEIGHT.
            byte index = Convert.ToByte(slider.Tag);
            // The weight array is created in OnInitialized, so slider changes that come before it
            // are not stored.
            if(Config.SENDING_WEIGHT != null)
                Config.SENDING_WEIGHT[index] = slider.Value;
        }

        private void grid_haptic_editer_Initialized(object sender, EventArgs e)
        {
            // Every child of the grid is cast to Chart, and the child's position serves as its
            // channel index everywhere in this window.
            for (int i = 0; i < grid_haptic_editer.Children.Count; i++)
            {
                Chart chart = (Chart)grid_haptic_editer.Children[i];

                HapticChartManager.InitHapticChart(chart);
            }
        }

        private void haptic_editer_MouseEnter(object sender, MouseEventArgs e)
        {
        }

        private void haptic_editer_MouseMove(object sender, MouseEventArgs e)
        {
        }

        private void haptic_editer_MouseLeave(object sender, MouseEventArgs e)
        {
        }

        private void lineChart_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Chart lineChart = (Chart)sender;
            LineSeries line = (LineSeries)lineChart.Series[0];
            LinearAxis axis = (LinearAxis)lineChart.Axes[0];

            // The click is measured against the first line series, turned into a chart point, and
            // inserted using the x-axis step.
            Location p = HapticChartManager.SetGraphPoint(e.GetPosition(line), lineChart);

            HapticChartManager.insertData(p, lineChart, (double)axis.Interval);
        }

        private void lineChart_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        private void MenuItem_InitGraph_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = (MenuItem)sender;
            // Walks from the menu item to its ContextMenu and then to the chart that menu was
            // opened on, so only that chart is reset.
            ContextMenu menu = (ContextMenu)item.Parent;
            Chart chart = (Chart)menu.PlacementTarget;

            HapticChartManager.InitHapticChart(chart);
        }

        private void btn_Connect_Click(object sender, RoutedEventArgs e)
        {
            // Without a selection or any known device there is nothing to pick, and the method
            // returns before touching the port.
            if (combobox_device_list.Items.Count < 1 || devicesInfo.Length < 1 || combobox_device_list.SelectedIndex < 0)
            {
                HapticLogger.Log("no device to connect\n");
                return;
            }

            // The combobox lists only the devicesInfo entries whose names contain
            // HAPTIC_DEVICE_NAME, in the same order, so the selected index counts within that
            // filtered sequence. With devices A, realX, B, realY, index 1 picks realY.
            if(!hapticsSerialPort.setDevice(devicesInfo.Where(d => d.name.Contains(HAPTIC_DEVICE_NAME)).ElementAt(combobox_device_list.SelectedIndex)))
            {
                HapticLogger.Log("connection failed\n");
                return;
            }

            try
            {
                HapticLogger.Log("Try to connect : " + hapticsSerialPort.getDevice().name + "(" + hapticsSerialPort.PortName + ") ...\n");
                deviceConnectResult = hapticsSerialPort.ConnectDevice();

                if (deviceConnectResult == DeviceControlSignal.DEVICE_CONNECTED)
                {
                    // The timer starts only if it is stopped, using the interval currently in
                    // Config.
                    if (hapticsTimer.isTimerStopped)
                        hapticsTimer.StartTimer(Config.SENDING_INTERVAL);

                    HapticLogger.Log("device is connected : " + hapticsSerialPort.getDevice().name + " ...\n");
                    HapticLogger.SetConnectionStatus(deviceConnectResult);
                } else
                {
                    HapticLogger.Log("connection failed\n");
                }
            }
            catch (Exception)
            {
                // Any exception from the connection attempt ends here and is only logged.
                HapticLogger.Log("\n[Error] Open/Close\n");
            }
        }


        private void btn_SearchDevice_Click(object sender, RoutedEventArgs e)
        {

            // The list is cleared and refilled with the same name filter as devicesInfo, which
            // keeps combobox indices aligned with the filtered devices.
            combobox_device_list.Items.Clear();

            devicesInfo = HapticsSerialPort.GetBluetoothPort();

            for (int i = 0; i < devicesInfo.Length; i++)
            {
                DeviceInfo current = devicesInfo[i];
                string item = current.name + "(" + current.comPortName + ")";

                if (current.name.Contains(HAPTIC_DEVICE_NAME))
                {
                    combobox_device_list.Items.Add(item);
                }
            }

            HapticLogger.Log("update the device list\n");
        }

        private void btn_Clear_Click(object sender, RoutedEventArgs e)
        {
            textBox_print.Clear();
        }

        private void button_SimNext(object sender, RoutedEventArgs e)
        {
            simulatorDeviceManager.NextDevice();
        }

        private void button_SimPrev(object sender, RoutedEventArgs e)
        {
            simulatorDeviceManager.PrevDevice();
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // The weights must exist before the sliders or the send button read them.
            Config.InitSendingWeight(ChannelCnt, 100);

            UpdateUI.mainWindow = this;
            hapticsSerialPort = new HapticsSerialPort();

            hapticsDataTable = new HapticsDataTable(ChannelCnt);
            // The server and the timer receive the same data table instance, so both work on one
            // shared table.
            hapticsServer = new HapticsServer(hapticsDataTable);
            hapticsTimer = new HapticsTimer(hapticsDataTable, hapticsSerialPort);

            for (int i = 0; i < devicesInfo.Length; i++)
            {
                DeviceInfo current = devicesInfo[i];
                string item = current.name + "(" + current.comPortName + ")";

                if (current.name.Contains(HAPTIC_DEVICE_NAME))
                {
                    combobox_device_list.Items.Add(item);
                    // A device is tried only while nothing is connected. After a failed attempt
                    // the next matching device is tried; once one connects, the rest are only
                    // listed. SelectedIndex points at the last device tried.
                    if (!hapticsSerialPort.isDeviceConnected)
                    {
                        hapticsSerialPort.PortName = current.comPortName;

                        hapticsSerialPort.setDevice(current);
                        deviceConnectResult = hapticsSerialPort.ConnectDevice();
                        combobox_device_list.SelectedIndex = combobox_device_list.Items.Count - 1;
                    }
                        
                }
            }

            try
            {
                // If StartListening throws a SocketException, the connection-attempt timer is not
                // started. The error goes straight to textBox_print because HapticLogger has no
                // window yet.
                hapticsServer.StartListening();
                hapticsTimer.StartAttemptConnectTimer(1000);
            }
            catch (System.Net.Sockets.SocketException e1)
            {
                textBox_print.AppendText("Socket Error! : " + e1.ToString() + "\n");
            }
        }

        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);

            // The simulator buttons rely on this manager, which exists only after the first
            // render.
            simulatorDeviceManager = new SimulatorDeviceManager();

            HapticLogger.mainWindow = this;
            // The startup connection result is logged here because HapticLogger.mainWindow is
            // assigned just above.
            if (deviceConnectResult == DeviceControlSignal.DEVICE_CONNECTED)
            {
                HapticLogger.Log("[OK] " + hapticsSerialPort.getDevice().name+ " is connected\n");
                HapticLogger.SetConnectionStatus(deviceConnectResult);
                // DeviceOn runs only for a connection made at startup; connections made with the
                // button do not call it.
                hapticsSerialPort.DeviceOn();
            }
        }

        private void buttonSend_Click(object sender, RoutedEventArgs e)
        {
            // While sending, the interval and pattern file controls stay locked until
            // btn_StopTimer_Click unlocks them.
            if (hapticsTimer.isTimerStopped == true)
            {
                txtbox_least_sending_time.IsEnabled = false;
                buttonLoadPattern.IsEnabled = false;
                buttonSavePattern.IsEnabled = false;
                btn_apply_sending_time.IsEnabled = false;
            }

            textBox_print.AppendText("[send] : try to send every +" + Config.SENDING_INTERVAL + "ms\n");

            for (int i = 0; i < grid_haptic_editer.Children.Count; i++)
            {
                Chart chart = (Chart)grid_haptic_editer.Children[i];
                LinearAxis axis = (LinearAxis)chart.Axes[0];

                // Chart i feeds channel i with weight i, sampled over the visible x range from
                // axis Minimum to Maximum.
                byte[] seriesData = HapticChartManager.GetSeriesIntenseData(chart, Config.SENDING_WEIGHT[i], (double)axis.Minimum, (double)axis.Maximum);

                hapticsDataTable.enqueue((byte)i, seriesData);
            }

            // The timer is started on every click, including when it is already running.
            hapticsTimer.StartTimer(Config.SENDING_INTERVAL);

            textBox_print.AppendText("\n");
            textBox_print.ScrollToEnd();
        }
        
        private void btn_StopTimer_Click(object sender, RoutedEventArgs e)
        {
            hapticsTimer.StopTimer();

            buttonLoadPattern.IsEnabled = true;
            buttonSavePattern.IsEnabled = true;
            txtbox_least_sending_time.IsEnabled = true;
            btn_apply_sending_time.IsEnabled = true;
        }


        private void buttonLoadPattern_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();

            dlg.DefaultExt = ".rhd";
            dlg.Filter = "RHD Files (*.rhd)|*.rhd";

            bool? result = dlg.ShowDialog();

            if (result == true)
            {
                try
                {
                    // Contents that RenralinDataFileFormat rejects surface as
                    // UnvalidHapticDataException and are shown in a message box.
                    RenralinDataFileFormat dataFile = new RenralinDataFileFormat(System.IO.File.ReadAllBytes(dlg.FileName));

                    Config.SENDING_INTERVAL = dataFile.SENDING_INTERVAL;
                    // In the file's 10 ms units, a stored 10 becomes 100 ms here and is then shown
                    // as "0.10" seconds.
                    double newIntervalMS = dataFile.SENDING_INTERVAL * RenralinDataFileFormat.DEVICE_CONTROL_ACCURACY_RATIO;
                    Config.SENDING_INTERVAL = (int)newIntervalMS;
                    newIntervalMS = newIntervalMS / 1000;

                    txtbox_least_sending_time.Text = newIntervalMS.ToString("N2");

                    // Channel data is stored in consecutive blocks of equal length. With 60 bytes
                    // and 6 channels, each block is 10 bytes, and channel 2 reads bytes 20 to 29.
                    int dataLen = dataFile.data.Length / dataFile.channelCount;
                    byte[] tmpData = new byte[dataLen];

                    for (int i = 0; i < dataFile.channelCount; i++)
                    {
                        for (int j = 0; j < dataLen; j++)
                            tmpData[j] = dataFile.data[i * dataLen + j];

                        // Chart i receives channel i, so the grid must have at least channelCount
                        // charts.
                        Chart chart = (Chart)grid_haptic_editer.Children[i];
                        HapticChartManager.SetRawDataOnChart(chart, tmpData, newIntervalMS);
                    }

                    textBox_print.AppendText("\n[file open] : " + dlg.FileName + " opened\n");
                }
                catch (UnvalidHapticDataException excp1)
                {
                    MessageBox.Show(excp1.ToString());
                }
                catch (ArgumentNullException excp2)
                {
                    MessageBox.Show(excp2.ToString());
                }
            }
        }

        private void buttonSavePattern_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog dlg = new SaveFileDialog();
            byte[] seriesData = new byte[0];
            byte sendingInterval = 0;

            dlg.DefaultExt = ".rhd";
            dlg.Filter = "RHD Files (*.rhd)|*.rhd";

            for (int i = 0; i < grid_haptic_editer.Children.Count; i++)
            {
                Chart chart = (Chart)grid_haptic_editer.Children[i];
                LinearAxis axis = (LinearAxis)chart.Axes[0];

                // Charts are saved at full weight 100 rather than the slider weights, one block
                // after another in chart order, which is the layout the load handler splits.
                seriesData = Util.ByteArrayCombine(seriesData, HapticChartManager.GetSeriesIntenseData(chart, 100.0, (double)axis.Minimum, (double)axis.Maximum));
            }


            try
            {
                // Converts seconds to the file's 10 ms units. For example, "0.10" becomes 100 ms
                // and then 10. The accepted 1 to 100 range is the same as 0.01 to 1 s, and is checked
                // on the value before its byte cast; text that is no number reads as 0 and is refused.
                double.TryParse(txtbox_least_sending_time.Text, out double convertedVal);
                convertedVal *= 1000.0;
                convertedVal /= RenralinDataFileFormat.DEVICE_CONTROL_ACCURACY_RATIO;
                sendingInterval = (byte)convertedVal;

                if(convertedVal < 1 || convertedVal > 100)
                {
                    throw new OutOfPeriodRangeException();
                }

                // The one-byte length field holds the data length plus the header size, followed
                // by four zero header bytes and the data itself.
                RenralinDataFileFormat dataFile = new RenralinDataFileFormat(hapticsDataTable.useChannelSize, sendingInterval, (byte)(seriesData.Length + RenralinDataFileFormat.headerSize), 0x00, 0x00, 0x00, 0x00, seriesData);

                // The save dialog opens only after the interval check passes, so an invalid
                // interval shows its error without asking for a file name.
                bool? result = dlg.ShowDialog();

                if (result == true)
                {
                    System.IO.File.WriteAllBytes(dlg.FileName, dataFile.rawData);
                }
            }
            catch(UnvalidHapticDataException excp1)
            {
                MessageBox.Show(excp1.ToString());
            }
            catch(ArgumentNullException excp2)
            {
                MessageBox.Show(excp2.ToString());
            }
            catch (OutOfPeriodRangeException excp3)
            {
                MessageBox.Show(excp3.ToString());
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            // Shutdown closes the server and timers, sends the device its stop signal, and
            // releases the port, all before the base class raises Closed.
            hapticsServer.CloseServer();
            hapticsTimer.CloseTimer();

            // Send to device that the connection between device and PC is end. I mean The PC isn't connected the device.
            hapticsSerialPort.SendSerialString(DeviceControlSignal.DEVICE_STOP);

            hapticsSerialPort.Dispose();
            hapticsSerialPort.Close();

            base.OnClosed(e);
        }
    }
}
