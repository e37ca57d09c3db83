/*
 * Administration window holding four tables (doctors, diagnoses, price list, users), each bound to
 * its own view model.
 */
using System.Windows;
using System.Windows.Controls;
using WinUI.ViewModel.Administration;

namespace WinUI.Windows
{
    /// <summary>
    /// Логика взаимодействия для AdminWindow.xaml
    /// </summary>
    public partial class AdminWindow : Window
    {
        public AdminWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Every Loaded event gives each table a fresh view model; the four share no state
            // here.
            TableDoctors.DataContext = new EditDoctorsViewModel();
            TableDiagnoses.DataContext = new EditDiagnosesViewModel();
            TablePriceList.DataContext = new EditPriceListViewModel();
            TableUsers.DataContext = new EditUsersViewModel();
        }
    }
}
