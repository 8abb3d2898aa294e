/*
 * Password dialog: OK compares the entered text with a fixed constant and closes with DialogResult
 * true only on an exact match; a wrong entry shows a message, clears the box and keeps the dialog
 * open.
 */
using System.Windows;

namespace BKARCMProgrammer
{
    /// <summary>
    /// LoginForm.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class LoginForm : Window
    {
        private const string Password = "0000";

        public LoginForm()
        {
            InitializeComponent();
        }
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            if (txtPassword.Password != Password)
            {
                MessageBox.Show("비밀번호가 틀렸습니다.");
                txtPassword.Clear();
                return;
            }
            DialogResult = true;
        }
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
