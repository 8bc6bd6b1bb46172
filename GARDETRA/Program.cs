/*
 * Provides a shared MEF-exported module initializer. Initialize only records that it was called,
 * and ValidateModule returns the string produced by AntiTamper.Encrypt for the given input.
 */
using System;
using System.ComponentModel.Composition;
using PELVOVANTmToolkit.Plugins;
using PELVOVANTmToolkit.Utility;

namespace GARDETRA
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IModuleInit))]
    public class ModuleInit : IModuleInit
    {
        #region IModuleInit Members

        /// <summary>
        /// The window handle is not used; only the IsInitialized flag is set.
        /// </summary>
        public void Initialize(IntPtr mainWindowHandle)
        {
            IsInitialized = true;
        }

        public string ValidateModule(string validStr)
        {
            AntiTamper tamper = new AntiTamper();
            string returnVal = tamper.Encrypt(validStr);
            return returnVal;
        }

        public bool IsInitialized
        {
            get;
            set;
        }
        #endregion
    }
}
