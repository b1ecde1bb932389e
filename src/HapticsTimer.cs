/*
 * Drives the device from two thread-pool timers that start idle. On each tick the output timer
 * reads the next sample set from the data table, writes it to the serial port when a device is
 * connected, and shades the six rect_ controls. The connect timer keeps retrying the serial
 * connection and, while isTimerStopped is set, keeps sending the stop command.
 */
using System.Threading;

namespace SeltaVan
{
    class HapticsTimer
    {
        Timer timerOutput;
        Timer ConnectDeviceTimer;

        HapticsSerialPort hapticsSerialPort;
        HapticsDataTable hapticsDataTable;       

        public bool isTimerStopped = true;

        public HapticsTimer(HapticsDataTable hapticsDataTable, HapticsSerialPort hapticsSerialPort)
        {
            this.hapticsDataTable = hapticsDataTable;
            this.hapticsSerialPort = hapticsSerialPort;

            this.timerOutput = new Timer(TimerHapticsOutputCallback);
            this.ConnectDeviceTimer = new Timer(TimerIsConnectCallback);
        }

        public void StartTimer(int sendingInterval)
        {
            // Fires once straight away and then every sendingInterval milliseconds.
            timerOutput.Change(0, sendingInterval);
            isTimerStopped = false;
        }

        public void StartAttemptConnectTimer(int milliPeriod)
        {
            ConnectDeviceTimer.Change(0, milliPeriod);
        }

        public void StopAttemptConnectTimer()
        {
            ConnectDeviceTimer.Change(Timeout.Infinite, Timeout.Infinite); // now stop send data for reset connect. don't send data.
        }

        public void StopTimer()
        {
            // Halts the output ticks first and then sends the stop command once.
            timerOutput.Change(Timeout.Infinite, Timeout.Infinite);
            isTimerStopped = true;
            hapticsSerialPort.SendSerialString(DeviceControlSignal.DEVICE_STOP);
        }

        private void TimerIsConnectCallback(object state)
        {
            if(isTimerStopped)
                hapticsSerialPort.SendSerialString(DeviceControlSignal.DEVICE_STOP);

            if (!hapticsSerialPort.isDeviceConnected)
            {
                HapticLogger.SetConnectionStatus(DeviceControlSignal.DEVICE_NOT_CONNECTED);
                // On a successful connect, the device is sent its on command before the status
                // shows connected.
                if (hapticsSerialPort.ConnectDevice() == DeviceControlSignal.DEVICE_CONNECTED)
                {
                    hapticsSerialPort.DeviceOn();
                    HapticLogger.SetConnectionStatus(DeviceControlSignal.DEVICE_CONNECTED);
                }
            }
        }

        private void TimerHapticsOutputCallback(object state)
        {
            byte[] data = hapticsDataTable.getData();

            if (hapticsSerialPort.isDeviceConnected)
                hapticsSerialPort.SendSerialString(data);

            // getData must return at least six bytes; the first six set the shading of rect_01 to
            // rect_06.
            UpdateUI.UpdateControlTextAndColor("rect_01", null, data[0], false);
            UpdateUI.UpdateControlTextAndColor("rect_02", null, data[1], false);
            UpdateUI.UpdateControlTextAndColor("rect_03", null, data[2], false);
            UpdateUI.UpdateControlTextAndColor("rect_04", null, data[3], false);
            UpdateUI.UpdateControlTextAndColor("rect_05", null, data[4], false);
            UpdateUI.UpdateControlTextAndColor("rect_06", null, data[5], false);
        }

        public void CloseTimer()
        {
            timerOutput.Dispose();
            ConnectDeviceTimer.Dispose();
        }
    }
}
