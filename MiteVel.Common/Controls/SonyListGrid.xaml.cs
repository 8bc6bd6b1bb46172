using System.Windows;
using System.Windows.Controls;

namespace MiteVel.Common.Controls
{
    /// <summary>
    /// Interaction logic for SonyListGrid.xaml
    /// </summary>
    public partial class SonyListGrid : UserControl
    {
        /// <summary>
        /// Layout is defined in SonyListGrid.xaml and loaded by InitializeComponent.
        /// </summary>
        public SonyListGrid()
        {
            InitializeComponent();
        }
    }
}
