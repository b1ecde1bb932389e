/*
 * Wraps a serial port for a haptic device: a static WMI and registry scan lists Bluetooth serial
 * devices, and each instance opens, tracks and writes to one chosen port. setDevice closes the
 * port and takes the device's COM name, so ConnectDevice must follow before SendSerialString or
 * DeviceOn can write. The public isDeviceConnected flag is shared state: setDevice and a
 * successful open set it, a failed open or write clears it, and sends require it together with
 * IsOpen.
 */
using System;
using System.Diagnostics.Eventing;
using System.Management;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.IO.Ports;
using Microsoft.Win32;
using System.Windows.Controls;

namespace SeltaVan
{
    /// <summary>
    /// Use this class to create new serial communication for haptic device.
    /// </summary>
    class HapticsSerialPort : SerialPort
    {
        /// <summary>
        /// Set only by setDevice, so getDevice returns null before then.
        /// </summary>
        DeviceInfo device;
        public bool isDeviceConnected = false;

        /// <summary>
        /// Create a new default connection. Parameters would be the same as the original one.
        /// </summary>
        public HapticsSerialPort()
        {
            this.BaudRate = 9600;
            this.Encoding = System.Text.Encoding.Default;
            this.Parity = Parity.None;
            this.DataBits = 8;
            this.StopBits = StopBits.One;
            // Timeouts are 10 ms, so a blocked read or write throws quickly instead of stalling.
            this.WriteTimeout = 10;
            this.ReadTimeout = 10;
        }

        public HapticsSerialPort(string portName, UInt16 baudRate) : base(portName, baudRate)
        {

            this.BaudRate = baudRate;
            this.Encoding = System.Text.Encoding.Default;
            this.Parity = Parity.None;
            this.DataBits = 8;
            this.StopBits = StopBits.One;
            this.WriteTimeout = 10;
            this.ReadTimeout = 10;
        }

        /// <summary>
        /// Connect device. Return 0 if success.
        /// </summary>
        public int ConnectDevice()
        {
            try
            {
                // Closing first lets a repeated call reopen the port instead of throwing because
                // it is already open.
                if (this.IsOpen) this.Close();
                this.Open();
                this.isDeviceConnected = true;
                return 0;

            }

            catch (Exception) { this.isDeviceConnected = false; return -1; }
        }

        /// <summary>
        /// Send string(also support raw binary). Return 0 if success. 
        /// </summary>
        public int SendSerialString(byte[] arg)
        {
            // Return codes: -1 for a closed or unflagged port and also for frames under six bytes,
            // -3 for null, -4 for a failed write, 0 on success.
            if (!this.IsOpen || !isDeviceConnected) return -1;
            else if (arg == null) return -3;
            else
            {
                int channelStrength = arg.Length;
                if (channelStrength < 6) return -1;
                else
                {
                    // Resize rebinds only the local reference, so the caller's array is untouched;
                    // a 6-byte frame goes out as 7 bytes ending in zero.
                    Array.Resize(ref arg, channelStrength + 1);
                    arg[channelStrength] = 0;
                    try
                    {
                        this.Write(arg, 0, arg.Length);
                        return 0;
                    }
                    catch (Exception)
                    {
                        // A failed write is treated as a lost device, so later sends return -1
                        // until ConnectDevice succeeds again.
                        this.isDeviceConnected = false;
                        return -4;
                    }

                }

            }
        }

        /// <summary>
        /// An useful Bluetooth-port finder. Return all bluetooth ports' details.
        /// </summary>
        public static DeviceInfo[] GetBluetoothPort()
        {
            Regex regex = new Regex(@"(COM\d+)");
            List<DeviceInfo> dList = new List<DeviceInfo>();
            ManagementObjectSearcher deviceList = new ManagementObjectSearcher("SELECT * FROM Win32_PnPEntity");
            foreach (ManagementObject device in deviceList.Get())
            {
                string name = device["Name"] as string;
                string classGuid = device["ClassGuid"] as string;
                string deviceID = device["DeviceID"] as string;
                if (classGuid != null && deviceID != null)
                {
                    // Keeps only entries of this one device class; the GUID comparison is exact
                    // and case-sensitive.
                    if (String.Equals(classGuid, "{4d36e978-e325-11ce-bfc1-08002be10318}", StringComparison.InvariantCulture))
                    {

                        string[] deviceIdArray = deviceID.Split('&');
                        if (deviceIdArray.Length < 5) continue;
                        // IDs need at least five '&' parts; the fifth part's text before '_' is
                        // read as a hex address, e.g. "001122334455_C00000000" gives
                        // "001122334455".
                        string[] idArray = deviceIdArray[4].Split('_');
                        string address = idArray[0];
                        Match matchPortName = regex.Match(name);
                        string comPort = "";
                        if (matchPortName.Success)
                            comPort = matchPortName.Groups[1].ToString();
                        // An all-zero address is skipped; an entry whose name holds no COM token
                        // is still kept with an empty port name.
                        if (Convert.ToUInt64(address, 16) != 0)
                        {
                            string registryName = GetBluetoothRegistryName(address);
                            dList.Add(new DeviceInfo(registryName, address, comPort));
                        }
                    }
                }
            }
            return dList.ToArray();
        }

        /// <summary>
        /// Read the device name stored in the registry for a Bluetooth address.
        /// </summary>
        private static string GetBluetoothRegistryName(string address)
        {
            // Returns an empty string when the key is absent or its Name value is not binary.
            string name = string.Empty;
            const string BTH_PARENT_KEY = @"SYSTEM\CurrentControlSet\Services\BTHPORT\Parameters\Devices";
            string deviceParentKeyPath = $@"{BTH_PARENT_KEY}\{address}";
            using (RegistryKey deviceKey = Registry.LocalMachine.OpenSubKey(deviceParentKeyPath))
            {
                if (deviceKey != null)
                {
                    object nameBytes = deviceKey.GetValue("Name");
                    if (nameBytes is byte[] bytes)
                        name = System.Text.Encoding.ASCII.GetString(bytes);
                }
            }
            return name;
        }
        /// <summary>
        /// Select a device to connect.
        /// </summary>
        public bool setDevice(DeviceInfo device)
        {
            try
            {
                this.device = device;
                // Closing comes first because SerialPort rejects a PortName change while open; the
                // port stays closed, yet the flag is set.
                this.Close();
                this.PortName = device.comPortName;
                this.isDeviceConnected = true;
                return true;
            }
            catch (Exception e)
            {
                //Device Disconnected 
                this.isDeviceConnected = false;
                // Exceptions, such as from a null device or invalid port name, go with their text
                // to UpdateUI under the name textBox_print, then false is returned.
                UpdateUI.UpdateControlTextAndColor("textBox_print", e.ToString() + Environment.NewLine, null, true);
                return false;
            }
        }

        /// <summary>
        /// Turn the haptic device on if it has the power switch.
        /// </summary>
        public void DeviceOn()
        {
            // The send's return code is discarded, so a closed port or a short signal fails
            // silently.
            this.SendSerialString(DeviceControlSignal.DEVICE_ON);
        }
        /// <summary>
        /// Get the device you have connected.
        /// </summary>
        public DeviceInfo getDevice()
        {
            return this.device;
        }
    }
}
