/*
 * Exposes a shared MEF module-init part: Initialize only marks the module as initialized, and
 * ValidateModule returns the input string passed through AntiTamper.Encrypt.
 */
using System;
using System.ComponentModel.Composition;
using PELVOVANTmToolkit.Plugins;
using PELVOVANTmToolkit.Utility;
using VAIOKTToolkit;

namespace VAIOKMonNetwork
{
    [Export(typeof(IModuleInit))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ModuleInit : IModuleInit
    {
        #region IModuleInit Members

        /// <summary>
        /// The window handle is not used; the call only sets IsInitialized.
        /// </summary>
        public void Initialize(System.IntPtr mainWindowHandle)
        {
           
            IsInitialized = true;
        }

        public string ValidateModule(string validStr)
        {
            AntiTamper tamper = new AntiTamper();

            string strValue = tamper.Encrypt(validStr);

            return strValue;
        }

        public bool IsInitialized { get; set; }

        #endregion
    }
}
