/*
 * Runs one chat window for a single contact, held in m_FriedCarte, which must be assigned before
 * the window loads. Typed text becomes an IMRequest that is echoed locally, serialized, stored in
 * the local msg.db through ChatMessagesDAL, and sent to the contact's RemotePoint. Stored bytes
 * are read back and deserialized a page at a time for the history tab. File transfers are shown as
 * FileInfoControl entries in spanel_filelist and tracked in the static FileTransfer lists by the
 * ID kept in each control's button Tag, so every removal path must clear those lists, streams and
 * controls together. The history and file tabs widen or narrow the window in fixed steps.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Text;
using System.IO;
using System.Linq;
using System.Media;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Solredex.CC.AppStaticHelper;
using Solredex.CC.CarteHelper;
using Solredex.CC.ChatExpressionWindow;
using Solredex.CC.ChatModel;
using Solredex.CC.ChatService;
using Solredex.CC.DigitalHelper;
using Solredex.CC.MainModel;
using Solredex.CC.Protocol;
using Solredex.CC.Protocols;
using Solredex.CC.PromptAppWindow;
using Solredex.CC.TransferHelper;
using Solredex.CC.WindowContorl;
using Solredex.CC.WindowHelper;
using Color = System.Windows.Media.Color;
using FontFamily = System.Windows.Media.FontFamily;
using Point = System.Windows.Point;
using Font = System.Drawing.Font;
using GraphicsUnit = System.Drawing.GraphicsUnit;
using Screen = System.Windows.Forms.Screen;
using OpenFileDialog = System.Windows.Forms.OpenFileDialog;
using SaveFileDialog = System.Windows.Forms.SaveFileDialog;

namespace Solredex.CC.ChatWindow
{
    /// <summary>
    ///     ChatToolWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ChatToolWindow
    {
        #region Variable member

        /// <summary>
        /// Created once in the constructor and reused: the Deactivated handler only hides it, so
        /// later clicks show the same instance again.
        /// </summary>
        private ChatExpression m_chatExpression;

        /// <summary>
        ///     窗口句柄
        /// </summary>
        private HwndSource _HwndSource;

        /// <summary>
        ///     提示定时控件
        /// </summary>
        public DispatcherTimer m_PrompTimer;

        #endregion

        #region Property

        /// <summary>
        ///     对我消息的显示
        /// </summary>
        public IMRequest ShowMessage
        {
            // Write-only property used to push an incoming message into the display; the header
            // shows the contact's RealName, so it is meant for the other side's messages.
            set
            {
                // Dispatcher.Invoke runs the UI work on the application's UI thread and blocks
                // until it finishes, so the setter can be called from a network thread.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    // Header line in a fixed 12-size blue font, for example "Zhang 14:03:27",
                    // built from the contact's name and the request's SendDateTime.
                    var messagetitle = new TextBlock
                    {
                        FontSize = 12,
                        FontStyle = FontStyles.Normal,
                        FontFamily = new FontFamily("宋体"),
                        Foreground = Brushes.Blue,
                        Text = m_FriedCarte.RealName + " " + value.SendDateTime.ToString("HH:mm:ss")
                    };
                    rtf_ShowText.Document.Blocks.Add(new BlockUIContainer(messagetitle));

                    // The body takes its size, family, color, bold, italic and underline from the
                    // request's System.Drawing font and color. Only the text decoded with the
                    // request's own Encode is shown, so the whole message shares one style.
                    var message = new TextBlock
                    {
                        FontSize = value.FontStyle.Size,
                        FontFamily = new FontFamily(value.FontStyle.Name),
                        Foreground =
                            new SolidColorBrush(Color.FromArgb(value.FontColor.A, value.FontColor.R, value.FontColor.G,
                                                               value.FontColor.B)),
                        FontWeight =
                            value.FontStyle.Bold
                                ? (FontWeight) TypeDescriptor.GetConverter(typeof (FontWeight)).ConvertFromString("Bold")
                                : (FontWeight)
                                  TypeDescriptor.GetConverter(typeof (FontWeight)).ConvertFromString("Normal"),
                        FontStyle = value.FontStyle.Italic ? FontStyles.Italic : FontStyles.Normal,
                        TextDecorations = value.FontStyle.Underline ? TextDecorations.Underline : null,
                        Text = value.Encode.GetString(value.Message),
                        TextWrapping = TextWrapping.Wrap
                    };
                    // Each message is added as two BlockUIContainer blocks, header then body, so
                    // the display holds two blocks per message.
                    rtf_ShowText.Document.Blocks.Add(new BlockUIContainer(message));
                    //滚动到底部
                    rtf_ShowText.ScrollToEnd();
                }));
            }
        }

        /// <summary>
        ///     用户
        /// </summary>
        public FriedCarte m_FriedCarte { get; set; }

        /// <summary>
        ///     数据库操作类
        /// </summary>
        private ChatMessagesDAL chatMesDal;

        /// <summary>
        ///     每页显示的数量
        /// </summary>
        private int pageSize = 30;

        /// <summary>
        ///     总页数
        /// </summary>
        private int totalPage;

        /// <summary>
        ///     当前页
        /// </summary>
        private int currentPage;

        #endregion

        #region Method

        /// <summary>
        ///     构造函数
        /// </summary>
        public ChatToolWindow()
        {
            // The named controls used below exist only after InitializeComponent, so the handler
            // wiring must come after it.
            InitializeComponent();
            // The HwndSource exists only once the native window has been created, so the hook is
            // added in SourceInitialized rather than in the constructor.
            SourceInitialized += (sender, e) =>
                {
                    //初始化工作句柄
                    _HwndSource = PresentationSource.FromVisual(sender as Visual) as HwndSource;
                    _HwndSource.AddHook(Win32.WindowProc);
                };
            // Caps the window's size at the primary screen's working area; other monitors are not
            // taken into account.
            MaxWidth = Screen.PrimaryScreen.WorkingArea.Width;
            MaxHeight = Screen.PrimaryScreen.WorkingArea.Height;
            bnt_Minimize.Click += bnt_Minimize_Click;
            bnt_Maximize.Click += bnt_Maximize_Click;
            Closed += ChatToolWindow_Closed;
            bnt_Close.Click += bnt_Close_Click;
            // Most setup is deferred to Loaded because it reads m_FriedCarte, which the creator
            // assigns after construction.
            Loaded += ChatToolWindow_Loaded;

            // The emoji window's position is set on each activation and it hides when it loses
            // focus; both are wired here once.
            m_chatExpression = new ChatExpression();
            m_chatExpression.Activated += m_chatExpression_Activated;
            m_chatExpression.Deactivated += m_chatExpression_Deactivated;
        }


        /// <summary>
        ///     用户聊天小口窗口初始化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ChatToolWindow_Loaded(object sender, RoutedEventArgs e)
        {
            //初始化用户信息
            txt_UserInfo.Text = m_FriedCarte.RealName;
            // A null m_FriedCarte at this point throws, so the contact must be set before Show.
            Title = m_FriedCarte.RealName;
            //定时控件
            m_EventShakeTimer = new DispatcherTimer();
            // The shake timer only limits how often shakes are sent: it is started after a send
            // and stopped by its first tick, giving one shake per 30 seconds.
            m_EventShakeTimer.Tick += ShakeTimer_OnTick;
            m_EventShakeTimer.Interval = TimeSpan.FromSeconds(30);
            //提示定时控件
            m_PrompTimer = new DispatcherTimer();
            // The prompt timer hides txt_Prompt 3 seconds after it starts. Promp uses it, so Promp
            // before Loaded would hit a null timer.
            m_PrompTimer.Tick += m_PrompTimer_Tick;
            m_PrompTimer.Interval = TimeSpan.FromSeconds(3);

            //当前用户聊天历史记录
            chatMesDal =
                new ChatMessagesDAL(Application.Current.Properties["DataBasePath"] +
                                    "\\msg.db");

            //消除行距
            rtf_EditText.Document.LineHeight = 1;
            // LineHeight 1 keeps paragraph spacing tight in both the editor and the display.
            rtf_ShowText.Document.LineHeight = 1;
            //清空输入框
            rtf_EditText.Document.Blocks.Clear();
            // Each rich text box gets its own context menu variant through SetMenuItem; the
            // argument selects which one.
            rtf_ShowText.SetMenuItem(1);
            rtf_EditText.SetMenuItem(2);
            ric_meslist.SetMenuItem(3);
            //字体修饰初始化
            BindFont();

            //窗口图表
            var ico = new MemoryStream();
            // The logo resource is saved into a memory stream and then set as the window icon.
            AppResource.Properties.Resources.Logo.Save(ico);
            ImageConvert.SetWindowIcon(this, ico);

            //光标设置
            rtf_EditText.Focus();
        }

        /// <summary>
        ///     定时提示发出的信息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void m_PrompTimer_Tick(object sender, EventArgs e)
        {
            // Stops itself after hiding the prompt, so each Start gives exactly one hide.
            txt_Prompt.Visibility = Visibility.Collapsed;
            m_PrompTimer.Stop();
        }

        /// <summary>
        ///     提示信息
        /// </summary>
        /// <param name="txt"></param>
        private void Promp(string txt)
        {
            txt_Prompt.Text = txt;
            txt_Prompt.Visibility = Visibility.Visible;
            // A running timer is not restarted. Example: a prompt at 0 s and a second at 2 s means
            // the second text is hidden at 3 s, after about 1 s.
            if (!m_PrompTimer.IsEnabled)
            {
                m_PrompTimer.Start();
            }
        }

        /// <summary>
        ///     发送按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bnt_Send_Click(object sender, RoutedEventArgs e)
        {
            // The plain text of the whole editor is trimmed and measured. Empty or whitespace-only
            // input only shows a prompt and sends nothing.
            if (
                new TextRange(rtf_EditText.Document.ContentStart, rtf_EditText.Document.ContentEnd).Text.Trim().Length ==
                0)
            {
                Promp("请输入要发送的内容。");
                return;
            }
            // Trimmed text of 500 characters or more is refused, so the longest accepted message
            // is 499 characters.
            if (
                new TextRange(rtf_EditText.Document.ContentStart, rtf_EditText.Document.ContentEnd).Text.Trim().Length >=
                500)
            {
                Promp("您发送的信息内容太长，请分段发送。");
                return;
            }
            // Builds the request, echoes it locally, clears the editor, then serializes, stores
            // and sends it, in that order.
            if (rtf_EditText.Document.Blocks.Count != 0)
            {
                //发送者到服务器上的内容
                var range = new TextRange(rtf_EditText.Document.ContentStart, rtf_EditText.Document.ContentEnd);
                //创建聊天协议对象
                var ireq = new IMRequest(ProtocolVersion.Version_0001, AppStaticData.Sequence, 0xAA)
                {
                    //发送人身份标识
                    SendUserIdentity = AppStaticData.CurrentUserInfo.USER_IDENTITY,
                    //接收人身份标识
                    ReceiveUserIdentity = m_FriedCarte.UserAccount,
                    //发送人的程序内部版本
                    SendClientVersion = 0xBB,
                    //发送时间，北京时间
                    SendDateTime = DateTime.Now,
                    //编码
                    Encode = Encoding.Unicode
                };
                //消息字体类型
                System.Drawing.FontStyle fs = System.Drawing.FontStyle.Regular;
                // Bold and italic come from the editor-wide FontWeight and FontStyle set by the
                // toggle buttons. Underline is read from its toggle button, because underline is
                // applied to the text and not to the editor control.
                if (rtf_EditText.FontWeight == FontWeights.Bold)
                {
                    fs = fs | System.Drawing.FontStyle.Bold;
                }
                if (rtf_EditText.FontStyle == FontStyles.Italic)
                {
                    fs = fs | System.Drawing.FontStyle.Italic;
                }
                if (bnt_Underscore.IsChecked ?? false)
                {
                    fs = fs | System.Drawing.FontStyle.Underline;
                }
                //消息字体
                ireq.FontStyle =
                    new Font(rtf_EditText.FontFamily.Source, (float) rtf_EditText.FontSize, fs, GraphicsUnit.Point);
                //消息颜色
                ireq.FontColor =
                    System.Drawing.Color.FromArgb(((SolidColorBrush) rtf_EditText.Foreground).Color.A,
                                   ((SolidColorBrush) rtf_EditText.Foreground).Color.R,
                                   ((SolidColorBrush) rtf_EditText.Foreground).Color.G,
                                   ((SolidColorBrush) rtf_EditText.Foreground).Color.B);
                //消息字节数据
                ireq.Message = ireq.Encode.GetBytes(range.Text);

                //显示是自己发送到聊天窗口
                using (var msgs = new MemoryStream())
                {
                    // The local echo keeps the editor's own formatting by saving the range as RTF.
                    // This has to happen before the editor is cleared below, since the range
                    // points into the editor's document.
                    range.Save(msgs, DataFormats.Rtf);
                    msgs.Position = 0;
                    var messagetitle = new TextBlock
                    {
                        FontSize = 12,
                        FontStyle = FontStyles.Normal,
                        FontFamily = new FontFamily("宋体"),
                        Foreground = Brushes.Blue,
                        Text = AppStaticData.CurrentUserInfo.REAL_NAME + " " + ireq.SendDateTime.ToString("HH:mm:ss")
                    };
                    rtf_ShowText.Document.Blocks.Add(new BlockUIContainer(messagetitle));
                    // An empty range at the display's end, so Load appends the RTF after the
                    // header block instead of replacing content.
                    var textRange = new TextRange(rtf_ShowText.Document.ContentEnd, rtf_ShowText.Document.ContentEnd);
                    textRange.Load(msgs, DataFormats.Rtf);

                    //输入框置空
                    rtf_EditText.Document.Blocks.Clear();
                    //光标设置
                    rtf_EditText.Focus();
                    //滚动到底部
                    rtf_ShowText.ScrollToEnd();
                }
                //发送到服务器
                using (var ms = new MemoryStream())
                {
                    // Serialized bytes are both stored and sent. PageCalculate later deserializes
                    // the same bytes, so the stored format is the wire format.
                    ireq.Serialize(ms, 0);

                    //本地聊天信息保存到SQLite数据库
                    var cm = new ChatMessageModel
                    {
                        Account = ireq.ReceiveUserIdentity, //对方的帐号
                        SendTime = ireq.SendDateTime //发送时间
                    };
                    // The message is stored even when the contact has no RemotePoint, so an unsent
                    // message still shows in history.
                    cm.Message = ms.ToArray();
                    chatMesDal.Add(cm); //插入到本地SQLite数据库

                    //发送消息给远程目标
                    if (m_FriedCarte.RemotePoint != null)
                    {
                        // Sends the same bytes that were stored, and only when a remote endpoint
                        // is known.
                        AppStaticData.NetWorkServer.Send(ms.ToArray(), m_FriedCarte.RemotePoint);
                    }
                }
            }
        }
        #endregion

        #region fontchange

        /// <summary>
        ///     绑定字体所有属性
        /// </summary>
        private void BindFont()
        {
            //绑定大小
            for (int i = 8; i <= 28; i++)
            {
                // Adds 21 sizes, 8 through 28. SelectedIndex 2 below picks 10.
                cbox_FontSize.Items.Add(i);
            }
            cbox_FontSize.SelectedIndex = 2;
            //绑定所有字体
            var insfamily = new InstalledFontCollection();
            // Lists every font family installed on the machine, by name, through System.Drawing.
            foreach (System.Drawing.FontFamily items in insfamily.Families)
            {
                cbox_FontList.Items.Add(items.Name);
            }
            //初始化
            cbox_FontList.Text = "宋体";
            // Starts the editor in the same font as the message headers.
            rtf_EditText.FontFamily = new FontFamily(cbox_FontList.Text);
            var converter = new FontSizeConverter();
            // FontSizeConverter reads "10pt" as points and returns device-independent pixels: 10 ×
            // 96 / 72 ≈ 13.33.
            rtf_EditText.FontSize = (double) converter.ConvertFromString(cbox_FontSize.SelectedItem + "pt");
        }

        /// <summary>
        ///     字体选择改变
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cbox_FontList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Reads the combo box's Text rather than SelectedItem; the result changes the whole
            // editor, not just a selection.
            rtf_EditText.FontFamily = new FontFamily(cbox_FontList.Text);
        }

        /// <summary>
        ///     字体大小选择改变
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cbox_FontSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Skips the change while the box's Text is empty. The size is taken from SelectedItem
            // with "pt" appended, converted as in BindFont.
            if (cbox_FontSize.Text != "")
            {
                var converter = new FontSizeConverter();
                rtf_EditText.FontSize = (double) converter.ConvertFromString(cbox_FontSize.SelectedItem + "pt");
            }
        }

        /// <summary>
        ///     选择粗体
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bnt_Bold_Click(object sender, RoutedEventArgs e)
        {
            // A null IsChecked counts as unchecked. The weight is set on the whole editor, which
            // is also what bnt_Send_Click reads.
            if (bnt_Bold.IsChecked ?? false)
            {
                rtf_EditText.FontWeight = FontWeights.Bold;
            }
            else
            {
                rtf_EditText.FontWeight = FontWeights.Normal;
            }
        }

        /// <summary>
        ///     选择斜体
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bnt_Tilt_Click(object sender, RoutedEventArgs e)
        {
            if (bnt_Tilt.IsChecked ?? false)
            {
                rtf_EditText.FontStyle = FontStyles.Italic;
            }
            else
            {
                rtf_EditText.FontStyle = FontStyles.Normal;
            }
        }

        /// <summary>
        ///     下划线
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bnt_Underscore_Click(object sender, RoutedEventArgs e)
        {
            // Selects all text and applies or clears underline on it, so underline always covers
            // the whole editor content, never part of it.
            if (bnt_Underscore.IsChecked ?? false)
            {
                rtf_EditText.SelectAll();
                rtf_EditText.Selection.ApplyPropertyValue(Inline.TextDecorationsProperty, TextDecorations.Underline);
            }
            else
            {
                rtf_EditText.SelectAll();
                rtf_EditText.Selection.ApplyPropertyValue(Inline.TextDecorationsProperty, null);
            }
        }

        /// <summary>
        ///     颜色
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bnt_Color_SelectedColorChanged(object sender,
                                                    RoutedPropertyChangedEventArgs<Color> e)
        {
            // Takes the color from the picker control, not from the event args, and wraps it in a
            // new SolidColorBrush, the brush type bnt_Send_Click expects.
            var color = ColorPicker_Color.SelectedColor;
            rtf_EditText.Foreground = new SolidColorBrush(Color.FromArgb(color.A, color.R, color.G, color.B));
        }

        /// <summary>
        ///     显示字体修饰栏
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bnt_Font_Click(object sender, RoutedEventArgs e)
        {
            // Toggles the font toolbar between Visible and Collapsed; Hidden is never used.
            if (sp_Font.Visibility == Visibility.Collapsed)
            {
                sp_Font.Visibility = Visibility.Visible;
            }
            else
            {
                sp_Font.Visibility = Visibility.Collapsed;
            }
        }

        #endregion

        #region expression

        /// <summary>
        ///     显示表情框
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bnt_Expression_Click(object sender, RoutedEventArgs e)
        {
            // Activate raises Activated, whose handler moves the window next to the mouse before
            // the user sees where it lands.
            m_chatExpression.Show();
            m_chatExpression.Activate();
        }

        /// <summary>
        ///     表情窗口失去焦点则关闭
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void m_chatExpression_Deactivated(object sender, EventArgs e)
        {
            // Hides rather than closes, because a closed WPF window cannot be shown again and this
            // instance is reused.
            m_chatExpression.Hide();
        }

        /// <summary>
        ///     窗口获得焦点则设置窗口的位置
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void m_chatExpression_Activated(object sender, EventArgs e)
        {
            //获取鼠标相对于屏幕左上角的位置
            Point point = Mouse.GetPosition(this);
            //获取程序窗口所在屏幕的左上角的坐标
            Point topLeftPoint = PointToScreen(point);
            //设置表情窗口的位置
            m_chatExpression.Left = topLeftPoint.X - 10;
            // Mouse.GetPosition(this) is relative to the chat window and PointToScreen converts it
            // to screen coordinates. The emoji window is then put 10 px left of the cursor with
            // its bottom edge 20 px above it.
            m_chatExpression.Top = topLeftPoint.Y - m_chatExpression.ActualHeight - 20;
        }

        #endregion

        #region SendShake

        //定时发送窗口抖动
        public DispatcherTimer m_EventShakeTimer;

        /// <summary>
        ///     定时发送窗口抖动
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ShakeTimer_OnTick(object sender, EventArgs e)
        {
            // The first tick ends the 30-second lockout.
            m_EventShakeTimer.Stop();
        }

        /// <summary>
        ///     发送窗口抖动
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bnt_Shake_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // While the timer runs a shake was sent less than 30 seconds ago, so the click
                // only shows a prompt.
                if (m_EventShakeTimer.IsEnabled)
                {
                    Promp("我累了，您先抖会！");
                    return;
                }
                // Offline, hidden and the raw value -1 all block the shake; the request goes out
                // only for other states.
                if (m_FriedCarte.Login_state == -1
                    || m_FriedCarte.Login_state == ActiveStatus.OffLine
                    || m_FriedCarte.Login_state == ActiveStatus.Hidden)
                {
                    Promp("用户不在线或隐身，您不能发送窗口抖动");
                    // Sends the shake request with the sender's name text, starts the lockout,
                    // logs a line in the own display and shakes this window. Exceptions are
                    // swallowed.
                    return;
                }
                //发送远程请求
                SendTransfer.SendiMRequestInfo(0x38, m_FriedCarte,
                                               string.Format("{0}给您发送了抖动窗口",
                                                             AppStaticData.CurrentUserInfo.REAL_NAME));
                //控制滥用
                m_EventShakeTimer.Start();
                //在自己的聊天窗口中显示消息
                InserChatMessage(string.Format("您对{0}发送了抖动窗口", txt_UserInfo.Text));
                //窗口震动
                WindowShake(null);
            }
            catch (Exception)
            {
            }
        }

        #endregion

        #region msgpackage

        /// <summary>
        ///     选择图片发送
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bnt_SelectImg_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Single image file with jpg, png, gif or bmp extension.
                var open = new OpenFileDialog
                    {
                        Filter = "图片文件(*.jpg,*.png,*.gif,*.bmp)|*.jpg;*.png;*.gif;*.bmp",
                        FilterIndex = 0,
                        RestoreDirectory = true,
                        Multiselect = false
                    };
                if (open.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // The image is loaded from its absolute file path and, with
                    // StretchDirection.DownOnly, can shrink to fit but never grows.
                    var img = new Image();
                    var bitmap = new BitmapImage();
                    img.IsEnabled = true;
                    bitmap.BeginInit();
                    bitmap.UriSource = new Uri(open.FileName, UriKind.Absolute);
                    bitmap.EndInit();
                    img.Source = bitmap;
                    img.Stretch = Stretch.Uniform;
                    img.StretchDirection = StretchDirection.DownOnly;
                    // The InlineUIContainer constructor that takes a position inserts the image
                    // into the editor at the caret's start; no reference is kept.
                    new InlineUIContainer(img, rtf_EditText.Selection.Start);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        ///     截图
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bnt_Screenshot_Click(object sender, RoutedEventArgs e)
        {
            // Waits 200 ms on the UI thread before capturing the screen; the window stays
            // unresponsive for that time.
            Thread.Sleep(200);
            System.Drawing.Bitmap bitmap = ScreenshotHelper.CopyFromScreen();
            ImageSource source = ScreenshotHelper.BitMapToImageSource(bitmap);
            // The captured image opens in a ScreenshotWindow that keeps a reference back to this
            // chat window.
            new ScreenshotWindow(source) {m_ChatToolWindow = this}.Show();
        }

        #endregion

        #region FileTransfer

        /// <summary>
        ///     发送文件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bnt_SendFile_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Several files can be picked at once; errors are shown in a message box, not
                // swallowed.
                using (var open = new OpenFileDialog
                {
                    Filter = "所有文件(*.*)|*.*",
                    FilterIndex = 0,
                    RestoreDirectory = true,
                    Multiselect = true
                })
                {
                    if (open.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        ShowFileTransmissionControl(open.FileNames.ToList());
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Takes files dropped on the window. Data with no file list yields null, the ToList call
        /// throws, and the catch ignores it.
        /// </summary>
        private void Window_PreviewDrop(object sender, DragEventArgs e)
        {
            try
            {
                var files = (string[]) e.Data.GetData(DataFormats.FileDrop);
                ShowFileTransmissionControl(files.ToList());
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Offers each new file to the contact and shows the transfer panel. Nothing happens but a
        /// prompt when the contact has no endpoint or is offline, hidden or -1.
        /// </summary>
        private void ShowFileTransmissionControl(List<string> list)
        {
            if (m_FriedCarte.RemotePoint == null || m_FriedCarte.Login_state == -1
                || m_FriedCarte.Login_state == ActiveStatus.OffLine
                || m_FriedCarte.Login_state == ActiveStatus.Hidden)
            {
                Promp("对方不在线，无法传送文件！");
                return;
            }
            // A path already in the shared transfer list is skipped, so dropping the same file
            // twice while it is pending adds only one entry.
            foreach (string item in list)
            {
                //如果该文件已经存在
                FileTransferModel find = FileTransfer.LileTransferList.Find(l => l.FilePath == item);
                //不存在该文件
                if (find == null)
                {
                    // Outgoing entries hide the Save button and keep only Cancel, tagged with the
                    // transfer ID that CloseFileList matches against.
                    var c = new FileInfoControl();
                    c.HorizontalAlignment = HorizontalAlignment.Center;
                    c.bnt_Save.Visibility = Visibility.Collapsed;
                    c.bnt_Canceled.Click += bnt_Canceled_Click;
                    //获取文件 的大小,获取文件的路径,获取文件的显示样式
                    FileTransferModel f = c.Fname(item);
                    // Each transfer records the contact's endpoint at offer time.
                    f.RemotePoint = m_FriedCarte.RemotePoint;
                    c.bnt_Canceled.Tag = f.ID;
                    spanel_filelist.Children.Add(c);
                    //添加到文件列表
                    FileTransfer.LileTransferList.Add(f);
                    //发送文件请求
                    SendTransfer.SendiMRequestInfo(0x39, m_FriedCarte, f);
                }
            }
            //启动传输线程
            FileTransfer.Start();
            //显示文件传输面板
            FileRecord();
        }

        /// <summary>
        ///     取消发送文件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bnt_Canceled_Click(object sender, RoutedEventArgs e)
        {
            var con = (Button) sender;

            // Cancel from this side: removes the entry and notifies the contact, because the last
            // argument is true.
            CloseFileList(DigitalConvert.ToString(con.Tag, ""), "您已经取消发送", true);
        }

        /// <summary>
        /// Accepts an incoming file: asks where to save it, then opens the target stream and sends
        /// the reply request.
        /// </summary>
        private void bnt_Save_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var con = (Button) sender;
                // The transfer is looked up by the ID stored in the button's Tag; a missing entry
                // does nothing.
                FileTransferModel find = FileTransfer.LileTransferList.Find(k => k.ID == DigitalConvert.ToString(con.Tag, ""));
                if (find != null)
                {
                    using (
                        var save = new SaveFileDialog
                            {
                                AddExtension = true,
                                Title = "另存为",
                                Filter = string.Format("{0}文件|*{0}", find.FileSuffix),
                                FileName = find.FileName
                            })
                    {
                        if (save.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                        {
                            // The Save button is hidden so the same file cannot be accepted twice.
                            con.Visibility = Visibility.Collapsed;
                            // Creates or overwrites the chosen file and registers the stream under
                            // the transfer ID; CloseFileList and the window's close path close it
                            // from there.
                            var filestream = new FileStream(save.FileName, FileMode.Create, FileAccess.Write);
                            FileTransfer.FileFileStream.Add(new KeyValuePair<string, FileStream>(find.ID, filestream));
                            //发送同意的请求
                            SendTransfer.SendiMRequestInfo(0x41, m_FriedCarte, find);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        ///     文件记录
        /// </summary>
        private void FileRecord()
        {
            //存在
            if (tabItem_filelist.Visibility == Visibility.Collapsed)
            {
                //显示选中文件列表
                tabControl_mes.SelectedItem = tabItem_filelist;
                // The side panel opens at 240 wide and adds 90 to the window only when the history
                // tab is not already showing. If it is, the wider history layout is kept and only
                // the file tab is added.
                if (tabItem_mes.Visibility == Visibility.Collapsed)
                {
                    tabControl_mes.Width = 240;
                    grid_guanggao.Visibility = Visibility.Collapsed;
                    Width += 90;
                }
                tabControl_mes.Visibility = Visibility.Visible;
                tabItem_filelist.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        ///     文件记录的关闭
        /// </summary>
        private void FileRecordClose()
        {
            // Does nothing while any transfer control is left. With history visible only the file
            // tab is hidden; otherwise the 90 added by FileRecord is removed and the side grid
            // comes back.
            if (spanel_filelist.Children.Count == 0)
            {
                if (tabItem_mes.Visibility == Visibility.Visible)
                {
                    tabControl_mes.SelectedItem = tabItem_mes;
                    tabItem_filelist.Visibility = Visibility.Collapsed;
                }
                else
                {
                    Width -= 90;
                    tabControl_mes.Visibility = Visibility.Collapsed;
                    tabItem_filelist.Visibility = Visibility.Collapsed;
                    grid_guanggao.Visibility = Visibility.Visible;
                }
            }
        }

        #endregion

        #region search

        /// <summary>
        ///     查看聊天记录
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bnt_MessageRecord_Click(object sender, RoutedEventArgs e)
        {
            // Opening history always reloads from the newest page, currentPage 0.
            if (tabItem_mes.Visibility == Visibility.Collapsed)
            {
                tabControl_mes.Width = 360;
                currentPage = 0;
                PageCalculate();
                grid_guanggao.Visibility = Visibility.Collapsed;
                tabControl_mes.Visibility = Visibility.Visible;
                tabItem_mes.Visibility = Visibility.Visible;
                ric_meslist.ScrollToEnd();
                tabControl_mes.SelectedItem = tabItem_mes;
                // Total growth with history open is 210. If the file tab already added 90, only
                // 120 more is added (90 + 120 = 210), and the panel widens from 240 to 360.
                if (tabItem_filelist.Visibility == Visibility.Visible)
                {
                    Width += 120;
                }
                else
                {
                    Width += 210;
                }
            }
            else
            {
                // Closing history reverses the same steps: back to 240 and minus 120 when files
                // are still listed, otherwise minus 210 and the panel is hidden.
                if (tabItem_filelist.Visibility == Visibility.Visible)
                {
                    tabControl_mes.Width = 240;
                    tabItem_mes.Visibility = Visibility.Collapsed;
                    tabControl_mes.SelectedItem = tabItem_filelist;
                    Width -= 120;
                }
                else
                {
                    grid_guanggao.Visibility = Visibility.Visible;
                    tabControl_mes.Visibility = Visibility.Collapsed;
                    tabItem_mes.Visibility = Visibility.Collapsed;
                    Width -= 210;
                }
            }
        }

        #endregion

        #region page

        /// <summary>
        ///     计算
        /// </summary>
        private void PageCalculate()
        {
            // currentPage counts back from the newest page: 0 is the newest, totalPage - 1 the
            // oldest.
            List<ChatMessageModel> list = chatMesDal.GetMesCountPage(currentPage, pageSize, m_FriedCarte.UserAccount);
            // When no rows come back nothing is updated, so the previous page, labels and buttons
            // stay as they were.
            if (list.Count > 0)
            {
                // Total pages come from the count carried on the first row, rounded up. Example:
                // 65 messages with pageSize 30 give 65 / 30 = 2 with remainder 5, so 3 pages.
                totalPage = list[0].SunCount%pageSize == 0 ? list[0].SunCount/pageSize : (list[0].SunCount/pageSize) + 1;
                //反转
                list.Reverse();
                //设置textbox
                textBox_goto.Text = DigitalConvert.ToString(totalPage - currentPage, "");
                // The shown page number is totalPage - currentPage, so the newest page shows as
                // the highest number. With 3 pages, currentPage 0 shows 3 and currentPage 2 shows
                // 1.
                txt_pageindex.Text = string.Format("页/{0}页 ", totalPage);
                //设置按钮
                button_first.IsEnabled = true;
                button_prev.IsEnabled = true;
                button_next.IsEnabled = true;
                button_end.IsEnabled = true;
                //最前面关闭往末尾的按钮
                if (currentPage <= 0)
                {
                    // On the newest page the buttons toward newer pages are disabled.
                    button_next.IsEnabled = false;
                    button_end.IsEnabled = false;
                }
                //最后面关闭往前的按钮
                if (currentPage >= (totalPage - 1))
                {
                    // On the oldest page the buttons toward older pages are disabled. With a
                    // single page, all four end up disabled.
                    button_first.IsEnabled = false;
                    button_prev.IsEnabled = false;
                }
                //绑定数据
                ric_meslist.Document.Blocks.Clear();
                // Each stored row holds the bytes bnt_Send_Click serialized. They are deserialized
                // into a fresh IMRequest whose constructor arguments are overwritten by the stored
                // values.
                foreach (ChatMessageModel item in list)
                {
                    using (var mss = new MemoryStream(item.Message))
                    {
                        var imRequest = new IMRequest(0, 0, 0);
                        imRequest.Deserialize(mss, 0);
                        // A message counts as the user's own when its sender identity equals the
                        // current user's identity; any other sender is shown with the contact's
                        // name.
                        string name = AppStaticData.CurrentUserInfo.USER_IDENTITY == imRequest.SendUserIdentity
                                          ? AppStaticData.CurrentUserInfo.REAL_NAME
                                          : m_FriedCarte.RealName;
                        var messagetitle = new TextBlock
                            {
                                FontSize = 12,
                                FontStyle = FontStyles.Normal,
                                FontFamily = new FontFamily("宋体"),
                                Foreground = Brushes.Blue,
                                Text = name + " " + imRequest.SendDateTime.ToString("HH:mm:ss")
                            };
                        // Same two-block layout as ShowMessage: a blue header with name and time,
                        // then the body in the stored font and color.
                        ric_meslist.Document.Blocks.Add(new BlockUIContainer(messagetitle));

                        var message = new TextBlock
                            {
                                FontSize = imRequest.FontStyle.Size,
                                FontFamily = new FontFamily(imRequest.FontStyle.Name),
                                Foreground =
                                    new SolidColorBrush(Color.FromArgb(imRequest.FontColor.A, imRequest.FontColor.R,
                                                                       imRequest.FontColor.G, imRequest.FontColor.B)),
                                FontWeight =
                                    imRequest.FontStyle.Bold
                                        ? (FontWeight)
                                          TypeDescriptor.GetConverter(typeof (FontWeight)).ConvertFromString("Bold")
                                        : (FontWeight)
                                          TypeDescriptor.GetConverter(typeof (FontWeight)).ConvertFromString("Normal"),
                                FontStyle = imRequest.FontStyle.Italic ? FontStyles.Italic : FontStyles.Normal,
                                TextDecorations = imRequest.FontStyle.Underline ? TextDecorations.Underline : null,
                                Text = imRequest.Encode.GetString(imRequest.Message),
                                TextWrapping = TextWrapping.Wrap
                            };
                        ric_meslist.Document.Blocks.Add(new BlockUIContainer(message));
                        //滚动到底部
                        ric_meslist.ScrollToEnd();
                    }
                }
                //滚动到底部
                ric_meslist.ScrollToEnd();
            }
        }

        /// <summary>
        ///     前后翻阅
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void button_prev_Click(object sender, RoutedEventArgs e)
        {
            // Dispatches on the clicked button's Name, so all four paging buttons share this
            // handler. Older pages mean a larger currentPage.
            switch (((Button) sender).Name)
            {
                    //最初的一页
                case "button_first":
                    currentPage = totalPage - 1;
                    break;
                    //往上一页
                case "button_prev":
                    // The bound check here allows totalPage, but PageCalculate disables this
                    // button on the oldest page.
                    currentPage = currentPage < totalPage ? currentPage + 1 : currentPage;
                    break;
                    //往下一页
                case "button_next":
                    currentPage = currentPage > 0 ? currentPage - 1 : currentPage;
                    break;
                    //最末的一页
                case "button_end":
                    currentPage = 0;
                    break;
            }
            // Reloads with the new index; currentPage is not checked against the row count here.
            PageCalculate();
        }

        /// <summary>
        ///     页面跳转
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bnt_Jump_Click(object sender, RoutedEventArgs e)
        {
            // A text that fails to parse becomes 0. Pages below 0 or above totalPage are ignored.
            int page = DigitalConvert.ToInt(textBox_goto.Text.Trim(), 0);
            if (page < 0 || ((page - 1) > (totalPage - 1)))
                return;
            // Turns the shown page number back into an index. Example: with 3 pages, entering 1
            // gives currentPage 2, the oldest page.
            currentPage = totalPage - page;
            PageCalculate();
        }

        /// <summary>
        ///     文本输入检查
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void textBox_goto_KeyDown(object sender, KeyEventArgs e)
        {
            // Key input is filtered by the numeric validation helper, and paste is cancelled
            // below, so typed digits are the only way in.
            BasicControlsValidation.TextBoxValidationNumber(sender, e);
        }

        /// <summary>
        ///     禁止复制粘贴
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void textBox_goto_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            e.CancelCommand();
        }

        /// <summary>
        /// Shows the chosen date in a message box; history is not filtered by it. Clearing the date
        /// makes SelectedDate.Value throw.
        /// </summary>
        private void datepick_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            MessageBox.Show(datepick.SelectedDate.Value.ToString());
        }

        #endregion

        #region BaseWindow

        /// <summary>
        ///     关闭窗口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bnt_Close_Click(object sender, RoutedEventArgs e)
        {
            // A window with transfer entries asks for confirmation first; answering no or closing
            // the dialog returns and keeps the window open.
            if (spanel_filelist.Children.Count > 0)
            {
                var confirmWindow = new ConfirmWindow();
                confirmWindow.Owner = this;
                confirmWindow.SetWarningText("您正在进行文件传输，是否要终止！");
                bool? isSure = confirmWindow.ShowDialog();
                if (isSure ?? false)
                {
                    //取消 发送和接收 该文件
                    foreach (FrameworkElement item in spanel_filelist.Children.Cast<FrameworkElement>().ToList())
                    {
                        if (item is FileInfoControl)
                        {
                            var fileItem = (FileInfoControl) item;
                            // For each entry with a known transfer, the cancel request is sent,
                            // every stream under that ID is closed and removed, and queued work
                            // for the ID is dropped before the control goes.
                            FileTransferModel find =
                                FileTransfer.LileTransferList.Find(
                                    k => k.ID == DigitalConvert.ToString(fileItem.bnt_Canceled.Tag, ""));
                            if (find != null)
                            {
                                //发送传送取消的请求
                                SendTransfer.SendiMRequestInfo(0x40, m_FriedCarte, find);
                                //移出
                                FileTransfer.LileTransferList.Remove(find);
                                //关闭接收的流，从线程中移出任务
                                FileTransfer.FileFileStream.FindAll(m => m.Key == find.ID).ForEach(m => m.Value.Close());
                                FileTransfer.FileFileStream.RemoveAll(m => m.Key == find.ID);
                                FileTransfer.m_TransferInfoList.RemoveAll(m => m.Transfer.ID == find.ID);
                                //从控件列表移除
                                spanel_filelist.Children.Remove(item);
                            }
                        }
                    }
                    // Stops the transfer thread once after all entries are cancelled.
                    FileTransfer.Stop();
                }
                else
                {
                    return;
                }
            }
            // Close raises Closed, which unlinks this window from the contact.
            Close();
        }

        /// <summary>
        ///     窗口关闭操作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ChatToolWindow_Closed(object sender, EventArgs e)
        {
            // Runs for every close, including ones not started by the close button.
            CloseChatWin();
        }

        /// <summary>
        ///     关闭聊天窗口
        /// </summary>
        private void CloseChatWin()
        {
            try
            {
                // Clears the contact's ChatWindow reference so the contact no longer points at a
                // closed window. Failures, such as a contact that cannot be found, are swallowed.
                FriedCarte fcar = CarteOperatingHelper.SearchCarte(m_FriedCarte.UserAccount);
                if (fcar.ChatWindow != null)
                {
                    fcar.ChatWindow = null;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        ///     最大化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bnt_Maximize_Click(object sender, RoutedEventArgs e)
        {
            // Toggles between Maximized and Normal; the size limit is the MaxWidth and MaxHeight
            // set in the constructor.
            if (WindowState == WindowState.Maximized)
            {
                WindowState = WindowState.Normal;
            }
            else
            {
                WindowState = WindowState.Maximized;
            }
        }

        /// <summary>
        ///     最小化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bnt_Minimize_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        #endregion

        #region editbox

        /// <summary>
        ///     富文本框键盘事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void rtf_EditText_KeyDown(object sender, KeyEventArgs e)
        {
            // Alt+Enter, which is reported through SystemKey, and Ctrl+Enter insert a line break;
            // plain Enter sends.
            if (e.SystemKey == Key.Return || Keyboard.Modifiers == ModifierKeys.Control && e.Key == Key.Return)
            {
                //换行操作
                rtf_EditText.AppendText("\r\n");
                // Raises a synthetic Down-arrow KeyDown on the editor. It comes back into this
                // handler with Key.Down and matches neither branch.
                rtf_EditText.RaiseEvent(new KeyEventArgs(InputManager.Current.PrimaryKeyboardDevice,
                                                         InputManager.Current.PrimaryKeyboardDevice.ActiveSource, 0,
                                                         Key.Down)
                    {
                        RoutedEvent = KeyDownEvent
                    });
            }
            else if (e.Key == Key.Return)
            {
                //发送消息
                bnt_Send_Click(null, null);
            }
        }

        #endregion

        #region SetShow Info

        /// <summary>
        ///     接收对方发来的文件信息
        /// </summary>
        /// <param name="fileTransferModel"></param>
        public void ReceiverFileInfo(FileTransferModel fileTransferModel)
        {
            // Incoming offer: unlike outgoing entries it keeps both Save and Cancel, both tagged
            // with the transfer ID.
            var fileItem = new FileInfoControl();
            fileItem.HorizontalAlignment = HorizontalAlignment.Center;
            fileItem.bnt_Canceled.Click += bnt_Canceled_Click;
            fileItem.bnt_Save.Click += bnt_Save_Click;
            fileItem.bnt_Canceled.Tag = fileTransferModel.ID;
            fileItem.bnt_Save.Tag = fileTransferModel.ID;
            fileItem.InsertFileShow(fileTransferModel);
            spanel_filelist.Children.Add(fileItem);
            // Added without the path check used for outgoing files, so a repeated offer adds a
            // second entry.
            FileTransfer.LileTransferList.Add(fileTransferModel);
            FileRecord();
        }

        /// <summary>
        ///     设置进度条的值
        /// </summary>
        /// <param name="id"></param>
        /// <param name="current"></param>
        public void SetProgressBar(string id, long current)
        {
            // Finds the entry whose model ID matches and sets its progress bar to the given value;
            // an unknown ID changes nothing and errors are swallowed.
            try
            {
                foreach (FrameworkElement item in spanel_filelist.Children)
                {
                    if (item is FileInfoControl)
                    {
                        var fileItem = (FileInfoControl) item;
                        if (fileItem.m_FileModel.ID == id)
                        {
                            fileItem.progressBars.Value = current;
                            break;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        ///     窗口抖动
        /// </summary>
        /// <param name="imRequest">对方发来的消息</param>
        public void WindowShake(IMRequest imRequest)
        {
            try
            {
                // A null request shakes without adding text, which is how the local shake button
                // uses it; a received shake first shows its decoded text.
                if (imRequest != null)
                {
                    //显示在窗口中
                    var msgObj = new TextBlock
                        {
                            Text = imRequest.Encode.GetString(imRequest.Message)
                        };
                    rtf_ShowText.Document.Blocks.Add(new BlockUIContainer(msgObj));
                    //滚动到底部
                    rtf_ShowText.ScrollToEnd();
                }
                // Restores the window to Normal first so Left and Top apply to its normal
                // position.
                WindowState = WindowState.Normal;
                int mleft = DigitalConvert.ToInt(Left, 0);
                int mtop = DigitalConvert.ToInt(Top, 0);
                var rm = new Random();
                // Moves the window 100 times by a random 0 to 24 pixels right and down and
                // straight back, ending on the starting position rounded to whole pixels.
                for (int i = 0; i < 100; i++)
                {
                    Left = mleft + rm.Next(25);
                    Top = mtop + rm.Next(25);
                    Left = mleft;
                    Top = mtop;
                }
            }
            catch (Exception)
            {
                //不做异常处理
            }
        }

        /// <summary>
        ///     关闭文件传输面板
        /// </summary>
        /// <param name="ID"></param>
        /// <param name="PromptMessage"></param>
        /// <param name="isSendiMRequest">是否发送取消消息</param>
        public void CloseFileList(string ID, string PromptMessage, bool isSendiMRequest = false)
        {
            // Looks for the control tagged with ID and the matching model. Only when both exist
            // does it notify (if asked), clean up and log; an unknown ID leaves everything as is.
            try
            {
                foreach (FrameworkElement item in spanel_filelist.Children)
                {
                    if (item is FileInfoControl)
                    {
                        var fileItem = (FileInfoControl) item;
                        if (DigitalConvert.ToString(fileItem.bnt_Canceled.Tag, "") == ID)
                        {
                            FileTransferModel find =
                                FileTransfer.LileTransferList.Find(
                                    k => k.ID == DigitalConvert.ToString(fileItem.bnt_Canceled.Tag, ""));
                            if (find != null)
                            {
                                if (isSendiMRequest)
                                {
                                    //发送请求
                                    SendTransfer.SendiMRequestInfo(0x40, m_FriedCarte, find);
                                }
                                //移出
                                KeyValuePair<string, FileStream> fileStream =
                                    FileTransfer.FileFileStream.Find(m => m.Key == ID);
                                if (fileStream.Value != null)
                                {
                                    //关闭流
                                    fileStream.Value.Close();
                                    //从文件传输队列中移除
                                    FileTransfer.FileFileStream.Remove(fileStream);
                                }
                                // Drops the model, the queued work for the ID and the control,
                                // then writes "file name + PromptMessage" into the chat display.
                                FileTransfer.LileTransferList.Remove(find);
                                //从线程中移出任务
                                FileTransfer.m_TransferInfoList.RemoveAll(m => m.Transfer.ID == ID);
                                //从控件列表移除
                                spanel_filelist.Children.Remove(item);
                                //添加消息
                                InserChatMessage(string.Format("{0} {1}", find.FileName, PromptMessage));
                                //关闭传送线程
                                FileTransfer.Stop();
                                //检查是否关闭传输页面
                                FileRecordClose();
                                // Leaves the loop right after removing the control, since
                                // continuing to enumerate spanel_filelist.Children after changing
                                // it would fail.
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        ///     显示消息
        /// </summary>
        /// <param name="message"></param>
        public void InserChatMessage(string message)
        {
            // Adds a plain status line in the default font, unlike chat messages with their
            // header, and scrolls to it. Errors are ignored.
            try
            {
                //显示在窗口中
                var msgObj = new TextBlock
                    {
                        Text = message
                    };
                rtf_ShowText.Document.Blocks.Add(new BlockUIContainer(msgObj));
                //滚动到底部
                rtf_ShowText.ScrollToEnd();
            }
            catch (Exception)
            {
                //不做异常处理
            }
        }

        #endregion
    }
}
