using System.Data;
using System.Windows;

namespace BKARCMProgrammer
{
    /// <summary>
    /// ModelForm.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class ModelForm : Window
    {
        public DataTable modelTable;

        public ModelForm(DataTable table)
        {
            InitializeComponent();
            modelTable = table;
            dgModels.ItemsSource = modelTable.DefaultView;
        }
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // The grid may still hold a row that is being edited.
            dgModels.CommitEdit(System.Windows.Controls.DataGridEditingUnit.Row, true);
            modelTable.WriteXml(((BKARCMProgrammer.MainWindow)System.Windows.Application.Current.MainWindow).ModelConfFile);
            MessageBox.Show("저장되었습니다.");
        }
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
