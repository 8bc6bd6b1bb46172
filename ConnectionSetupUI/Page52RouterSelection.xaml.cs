/*
 * Drives a wizard page where the user picks a router manufacturer and then a model from two combo
 * boxes. The XAML is loaded and the manufacturer list seeded on the first PageShowing only,
 * guarded by bInit; every showing then reapplies the default manufacturer and the Next button
 * state. Each selection change writes the current manufacturer and model text into the shared
 * static Router.myRouterInfo, which later pages read. Both footer buttons hand a UserSelection to
 * the setup logic by storing it on SetupBL and then signalling UserInputAREvent.
 */
#region Directives

using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.IO;
using System.Diagnostics;
using Tracer;
using Localization;
using ConnectionSetupUI.Properties;
using WPFControls;
using ConnectionSetupBL;

#endregion Directives

namespace ConnectionSetupUI
{
    /// <summary>
    /// Interaction logic for Page52RouterSelection.xaml
    /// </summary>
    public partial class Page52RouterSelection : WPFControls.PELVOVANWizardPage
    {
        #region Member variables

        private String appStartPath = System.IO.Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
        private Router router = new Router();
        /// <summary>
        /// Set after the first showing so that InitializeComponent and the list loading run once
        /// per page instance.
        /// </summary>
        Boolean bInit = false;

        #endregion

        #region Constructors 
        public Page52RouterSelection()
        {
            PageShowing += OnPageShowing;
        }

        #endregion

        /// <summary>
        ///     Event Handler: OnPageShowing
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void OnPageShowing(Object sender, RoutedEventArgs e)
        {
            if (!bInit)
            {
                InitializeComponent();

                FooterButton3Text = Localization.Properties.Resources.ButtonStartOver;
                FooterButton4Text = Localization.Properties.Resources.ButtonNext;

                tbConnectTitle.Text = Localization.Properties.Resources.P52RouterSelection;
                tbConnectSubTitle.Text = Localization.Properties.Resources.P52RSDescription;

                lbManufacturer.Content = Localization.Properties.Resources.P52Manufacturer;
                lbOthers.Content = "";
                lbModel.Content = Localization.Properties.Resources.P52Model;
                comboBoxModel.Text = Localization.Properties.Resources.P52Model;

                List<String> routerMans = Router.GetRouterMan();
                loadManComboList(routerMans);

                bInit = true;
            }

            UpdateRouterSelectionScreen();
        }

        public override bool OnFooterButton3Click()
        {
            OnButtonClicked(UserSelection.ACTION_BACK_TO_MAIN);
            return true;
        }

        public override bool OnFooterButton4Click()
        {
            OnButtonClicked(UserSelection.ACTION_SELECT_NONE); 
            return true;
        } 
        
        /// <summary>
        /// OnButtonClicked
        /// </summary>
        /// <param name="us"></param>
        private void OnButtonClicked(UserSelection us)
        {
            WindowMainFlow windowMainFlow = (WindowMainFlow)Wizard;
            if (windowMainFlow == null)
            {
                throw new System.Exception("windowMainFlow is null!");
            }

            // The selection is stored before the event is set so that whatever waits on
            // UserInputAREvent reads the new value.
            windowMainFlow.SetupBL.TheUserSelection = us;
            windowMainFlow.SetupBL.UserInputAREvent.Set();
        }

        // End of Event Handler

        /// <summary>
        /// Update the Router Selection screen details.
        ///     
        /// </summary>
        private void UpdateRouterSelectionScreen()
        {
            // An empty default leaves the current selection unchanged; on the first showing that
            // is the placeholder entry.
            String defaultRouterMan = Router.GetDefaultRouterManufacturer();
            if (!defaultRouterMan.Equals(""))
            {
                comboBoxManufacturer.SelectedItem = defaultRouterMan;
            }

            // Next is enabled only when the selected item's text differs from the placeholder's
            // text; with the placeholder still selected both strings match and Next stays
            // disabled.
            FooterButton4IsEnabled = comboBoxManufacturer.SelectedItem.ToString() != lbManufacturer.Content.ToString();
        }

        #region Combocombobox Methods

        private void loadManComboList (List<String> manufacturers)
        {
            // The first entry is the manufacturer label's own content, which acts as a
            // nothing-chosen placeholder and is selected at the end.
            comboBoxManufacturer.Items.Add(lbManufacturer.Content);

            foreach (String man in manufacturers)
            {
                comboBoxManufacturer.Items.Add(man);
            }
            comboBoxManufacturer.SelectedItem = lbManufacturer.Content;
        }

        private void loadModelComboList (List<String> routerModels)
        {
            foreach (String model in routerModels)
            {
                comboBoxModel.Items.Add(model);
            }
        }

        private void comboBoxManufacturer_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (comboBoxModel != null)
            {
                // The model list is rebuilt from scratch on each manufacturer change, always
                // starting with the model label's content as a placeholder.
                comboBoxModel.Items.Clear();
                comboBoxModel.Items.Add(lbModel.Content);

                // The placeholder item is the very object stored in lbManufacturer.Content, so a
                // reference comparison detects it.
                if (comboBoxManufacturer.SelectedItem != lbManufacturer.Content)
                {
                    loadModelComboList(Router.GetRouterModel(comboBoxManufacturer.SelectedItem.ToString()));
                    // Index 0 is the placeholder added above, so a newly chosen manufacturer
                    // starts with no specific model selected.
                    comboBoxModel.SelectedIndex = 0;
                }
                else
                {
                    // With no manufacturer chosen, the model list holds the placeholder only.
                    comboBoxModel.SelectedItem = lbModel.Content;
                }

       
                FooterButton4IsEnabled = comboBoxManufacturer.SelectedItem != this.lbManufacturer.Content;
                // Called here as well as from the model handler so the stored manufacturer follows
                // this change.
                setManNModel();
            }
        }

        private void comboBoxModel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            setManNModel();
        }
 
        private void setManNModel ()
        {
            // A null selection is stored as an empty string; these values go into
            // Router.myRouterInfo, which Page55GainingAccess reads when showing the router name.
            Router.myRouterInfo.RouterManName = comboBoxManufacturer.SelectedItem == null ? "" : comboBoxManufacturer.SelectedItem.ToString();
            Router.myRouterInfo.RouterModel = comboBoxModel.SelectedItem == null ? "" : comboBoxModel.SelectedItem.ToString();
        }

        #endregion

    } // end of class Page52RouterSelection
} // end of namespace
