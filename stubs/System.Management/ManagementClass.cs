// Part of the System.Management (WMI) stand-in: a WMI class by its path ("Class" or
// "namespace:Class"), whose instances are those of the class's instance file.
namespace System.Management
{
    public class ManagementClass : IDisposable
    {
        private readonly string _scopePath = @"root\cimv2";
        private readonly string _className;

        public ManagementClass(string path)
        {
            int colon = path.LastIndexOf(':');
            if (colon >= 0)
            {
                _scopePath = path.Substring(0, colon);
            }
            _className = path.Substring(colon + 1);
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
