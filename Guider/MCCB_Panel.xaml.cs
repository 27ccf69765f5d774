/*
 * WPF user control whose constructor just loads the controls declared in its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Guider
{
    public partial class MCCB_Panel : UserControl
    {
        public MCCB_Panel()
        {
            this.InitializeComponent();
        }
    }
}
