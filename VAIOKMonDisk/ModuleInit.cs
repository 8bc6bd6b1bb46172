/*
 * Exports one shared module-initialization part through MEF. Initialize only sets IsInitialized
 * and does not use the window handle.
 */
using System;
using System.ComponentModel.Composition;

namespace VAIOKMonDisk
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(PELVOVANTmToolkit.Plugins.IModuleInit))]
    public class ModuleInit : PELVOVANTmToolkit.Plugins.IModuleInit
    {
        public void Initialize(IntPtr mainWindowHandle)
        {
            IsInitialized = true;
        }

        /// <summary>
        /// Returns the input after passing it through AntiTamper.Encrypt, so the result depends
        /// entirely on that helper.
        /// </summary>
        public String ValidateModule(String validStr)
        {
            PELVOVANTmToolkit.Utility.AntiTamper tampering = new PELVOVANTmToolkit.Utility.AntiTamper();
            string encriptedString = tampering.Encrypt(validStr);
            return encriptedString;
        }

        public bool IsInitialized
        {
            get;
            set;
        }
    }
}
