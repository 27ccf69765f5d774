using System.Windows;
using System.Windows.Controls;

namespace Guider
{
    /// <summary>
    /// Logika interakcji dla klasy MCB_Panel.xaml
    /// </summary>
    public partial class MCB_Panel : UserControl
    {
        /// <summary>
        /// Must run InitializeComponent before touching boxIn, boxIi or boxId, which are null until
        /// then.
        /// </summary>
        public MCB_Panel()
        {
            InitializeComponent();
        }
    }
}
