/*
 * Loads the tray application's stored preferences into this window's controls and writes them back
 * when OK is pressed. The constructor fills the controls, and picking the radio button triggers
 * the Checked handlers that enable or disable the branches box. On OK, the typed host is wrapped
 * into a net.tcp endpoint address, checked with Uri, and stored only if it parses; all settings
 * are then saved and DialogResult is set to true.
 */
namespace CI.Tray {
    using System;
    using System.Windows;
    using System.Windows.Controls;
	using CI.Tray.Properties;
    
    
    /// <summary>
    /// Interaction logic for Settings.xaml
    /// </summary>
    public partial class Settings : System.Windows.Window {
        
        public Settings() {
            this.InitializeComponent();

	        // Checking a radio button here raises its Checked handler, which sets whether
	        // branchesCheckBox is enabled.
	        if (CI.Tray.Properties.Settings.Default.displayAsListBox)
				this.listRadioButton.IsChecked = true;
			else
				this.treeRadioButton.IsChecked = true;

	        this.branchesCheckBox.IsChecked = CI.Tray.Properties.Settings.Default.displayBranches;
			this.onlyMainProjectsCheckBox.IsChecked = CI.Tray.Properties.Settings.Default.displayOnlyMainProjects;		

            string url = string.Empty;
            try
            {
                // The stored url is a full endpoint address, and only its host is shown. A missing
                // or malformed value leaves the box empty.
                url = new Uri(CI.Tray.Properties.Settings.Default.url).Host;
            }
            catch { }

            this.urlTextBox.Text = url;
            this.userNameTextBox.Text = CI.Tray.Properties.Settings.Default.userName;
			this.passwordTextBox.Password = CI.Tray.Properties.Settings.Default.password;
        }
        
        private void okButton_Click(object sender, RoutedEventArgs e)
        {	
			// A null IsChecked counts as false.
			CI.Tray.Properties.Settings.Default.displayAsListBox = this.listRadioButton.IsChecked.GetValueOrDefault() && this.listRadioButton.IsChecked.HasValue;
			CI.Tray.Properties.Settings.Default.displayBranches = this.branchesCheckBox.IsChecked.GetValueOrDefault() && this.branchesCheckBox.IsChecked.HasValue;

            string url = string.Format("net.tcp://{0}:25600/CISystem/CISystemWCF", this.urlTextBox.Text);
            try
            {
                // The Uri is built only to check the address; if parsing throws, the old url
                // stays, and the remaining settings are still saved.
                new Uri(url);
                CI.Tray.Properties.Settings.Default.url = url;
            }
            catch
            {
                MessageBox.Show("The server address is not valid; the previous address is kept.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            CI.Tray.Properties.Settings.Default.userName = this.userNameTextBox.Text;
			CI.Tray.Properties.Settings.Default.password = this.passwordTextBox.Password;
			CI.Tray.Properties.Settings.Default.displayOnlyMainProjects = this.onlyMainProjectsCheckBox.IsChecked.GetValueOrDefault() && this.onlyMainProjectsCheckBox.IsChecked.HasValue;
			
	        // Save persists every value assigned above, including the url only when it passed the
	        // check.
	        CI.Tray.Properties.Settings.Default.Save();
			
			this.DialogResult = true;
	    }
	    
    
        private void treeRadioButton_Checked(object sender, RoutedEventArgs e)
        {
	        // The box keeps its checked value while disabled, and okButton_Click still saves that
	        // value.
	        this.branchesCheckBox.IsEnabled = false;
        }

        private void listRadioButton_Checked(object sender, RoutedEventArgs e)
        {
	        this.branchesCheckBox.IsEnabled = true;
        }
    }
}
