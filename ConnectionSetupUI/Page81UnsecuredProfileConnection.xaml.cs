using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using WPFControls;
using ConnectionSetupBL;
using ConnectionSetupUI.Properties;


namespace ConnectionSetupUI
{
   ///***************************************************************************
   /// <summary>
   /// Wizard page asking whether to go on with an unsecured profile connection
   /// </summary>
   ///***************************************************************************
   public partial class Page81UnsecuredProfileConnection : PELVOVANWizardPage
   {
      private System.Boolean _bInit = false;
      public Page81UnsecuredProfileConnection()
      {
         base.PageShowing += new System.Windows.RoutedEventHandler(this.OnPageShowing);
      }

      ////***************************************************************************
      /// <summary>
      /// Called when the page is shown. On the first showing, load the layout
      /// and set the footer button texts.
      /// </summary>
      /// <param name="sender">Sender</param>
      /// <param name="e">Arguments</param>
      ////***************************************************************************
      public void OnPageShowing(object sender, RoutedEventArgs e)
      {
        // Building the layout is deferred to the first showing, and this flag keeps
        // InitializeComponent from running again on later showings.
        if (_bInit == false)
        {
          InitializeComponent();                
          _bInit = true;
          FooterButton3Text = Localization.Properties.Resources.ButtonYes;
          FooterButton4Text = Localization.Properties.Resources.ButtonNo;
        }
      }

    

      public override System.Boolean OnFooterButton3Click()
      {
        // IsChecked is a nullable bool, so an indeterminate checkbox counts as unchecked and
        // leaves the configuration alone.
        if(chkUnsecuredProfileConnection.IsChecked == true)
        {
          OnButtonClicked(UserSelection.YesUpdateConfig);
        }
        else
        {
          OnButtonClicked(UserSelection.YesDontUpdateConfig);
        }
        return true;
      }


      public override System.Boolean OnFooterButton4Click()
      {
        WindowMainFlow windowMainFlow = (WindowMainFlow)Wizard; 
        // The current connection is dropped before the setup thread is woken, so it resumes with
        // the connection already gone.
        windowMainFlow.SetupBL.DisconnectCurrent();

        if(chkUnsecuredProfileConnection.IsChecked == true)
        {
          OnButtonClicked(UserSelection.NoUpdateConfig);
        }
        else
        {
          OnButtonClicked(UserSelection.NoDontUpdateConfig);
        }
        return true;
      }

      /// <summary>
      /// Set the userInput enum with a valid value and then set the event so
      /// the thread working that event can wake up and proceed.
      /// </summary>
      /// <param name="us">The enum for the user's input</param>
      private void OnButtonClicked(UserSelection us)
      {
        WindowMainFlow windowMainFlow = (WindowMainFlow)this.Wizard;              

        if(windowMainFlow == null)
        {
          throw new Exception("windowMainFlow is null!");
        }
        windowMainFlow.SetupBL.TheUserSelection = us;
        // The selection must be stored before the event is set, because the waiting setup thread
        // reads TheUserSelection as soon as it wakes.
        windowMainFlow.SetupBL.UserInputAREvent.Set();
      }
   }
}
