/*
 * Exposes a shared module-initialization part through composition: Initialize only sets
 * IsInitialized and ignores the window handle, and ValidateModule returns whatever
 * AntiTamper.Encrypt produces for the given string.
 */
using System;
using System.ComponentModel.Composition;
using PELVOVANTmToolkit.Plugins;
using PELVOVANTmToolkit.Utility;

namespace VAIOKMonProcessor
{
    [Export(typeof(IModuleInit))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ModuleInit : IModuleInit
    {
        #region IModuleInit Members

        public void Initialize(IntPtr mainWindowHandle)
        {
            IsInitialized = true;
        }

        public string ValidateModule(string validStr)
        {
            AntiTamper postion = new AntiTamper();
            string ciphertext = postion.Encrypt(validStr);
            return ciphertext;
        }

        public bool IsInitialized { get; set; }

        #endregion
    }
}
