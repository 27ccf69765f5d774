/*
 * WPF user control whose constructor only loads the layout declared in its markup.
 */
using System.Data.OleDb;
using System.Windows;
using System.Windows.Controls;

namespace Guider
{
    /// <summary>
    /// Interaction logic for MCCB_BMA_EMPanel.xaml
    /// </summary>
    public partial class MCCB_BMA_EMPanel : UserControl
    {
        public MCCB_BMA_EMPanel()
        {
            // Without this call the markup's elements are never created and the control shows
            // nothing.
            InitializeComponent();
        }
    }
}
