/*
 * A window that loads its XAML and carries a public rectangle field, which starts as a zero-sized
 * rectangle at the origin.
 */
using System.Windows;

namespace DORVITRO.View.Controls
{
    /// <summary>
    /// RoundWindow.xaml 的交互逻辑
    /// </summary>
    public partial class RoundWindow : Window
    {
        public Rect normalRect = new Rect();

        public RoundWindow()
        {
            InitializeComponent();
        }
    }
}
