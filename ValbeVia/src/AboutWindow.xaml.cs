/*
 * Shows the About dialog: the window is its own binding source for the version text, and a log
 * event is written when it opens and when it closes.
 */
using System;
using System.Windows;
using ValbeVia.Logging;

namespace ValbeVia
{
    /// <summary>
    /// Interaction logic for AboutWindow.xaml
    /// </summary>
    public partial class AboutWindow : Window
    {
        private ILogger _logger = LogManager.GetCurrentLogger();
        public AboutWindow()
        {
            InitializeComponent();
            // Needed so that the XAML binding to VersionInfo finds this window's property.
            this.DataContext = this;
            _logger.Event("EventType=PopupDialog, Name={0}", this.Name);

            this.Closing += HandleWindowClosing;
        }

        #region Utilities
        public string VersionInfo
        {
            get
            {
                return "Version: " + Properties.Resources.VersionNumber;
            }
        }

        private void HandleWindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            _logger.Event("EventType=CloseDialog, Name={0}", this.Name);
        }
        #endregion
    }
}
