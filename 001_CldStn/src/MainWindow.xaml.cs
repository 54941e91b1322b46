using System.Windows;

namespace CldStn
{
    /// <summary>
    /// The cloud station's window: the introduction in the program's language, in the skin colour.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            App.GetMultiLangXmlFile(((App)Application.Current).Lang);
            intro.Introduction = App.GetMultiLangStr(1, "Cloud Station");
            intro.ChgScrViewColor();
        }
    }
}
