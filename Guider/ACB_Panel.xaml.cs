/*
 * Loads the XAML controls, then relabels the first six curveCombox items with localized strings
 * for keys s0011 to s0016; the combo box must hold at least six ComboBoxItem entries or this
 * throws.
 */
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Data;

namespace Guider
{
    /// <summary>
    /// ACB_Panel.xaml 的交互逻辑
    /// </summary>
    public partial class ACB_Panel : UserControl
    {
        public ACB_Panel()
        {
            InitializeComponent();
            for (int i = 0; i < 6; i++)
            {
                ComboBoxItem item = curveCombox.Items[i] as ComboBoxItem;
                item.Content = MLang.MLanguage.GetString(string.Format("s001{0}", i+1));
            }
        }
    }
}
