using System;
using System.Windows;
using WelbeLio.App;
using WelbeLio.Localization;

namespace WelbeLio.Eula
{
    /// <summary>
    /// One licence agreement: asks the user through the EULA screen and tells whether it is accepted.
    /// </summary>
    public class EulaViewModel
    {
        private readonly EulaType eulaType;
        private readonly bool isStartup;

        /// <param name="eulaType">The agreement</param>
        /// <param name="isStartup">True: the screen stands alone at the program's start, topmost
        /// (norlalia.exe DISPLAYEULA); false: it is a dialog of the main window</param>
        public EulaViewModel(EulaType eulaType, bool isStartup)
        {
            this.eulaType = eulaType;
            this.isStartup = isStartup;
        }

        public bool IsStartup
        {
            get { return this.isStartup; }
        }

        public string Title
        {
            get { return Localized("EulaTitle_" + this.eulaType); }
        }

        public string Text
        {
            get { return Localized("EulaText_" + this.eulaType); }
        }

        public string AcceptText
        {
            get { return Localized("EulaAccept"); }
        }

        public string DeclineText
        {
            get { return Localized("EulaDecline"); }
        }

        /// <summary>
        /// Whether the agreement is accepted. While no answer is recorded and showEula is true,
        /// the EULA screen asks the user first; its buttons record the answer.
        /// </summary>
        public bool VerifyEula(bool showEula)
        {
            EulaBL eula = new EulaBL();
            if (showEula && eula.GetEulaState(this.eulaType) == EULAResult.None)
            {
                if (Application.Current != null && !Application.Current.Dispatcher.CheckAccess())
                {
                    Application.Current.Dispatcher.Invoke(new Action(this.ShowEula));
                }
                else
                {
                    this.ShowEula();
                }
            }
            return eula.GetEulaState(this.eulaType) == EULAResult.Yes;
        }

        /// <summary>
        /// The screen's Accept button.
        /// </summary>
        internal void Accept()
        {
            EulaBL.RecordAnswer(this.eulaType, true);
        }

        /// <summary>
        /// The screen's Decline button.
        /// </summary>
        internal void Decline()
        {
            EulaBL.RecordAnswer(this.eulaType, false);
        }

        private void ShowEula()
        {
            new EulaView(this).ShowDialog();
        }

        private static string Localized(string key)
        {
            ILocalizationService localization = AppCore.ApplicationService.GetInstanceOf<ILocalizationService>();
            string value = localization == null ? null : localization.GetLocalizedResource<string>(null, key);
            return value ?? key;
        }
    }
}
