/*
 * Shows the main window's station settings in a dialog and writes edits back. The constructor
 * copies the shared Config into the controls; Save parses both numbers first and, only when both
 * parse, overwrites that same Config object, calls MainWindow.SaveConfig and closes with
 * DialogResult true.
 */
using System.Windows;

namespace BKARCMProgrammer
{
    /// <summary>
    /// ConfigForm.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class ConfigForm : Window
    {
        MainWindow mainWindow = (BKARCMProgrammer.MainWindow)System.Windows.Application.Current.MainWindow;

        public ConfigForm()
        {
            InitializeComponent();

            Config config = mainWindow.config;
            txtPCName.Text = config.PCName;
            txtPSPort.Text = config.PSPort;
            txtPSBaudrate.Text = config.PSBaudrate.ToString();
            txtRelayPort.Text = config.RelayPort;
            txtT32Timeout.Text = config.T32Timeout.ToString();
            chkUseDB.IsChecked = config.UseDB;
        }
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            int psBaudrate, t32Timeout;
            // Both numbers are checked before any field is assigned, so an unparsable entry leaves
            // the Config unchanged and the dialog open.
            if (!int.TryParse(txtPSBaudrate.Text, out psBaudrate) || !int.TryParse(txtT32Timeout.Text, out t32Timeout))
            {
                MessageBox.Show("속도와 타임아웃은 숫자로 입력하세요.");
                return;
            }

            Config config = mainWindow.config;
            config.PCName = txtPCName.Text;
            config.PSPort = txtPSPort.Text;
            config.PSBaudrate = psBaudrate;
            config.RelayPort = txtRelayPort.Text;
            config.T32Timeout = t32Timeout;
            // An indeterminate (null) check state counts as false; UsePLC is not on this form and
            // keeps its value.
            config.UseDB = chkUseDB.IsChecked == true;
            mainWindow.SaveConfig();

            DialogResult = true;
        }
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
