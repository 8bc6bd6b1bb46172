/*
 * Exports a shared MEF module initializer that only records that initialization happened and
 * answers validation requests. Initialize ignores the window handle and sets IsInitialized, while
 * ValidateModule returns whatever AntiTamper.Encrypt gives for the string passed in.
 */
using System;
using System.ComponentModel.Composition;
using PELVOVANTmToolkit.Utility;
using PELVOVANTmToolkit.Plugins;

namespace GalsaTec
{
    [Export(typeof(IModuleInit))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ModuleInit : IModuleInit
    {

        #region IModuleInit Members

        public bool IsInitialized
        {
            get;set;
        }

        public void Initialize(IntPtr mainWindowHandle)
        {
            this.IsInitialized = true;
        }

        public string ValidateModule(string validStr)
        {
            AntiTamper antiTamper = new AntiTamper();
            string validateKey = antiTamper.Encrypt(validStr);
            return validateKey;
        }

        #endregion
    }
}
