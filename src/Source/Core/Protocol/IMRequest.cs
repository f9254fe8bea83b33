/*
 * Writes and reads a chat message body as a fixed sequence of binary fields after the packet
 * header that BasicFamily handles. WriteBody and ReadBody mirror each other field by field, so a
 * change to one needs the same change to the other, or every later field is read from the wrong
 * bytes.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text;
using Solredex.CC.Protocols;

namespace Solredex.CC.Protocol
{
    /// <summary>
    ///     聊天请求
    /// </summary>
    public class IMRequest : BasicFamily
    {
        #region Property

        /// <summary>
        ///     发送人身份标识
        /// </summary>
        public string SendUserIdentity { get; set; }

        /// <summary>
        ///     接收人身份标识
        /// </summary>
        public string ReceiveUserIdentity { get; set; }

        /// <summary>
        ///     发送人的程序内部版本
        /// </summary>
        public byte SendClientVersion { get; set; }

        /// <summary>
        ///     发送时间
        /// </summary>
        public DateTime SendDateTime { get; set; }

        /// <summary>
        ///     编码
        /// </summary>
        public Encoding Encode { get; set; }

        /// <summary>
        ///     消息字体
        /// </summary>
        public Font FontStyle { get; set; }

        /// <summary>
        ///     消息颜色
        /// </summary>
        public Color FontColor { get; set; }

        /// <summary>
        ///     消息字节数据
        /// </summary>
        public byte[] Message { get; set; }

        #endregion

        #region Method

        /// <summary>
        ///     构造函数
        /// </summary>
        public IMRequest(ProtocolVersion version, uint sequence, byte command)
            : base(version, sequence, command)
        {
        }

        /// <summary>
        ///     写包体
        /// </summary>
        protected override void WriteBody(BinaryWriter writer)
        {
            // BinaryWriter.Write(string) throws on null, so a missing identity goes out as an
            // empty string and comes back as empty, not null.
            writer.Write(SendUserIdentity ?? "");
            writer.Write(ReceiveUserIdentity ?? "");
            writer.Write(SendClientVersion);
            // ToBinary packs the ticks and the DateTimeKind into one Int64, so FromBinary restores
            // both.
            writer.Write(SendDateTime.ToBinary());
            // Code page 0 marks no encoding; Encoding.Unicode, for example, writes 1200 and is
            // read back through Encoding.GetEncoding(1200).
            writer.Write(Encode == null ? 0 : Encode.CodePage);
            // One boolean flag tells the reader whether name, size and style follow.
            writer.Write(FontStyle != null);
            if (FontStyle != null)
            {
                writer.Write(FontStyle.Name);
                writer.Write(FontStyle.Size);
                writer.Write((int) FontStyle.Style);
            }
            writer.Write(FontColor.ToArgb());
            byte[] message = Message ?? new byte[0];
            writer.Write(message.Length);
            writer.Write(message);
        }

        /// <summary>
        ///     读包体
        /// </summary>
        protected override void ReadBody(BinaryReader reader)
        {
            SendUserIdentity = reader.ReadString();
            ReceiveUserIdentity = reader.ReadString();
            SendClientVersion = reader.ReadByte();
            SendDateTime = DateTime.FromBinary(reader.ReadInt64());
            int codePage = reader.ReadInt32();
            Encode = codePage == 0 ? null : Encoding.GetEncoding(codePage);
            // C# evaluates the flag first and the constructor arguments left to right, so name,
            // size and style are consumed in the order WriteBody wrote them.
            FontStyle = reader.ReadBoolean()
                            ? new Font(reader.ReadString(), reader.ReadSingle(),
                                       (System.Drawing.FontStyle) reader.ReadInt32())
                            : null;
            FontColor = Color.FromArgb(reader.ReadInt32());
            int length = reader.ReadInt32();
            // Checks the declared length against the bytes left, since ReadBytes would otherwise
            // return a short array silently; a 3-byte message with only 2 bytes left throws. The
            // stream must report Length.
            if (length < 0 || length > reader.BaseStream.Length - reader.BaseStream.Position)
            {
                throw new InvalidDataException("消息长度超出数据报");
            }
            Message = reader.ReadBytes(length);
        }

        #endregion
    }
}
