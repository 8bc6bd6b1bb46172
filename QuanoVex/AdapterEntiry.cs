namespace QuanoVex
{
    /// <summary>
    /// define the adapter info class
    /// </summary>
    public class AdapterEntiry
    {
        /// <summary>
        /// Decription
        /// </summary>
        public string Decription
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
    }
}
