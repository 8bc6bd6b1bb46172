using System;
using System.ComponentModel.Composition;

using PELVOVANTmToolkit.Plugins;
using PELVOVANTmToolkit.Utility;

namespace BRITETRA
{
    /// <summary>
    /// Shared policy makes the container give every importer the same instance, so the host sees
    /// one initialized flag.
    /// </summary>
    [Export(typeof(IModuleInit))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ModuleInit : IModuleInit
    {
        #region Variables and Constants

        bool _isInitialized = false;
        

        #endregion

        #region Public Methods

        public void Initialize(IntPtr mainWindowHandle)
        {
            // Initialization only records that it ran; IsInitialized reports it.
            _isInitialized = true;
        }

        /// <summary>
        /// Encrypts the validation string passed in by the host and returns it,
        /// so that the host can authenticate the plugin.
        /// </summary>
        public string ValidateModule(string validStr)
        {

            PELVOVANTmToolkit.Utility.AntiTamper antiT = new PELVOVANTmToolkit.Utility.AntiTamper();

            string retVal = antiT.Encrypt(validStr);

            return retVal;

        }

        #endregion

        #region Parameters

        /// <summary>
        /// Indicates whether the module is initialized.
        /// </summary>
        public bool IsInitialized 
        { 
            get 
            { 
                return _isInitialized; 
            }
            // The host can set or clear the flag directly, without calling Initialize.
            set
            {
                _isInitialized = value;
            }
        }

        #endregion

    }
}
