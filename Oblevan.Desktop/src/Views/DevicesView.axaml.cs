/*
 * Avalonia user control whose constructor only loads its markup-defined layout.
 */
namespace Oblevan.Desktop.Views
{
    using global::Avalonia.Controls;

    public partial class DevicesView : UserControl
    {
        public DevicesView()
        {
            // Builds the control tree from the paired markup file.
            InitializeComponent();
        }
    }
}
