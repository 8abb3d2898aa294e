/*
 * Lets the operator pick a production model and enter lot and part numbers. The list is bound to
 * the given table's view and the text boxes start from the main window's MESData; Select copies
 * the chosen row's columns into the main window's existing ModelInfo and the typed lot and part
 * numbers into its MESData.
 */
using System.Data;
using System.Windows;

namespace BKARCMProgrammer
{
    /// <summary>
    /// SelectModelForm.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class SelectModelForm : Window
    {
        MainWindow mainWindow = (BKARCMProgrammer.MainWindow)System.Windows.Application.Current.MainWindow;

        public SelectModelForm(DataTable modelTable)
        {
            InitializeComponent();
            // A null table leaves the list unbound, so Select can only report that no model is
            // chosen.
            lstModels.ItemsSource = modelTable?.DefaultView;
            txtLot.Text = mainWindow.mesData.LotNo;
            txtPartNo.Text = mainWindow.mesData.PartNo;
        }
        private void btnSelect_Click(object sender, RoutedEventArgs e)
        {
            DataRowView row = lstModels.SelectedItem as DataRowView;
            if (row == null)
            {
                MessageBox.Show("생산 모델을 선택하세요.");
                return;
            }

            ModelInfo modelInfo = mainWindow.modelInfo;
            modelInfo.NAME = row["NAME"].ToString();
            modelInfo.Type = row["Type"].ToString();
            modelInfo.Class = row["Class"].ToString();
            modelInfo.SwVersion = row["SwVersion"].ToString();
            modelInfo.HwVersion = row["HwVersion"].ToString();
            modelInfo.Car = row["Car"].ToString();
            modelInfo.BinaryFile = row["BinaryFile"].ToString();
            mainWindow.mesData.LotNo = txtLot.Text;
            mainWindow.mesData.PartNo = txtPartNo.Text;

            DialogResult = true;
        }
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
