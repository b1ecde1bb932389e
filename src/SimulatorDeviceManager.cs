/*
 * Loads the files in ./img/device, resolved against the working directory, as simulator images and
 * steps through them in a loop. The constructor reads the folder. NextDevice and PrevDevice move
 * currentIndex with wrap-around and show the chosen file's full path in the SimulatorImage
 * control.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace SeltaVan
{
    class SimulatorDevice
    {
        string name = "";
        string fileName = "";

        public SimulatorDevice(string name, string fileName )
        {
            this.name = name;
            this.fileName = fileName;
        }

        public string getFileName()
        {
            return fileName;
        }
    }

    class SimulatorDeviceManager
    {
        string deviceImagePath = "./img/device";
      
        List<SimulatorDevice> deviceList = new List<SimulatorDevice>();
        int currentIndex = 0;
        int deviceQuantity = 0;



        public SimulatorDeviceManager()
        {
            ReadSimulatorImageFile(deviceImagePath);
        }

        /// <summary>
        /// Each call appends to the list rather than replacing it; if listing fails partway, files
        /// already added stay and false is returned.
        /// </summary>
        public bool ReadSimulatorImageFile(String dirPath)
        {
            if (!Directory.Exists(dirPath))
            {
                UpdateUI.UpdateControlTextAndColor("textBox_print", "Directory is not Exists \n", null, true);
                return false;
            }

            DirectoryInfo di = new DirectoryInfo(dirPath);

            try
            {
                foreach (FileInfo file in di.GetFiles())
                {
                    deviceList.Add(new SimulatorDevice(file.Name, file.FullName));
                    deviceQuantity++;
                }
            }
            catch
            {
                UpdateUI.UpdateControlTextAndColor("textBox_print", "Simulator Image file read Error!", null, true);
                return false;
            }
            return true;
        }

        /// <summary>
        /// The constructor shows no image, so the first call displays the second file. With three
        /// files index 2 wraps to 0, and with none nothing happens. The return value is always 0.
        /// </summary>
        public int NextDevice()
        {
            if (deviceQuantity == 0)
                return 0;

            if (currentIndex + 1 < deviceQuantity)           // next device
            {
                currentIndex++;
                UpdateUI.UpdateControlTextAndColor("SimulatorImage", deviceList[currentIndex].getFileName(), null, false);
            }
            else // isLooped
            {
                currentIndex = 0;
                UpdateUI.UpdateControlTextAndColor("SimulatorImage", deviceList[currentIndex].getFileName(), null, false);
            }

            return 0;
        }

        /// <summary>
        /// Mirrors NextDevice: index 0 wraps to the last file.
        /// </summary>
        public int PrevDevice()
        {
            if (deviceQuantity == 0)
                return 0;

            if (0 <= currentIndex - 1)           // previous device
            {
                currentIndex--;
                UpdateUI.UpdateControlTextAndColor("SimulatorImage", deviceList[currentIndex].getFileName(), null, false);
            }
            else // isLooped
            {
                currentIndex = deviceQuantity-1;
                UpdateUI.UpdateControlTextAndColor("SimulatorImage", deviceList[currentIndex].getFileName(), null, false);
            }

            return 0;
        }
    }
}
