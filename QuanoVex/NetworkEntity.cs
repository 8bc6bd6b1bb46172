namespace QuanoVex
{
    /// <summary>
    /// define the adapter info class
    /// </summary>
    public class NetworkEntity
    {
        /// <summary>
        /// TimeStamp
        /// </summary>
        public long TimeStamp
        {
            get;
            set;
        }

        /// <summary>
        /// DeviceName
        /// </summary>
        public string DeviceName
        {
            get;
            set;
        }

        /// <summary>
        /// GlobalName
        /// </summary>
        public string GlobalName
        {
            get;
            set;
        }

        /// <summary>
        /// NetworkDeviceType   e:ethernet w:wifi
        /// </summary>
        public string NetworkDeviceType
        {
            get;
            set;
        }

        /// <summary>
        /// SendBytes
        /// </summary>
        public long SendBytes
        {
            get;
            set;
        }

        /// <summary>
        /// ReceiveBytes
        /// </summary>
        public long ReceiveBytes
        {
            get;
            set;
        }

        /// <summary>
        /// Description
        /// </summary>
        public string Description
        {
            get;
            set;
        }

        /// <summary>
        /// OperationalStatus
        /// </summary>
        public string OperationalStatus
        {
            get;
            set;
        }

        /// <summary>
        /// initial
        /// </summary>
        public NetworkEntity()
        {
            // Strings start empty rather than null, so grouping, ToLowerInvariant and
            // IsNullOrEmpty checks never meet a null; an empty DeviceName keeps a row out of the
            // log.
            TimeStamp = 0;
            DeviceName = string.Empty;
            NetworkDeviceType = string.Empty;
            ReceiveBytes = 0;
            SendBytes = 0;
            GlobalName = string.Empty;
            Description = string.Empty;
            OperationalStatus = string.Empty;
        }
    }
}
