// Part of the System.Management (WMI) stand-in: a WMI class of root\cimv2 by its name, whose
// instances are those of the class's instance file.
namespace System.Management
{
    public class ManagementClass : IDisposable
    {
        private readonly string _scopePath = @"root\cimv2";
        private readonly string _className;

        public ManagementClass(string path)
        {
            _className = path;
        }

        public ManagementObjectCollection GetInstances()
        {
            return new ManagementObjectSearcher(new ManagementScope(_scopePath), new ObjectQuery("SELECT * FROM " + _className)).Get();
        }

        public void Dispose()
        {
        }
    }
}
