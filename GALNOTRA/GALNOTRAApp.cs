/*
 * Publishes this class to a MEF container as one shared IModuleInit part. Initialize only sets the
 * IsInitialized flag. ValidateModule hands its input to AntiTamper.Encrypt and returns the result,
 * and it does not check whether Initialize has run.
 */
#region  使用命名空间

using System;
using System.ComponentModel.Composition;             //  INSTALL SERVICE
using PELVOVANTmToolkit.Plugins;
using PELVOVANTmToolkit.ResolutionCfg;
using PELVOVANTmToolkit.Utility;
#endregion  

namespace GALNOTRA
{
    /// <summary>
    /// IModuleInit（BOOT SERVICE）负责集合中的模块的初始化工作。
    /// 因此每个模块都需要实现这个接口
    /// 使用此代理实例，可以调用每个模块自己的服务方法
    /// 也可以观测实例的相关属性和事件的通知
    /// 这个接口规定了 初始化、模块的格式转换等方法
    /// </summary>
    [Export(typeof(PELVOVANTmToolkit.Plugins.IModuleInit))]   //   INSTALL SERVICE
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class GALNOTRAApp : IModuleInit
    {
        /// <summary>
        /// 初始化模块
        /// </summary>
        /// <param name="mainWindowHandle">状态通知句柄,负责发通知给主界面</param>
        public void Initialize(IntPtr mainWindowHandle)
        {
             // The window handle is not used. Calling Initialize again only sets the same flag
             // again.
             this.IsInitialized = true;
        }
        /// <summary>
        /// 对参数进行加密编译后的string返回
        /// </summary>
        /// <param name="validStr">加密的内容</param>
        /// <returns>加密后的文字</returns>
        public string ValidateModule(string validStr)
        {
            // A new AntiTamper is created on every call, and nothing is kept between calls.
            AntiTamper antiTamper = new AntiTamper();
            string encryCode = antiTamper.Encrypt(validStr);
            return encryCode;
        }

        /// <summary>
        /// Starts false until Initialize sets it. The public setter lets any caller change it.
        /// </summary>
        public bool IsInitialized
        {
            get;
            set;
        }
    }
}
