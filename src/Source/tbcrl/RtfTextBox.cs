/*
 * Provides a rich text box that leaves the Enter key to its window and builds its right-click menu
 * from a usage type. SetMenuItem creates the menu items in order. Type 2 gets cut, copy, paste and
 * select all. Type 1 gets copy, select all and a clear item. Any other value, such as 3, gets only
 * copy and select all.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Solredex.CC.TextBoxContorl
{
    /// <summary>
    ///     富文本框：回车交给窗口的 KeyDown 处理（由它自己换行或发送）
    /// </summary>
    public class RtfTextBox : RichTextBox
    {
        /// <summary>
        ///     构造函数
        /// </summary>
        public RtfTextBox()
        {
            // With AcceptsReturn false, Enter is not typed into the document, so the window's
            // KeyDown handler decides between a new line and sending.
            AcceptsReturn = false;
        }

        /// <summary>
        ///     设置右键菜单
        /// </summary>
        /// <param name="type">1 聊天内容，2 输入框，3 聊天记录</param>
        public void SetMenuItem(int type)
        {
            // Each call builds a new menu and replaces any earlier one.
            var menu = new ContextMenu();
            if (type == 2)
            {
                AddItem(menu, "剪切", ApplicationCommands.Cut);
            }
            AddItem(menu, "复制", ApplicationCommands.Copy);
            if (type == 2)
            {
                AddItem(menu, "粘贴", ApplicationCommands.Paste);
            }
            AddItem(menu, "全选", ApplicationCommands.SelectAll);
            if (type == 1)
            {
                var clear = new MenuItem {Header = "清屏"};
                // Clearing removes every block from this box's document.
                clear.Click += (sender, e) => Document.Blocks.Clear();
                menu.Items.Add(clear);
            }
            ContextMenu = menu;
        }

        /// <summary>
        ///     添加命令菜单项
        /// </summary>
        private void AddItem(ContextMenu menu, string header, ICommand command)
        {
            // CommandTarget ties the command to this box rather than to whichever element has
            // keyboard focus when the menu opens.
            menu.Items.Add(new MenuItem {Header = header, Command = command, CommandTarget = this});
        }
    }
}
