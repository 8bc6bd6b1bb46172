/*
 * Subscribes to command-line parameter messages and acts on two switches, but only when the host
 * process is the 64-bit service. "-getcollectdata" starts POT collection on a thread, and
 * "-uploaddata" writes a log item and then deletes an XML file.
 */
using System;
using System.ComponentModel.Composition;
using WelbeLio.App;
using WelbeLio.PubSub;
using WelbeLio.Plugins;

namespace CollectPOTDataBL
{
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof(IModuleInit))]
	public class CollectDataModuleInit : IModuleInit
	{
		bool _isInitialized;

		#region IModuleInit Members

		public void Initialize()
		{
			// Until Initialize runs, neither switch is acted on, and the handler is dispatched on
			// the UI thread.
			CrossModuleCommunication<CommandLineParametersXME>.Subscribe(GetCollectData, DispatchThread.UIThread);
		}

		public void ConfigureLocalization()
		{
		}

		public bool IsInitialized
		{
			get
			{
				return _isInitialized;
			}
			set
			{
				_isInitialized = value;
			}
		}

		private void GetCollectData(CommandLineParametersXME xme)
		{
			for (int i = 0; i < xme.CommandLineParameters.Length; i++)
			{
				string str = xme.CommandLineParameters[i];

				// Matching ignores case, so "-GetCollectData" also matches.
				switch (str.ToLowerInvariant())
				{
					case "-getcollectdata":
						{
							if (AppCore.HostProcess == VCHostProcess.VCService64Bit)
							{
								// The entry is blanked in the shared array, which marks this
								// switch as consumed; "-uploaddata" is left in place.
								xme.CommandLineParameters[i] = string.Empty;
								POTCollection collector = new POTCollection();
								collector.StartThreadForPOT();
							}
						}
						break;

					case "-uploaddata":
						{
							if (AppCore.HostProcess == VCHostProcess.VCService64Bit)
							{
								CollectPOTDataXML collectPOTDataXML = new CollectPOTDataXML();
								collectPOTDataXML.WriteLogItem();
								collectPOTDataXML.DeleteXmlFile();
							}
						}
						break;
				}
			}
		}
		#endregion
	}
}
