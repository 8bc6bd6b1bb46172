/*
 * Provides the module's shared MEF export for IModuleInit. Initialize only sets IsInitialized and
 * ignores the window handle, and ValidateModule creates an AntiTamper per call and returns its
 * Encrypt result for the given string.
 */
using System;
using System.ComponentModel.Composition;
using PELVOVANTmToolkit.Plugins;
using PELVOVANTmToolkit.Utility;

namespace VelteDor
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IModuleInit))]
    public class ModuleInit : IModuleInit
    {
        #region IModuleInit

        public void Initialize(IntPtr mainWindowHandle)
        {
            this.IsInitialized = true;
        }

        public string ValidateModule(string validStr)
        {
            AntiTamper anthiT = new AntiTamper();
            
            string result = anthiT.Encrypt(validStr);

            return result;
        }

        public bool IsInitialized
        {
            get;
            set;
        }

        #endregion
    }
}
