/*
 * Shows one file in a transfer list: Fname reads a local file into a new FileTransferModel, and
 * InsertFileShow shows the name and size of any model, sets the progress range and keeps the model
 * in m_FileModel.
 */
using System;
using System.IO;
using Solredex.CC.TransferHelper;

namespace Solredex.CC.ChatWindow
{
    /// <summary>
    ///     FileInfoControl.xaml 的交互逻辑：传输中的一个文件
    /// </summary>
    public partial class FileInfoControl
    {
        /// <summary>
        ///     显示的文件
        /// </summary>
        public FileTransferModel m_FileModel;

        /// <summary>
        ///     构造函数
        /// </summary>
        public FileInfoControl()
        {
            InitializeComponent();
        }

        /// <summary>
        ///     显示文件信息
        /// </summary>
        /// <param name="model"></param>
        public void InsertFileShow(FileTransferModel model)
        {
            m_FileModel = model;
            txt_FileName.Text = model.FileName;
            // Size in kilobytes with one decimal, e.g. 1536 bytes shows as "1.5 KB".
            txt_FileSize.Text = string.Format("{0:0.0} KB", model.FileSize / 1024.0);
            // The progress bar counts bytes, so values fed to it later must be byte counts.
            progressBars.Maximum = model.FileSize;
        }

        /// <summary>
        ///     读取本地文件的信息并显示
        /// </summary>
        /// <param name="path">文件路径</param>
        /// <returns></returns>
        public FileTransferModel Fname(string path)
        {
            var info = new FileInfo(path);
            // The ID is a new GUID written as 32 hex digits without dashes; FileInfo.Length throws
            // if the file does not exist.
            var model = new FileTransferModel
                {
                    ID = Guid.NewGuid().ToString("N"),
                    FilePath = path,
                    FileName = info.Name,
                    FileSuffix = info.Extension,
                    FileSize = info.Length
                };
            InsertFileShow(model);
            return model;
        }
    }
}
