/*
 * A WPF user control whose code-behind only loads its markup-defined layout.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Guider
{
    public partial class Params_Panel : UserControl
    {
        public Params_Panel()
        {
            // Named elements from the markup stay null until this runs.
            this.InitializeComponent();
        }
    }

}
