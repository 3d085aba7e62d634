/*
 * A WPF window that only loads its markup-defined layout when constructed.
 */
namespace XpsToImage
{
    public partial class WindowShowDemo : System.Windows.Window
    {
        public WindowShowDemo()
        {
            InitializeComponent();
        }
    }
}
