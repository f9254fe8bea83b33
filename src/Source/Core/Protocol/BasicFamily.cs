/*
 * Binary packet base: a 7-byte little-endian header of version (2 bytes), sequence (4) and command
 * (1), followed by a body that subclasses write and read through WriteBody and ReadBody. Serialize
 * and Deserialize both start at the given offset and leave the stream open, so the caller keeps
 * ownership and can write or read more after the packet.
 */
using System.IO;
using System.Text;
using Solredex.CC.Protocols;

namespace Solredex.CC.Protocol
{
    /// <summary>
    ///     协议包头：版本、序列号、命令
    /// </summary>
    public class BasicFamily
    {
        #region Property

        /// <summary>
        ///     协议版本
        /// </summary>
        public ProtocolVersion Version { get; set; }

        /// <summary>
        ///     序列号
        /// </summary>
        public uint Sequence { get; set; }

        /// <summary>
        ///     命令
        /// </summary>
        public byte Command { get; set; }

        #endregion

        #region Method

        /// <summary>
        ///     构造函数
        /// </summary>
        public BasicFamily(ProtocolVersion version, uint sequence, byte command)
        {
            Version = version;
            Sequence = sequence;
            Command = command;
        }

        /// <summary>
        ///     序列化到流
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="offset">包在流中的起始位置</param>
        public void Serialize(Stream stream, int offset)
        {
            stream.Position = offset;
            // Strings written by subclasses are encoded as UTF-8.
            using (var writer = new BinaryWriter(stream, Encoding.UTF8, true))
            {
                // Write and read order must match exactly; the body starts right after the command
                // byte.
                writer.Write((ushort) Version);
                writer.Write(Sequence);
                writer.Write(Command);
                WriteBody(writer);
            }
        }

        /// <summary>
        ///     从流反序列化
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="offset">包在流中的起始位置</param>
        public void Deserialize(Stream stream, int offset)
        {
            // Throws EndOfStreamException if fewer than seven bytes remain after offset.
            stream.Position = offset;
            using (var reader = new BinaryReader(stream, Encoding.UTF8, true))
            {
                // Any ushort is accepted, even one with no ProtocolVersion member.
                Version = (ProtocolVersion) reader.ReadUInt16();
                Sequence = reader.ReadUInt32();
                Command = reader.ReadByte();
                ReadBody(reader);
            }
        }

        /// <summary>
        ///     写包体
        /// </summary>
        protected virtual void WriteBody(BinaryWriter writer)
        {
        }

        /// <summary>
        ///     读包体
        /// </summary>
        protected virtual void ReadBody(BinaryReader reader)
        {
        }

        #endregion
    }
}
