using System;
using System.ComponentModel.Composition;
using System.Windows;
using OneClickCareAPI;
using WelbeLio.Logger;

namespace NorlaLia.View
{
    /// <summary>
    /// One-click care's presentation in the main window: the dialogs it builds are shown on the
    /// main window's UI thread. The end of a step is logged; the one-click care page that would
    /// show it is not among the parts.
    /// </summary>
    [Export(typeof(IOneClickCarePresentation))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class OneClickCarePresentation : IOneClickCarePresentation
    {
        private readonly ILogger _logger;

        [ImportingConstructor]
        public OneClickCarePresentation(ILogger logger)
        {
            _logger = logger;
        }

        public void ShowMessage(object owner, Action show)
        {
            Application.Current.Dispatcher.Invoke(show);
        }

        public void UpdateCompletedOperation(int result, OCCOperation operation, FixType type)
        {
            _logger.Log("One-click care " + operation + " (" + type + ") ended: " + result, Category.Info, Priority.Low);
        }
    }
}
