/*
 * Collects four identifiers through WMI queries in the constructor: the processor ID, disk
 * signature, operating system serial number and baseboard serial number. Each query keeps the
 * value from the first instance returned and ignores the rest, so on a machine with several disks
 * or processors only one of them is used. Fields start as empty strings and stay that way if a
 * class returns no instances, and the properties just expose the captured values.
 */
using System.Management;

namespace Functions
{
    public class MachineUIDValues
    {
        private string cpuID;
        private string hddID;
        private string winID;
        private string mbID;
        
        public MachineUIDValues()
        {
            cpuID = string.Empty;
            hddID = string.Empty;
            winID = string.Empty;
            mbID = string.Empty;

            // GetInstances enumerates every win32_processor object, but the loop breaks after the
            // first one, so the empty-string check only matters on that first pass.
            ManagementClass c = new ManagementClass("win32_processor");
            ManagementObjectCollection objCol = c.GetInstances();

            foreach (ManagementObject obj in objCol)
            {
                if (cpuID == "")
                {
                    cpuID = obj.Properties["ProcessorID"].Value.ToString();
                    break;
                }
            }

            // The variables c and objCol are reused for each WMI class in turn.
            c = new ManagementClass("win32_diskdrive");
            objCol = c.GetInstances();

            foreach (ManagementObject obj in objCol)
            {
                if (hddID == "")
                {
                    hddID = obj.Properties["Signature"].Value.ToString();
                    break;
                }
            }
           
            c = new ManagementClass("win32_OperatingSystem");
            objCol = c.GetInstances();
            foreach (ManagementObject obj in objCol)
            {
                if (winID == "")
                {
                    winID = obj.Properties["SerialNumber"].Value.ToString();
                    break;
                }
            }
            
            c = new ManagementClass("win32_BaseBoard");
            objCol = c.GetInstances();

            foreach (ManagementObject obj in objCol)
            {
                if (mbID == "")
                {
                    mbID = obj.Properties["SerialNumber"].Value.ToString();
                    break;
                }
            }

        }

        public string ProcessorID
        {
            get { return cpuID; }
        }
        public string HardDiskID
        {
            get { return hddID; }
        }
        public string WindowsID
        {
            get { return winID; }
        }
        public string MotherboardID
        {
            get { return mbID; }
        }
    }
}
