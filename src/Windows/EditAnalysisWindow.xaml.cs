/*
 * Code-behind only loads the XAML; behaviour comes from the markup and its bindings.
 */
using System.Windows;
using System.Windows.Controls;
using WinUI.Utils;

namespace WinUI.Windows
{
    /// <summary>
    /// Логика взаимодействия для EditAnalysisWindow.xaml
    /// </summary>
    public partial class EditAnalysisWindow : Window
    {
        public EditAnalysisWindow()
        {
            this.InitializeComponent();
        }
    }
}
