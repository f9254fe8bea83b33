// Stand-in for the Extended WPF Toolkit's ColorPicker, which NuGet here does not serve:
// a drop-down of plain colours with the two members the chat window uses.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    ///     颜色选择（替代品）：从一组常用颜色中选择
    /// </summary>
    public class ColorPicker : ComboBox
    {
        /// <summary>
        ///     选中的颜色
        /// </summary>
        public Color SelectedColor { get; private set; }

        /// <summary>
        ///     选中的颜色改变
        /// </summary>
        public event RoutedPropertyChangedEventHandler<Color> SelectedColorChanged;

        /// <summary>
        ///     构造函数
        /// </summary>
        public ColorPicker()
        {
            foreach (Color color in new[]
                {
                    Colors.Black, Colors.Gray, Colors.Red, Colors.Orange, Colors.Green, Colors.Blue, Colors.Purple
                })
            {
                var swatch = new Rectangle {Width = 24, Height = 12, Fill = new SolidColorBrush(color)};
                Items.Add(new ComboBoxItem {Tag = color, Content = swatch});
            }
            SelectedIndex = 0;
        }

        /// <summary>
        ///     选择改变时更新颜色
        /// </summary>
        /// <param name="e"></param>
        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            Color old = SelectedColor;
            SelectedColor = (Color) ((ComboBoxItem) SelectedItem).Tag;
            if (SelectedColorChanged != null)
            {
                SelectedColorChanged(this, new RoutedPropertyChangedEventArgs<Color>(old, SelectedColor));
            }
        }
    }
}
