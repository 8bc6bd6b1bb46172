/*
 * Module entry point exported through MEF as a shared IModuleInit. Initialize ignores the window
 * handle and only sets IsInitialized. ValidateModule returns whatever AntiTamper.Encrypt produces
 * for the given string.
 */
using System;
using System.ComponentModel.Composition;

using PELVOVANTmToolkit.Plugins;
using PELVOVANTmToolkit.Utility;
using System.Security.Cryptography;

namespace PrireNor
{
    [Export(typeof(IModuleInit))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ModuleInit : IModuleInit
    {
        public void Initialize(IntPtr mainWindowHandle)
        {
           
            IsInitialized = true;
        }

        public string ValidateModule(string validStr)
        {
            AntiTamper antiTamper = new AntiTamper();
            string retStr = antiTamper.Encrypt(validStr);

            return retStr;
        }

        public bool IsInitialized
        {
            get;
            set;
        }
    }
}
