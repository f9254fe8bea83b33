/*
 * Key handler that marks every key handled except digits and a few editing and navigation keys, so
 * a text box using it accepts only those.
 */
using System.Windows.Input;

namespace Solredex.CC.WindowHelper
{
    /// <summary>
    ///     控件输入检查
    /// </summary>
    public static class BasicControlsValidation
    {
        /// <summary>
        ///     文本框只能输入数字和编辑键
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public static void TextBoxValidationNumber(object sender, KeyEventArgs e)
        {
            // Top-row digits count only with no modifier, which blocks Shift+digit symbols; keypad
            // digits pass regardless.
            bool digit = (e.Key >= Key.D0 && e.Key <= Key.D9 && Keyboard.Modifiers == ModifierKeys.None)
                         || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9);
            bool editing = e.Key == Key.Back || e.Key == Key.Delete || e.Key == Key.Left || e.Key == Key.Right
                           || e.Key == Key.Home || e.Key == Key.End || e.Key == Key.Tab || e.Key == Key.Enter;
            e.Handled = !(digit || editing);
        }
    }
}
