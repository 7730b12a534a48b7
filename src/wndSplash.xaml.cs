namespace MyTube6 {
    /// <summary>
    /// Interaction logic for wndSplash.xaml
    /// </summary>
    public partial class wndSplash {
        public wndSplash() {
            // Loads the XAML layout; LayoutRoot stays null until this runs.
            InitializeComponent();
        }
    }
}
