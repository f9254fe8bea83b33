/*
 * Round-trips an IMRequest through a memory stream and checks that every header and body field
 * survives, then shows that a truncated message is refused.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text;
using Solredex.CC.Protocol;
using Solredex.CC.Protocols;
using Xunit;

namespace Solredex.CC.Tests
{
    public class IMRequestTests
    {
        [Fact]
        public void MessageRequestComesBackWhole()
        {
            var font = new Font("Arial", 11f, FontStyle.Bold | FontStyle.Italic | FontStyle.Underline, GraphicsUnit.Point);
            var sent = new IMRequest(ProtocolVersion.Version_0001, 42, 0xAA)
                {
                    SendUserIdentity = "me",
                    ReceiveUserIdentity = "you",
                    SendClientVersion = 0xBB,
                    SendDateTime = new DateTime(2026, 12, 11, 8, 30, 15),
                    Encode = Encoding.Unicode,
                    FontStyle = font,
                    FontColor = Color.FromArgb(255, 10, 20, 30),
                    Message = Encoding.Unicode.GetBytes("你好")
                };
            // The receiver starts from zeros, so each value checked afterwards must have come from
            // the stream.
            var got = new IMRequest(0, 0, 0);
            using (var ms = new MemoryStream())
            {
                // A stray byte sits before the packet and both calls get 1; the packet is still
                // expected back whole.
                ms.WriteByte(7);
                sent.Serialize(ms, 1);
                got.Deserialize(ms, 1);
            }

            Assert.Equal(new object[] {ProtocolVersion.Version_0001, 42u, (byte) 0xAA, "me", "you", (byte) 0xBB},
                         new object[] {got.Version, got.Sequence, got.Command, got.SendUserIdentity,
                                       got.ReceiveUserIdentity, got.SendClientVersion});
            Assert.Equal(sent.SendDateTime, got.SendDateTime);
            Assert.Equal("你好", got.Encode.GetString(got.Message));
            // The three style flags travel as one combined int and come back set together; the
            // size is compared in points, the unit the font was built with.
            Assert.Equal(new object[] {font.Name, 11f, true, true, true},
                         new object[] {got.FontStyle.Name, got.FontStyle.Size, got.FontStyle.Bold,
                                       got.FontStyle.Italic, got.FontStyle.Underline});
            // Colors are compared through ToArgb, the form the body stores.
            Assert.Equal(sent.FontColor.ToArgb(), got.FontColor.ToArgb());
        }

        [Fact]
        public void MessageLongerThanTheDatagramIsRefused()
        {
            var sent = new IMRequest(ProtocolVersion.Version_0001, 1, 0xAA) {Message = new byte[] {1, 2, 3}};
            using (var ms = new MemoryStream())
            {
                sent.Serialize(ms, 0);
                // Dropping the last byte leaves the stream shorter than the declared 3-byte
                // message, which ReadBody refuses.
                ms.SetLength(ms.Length - 1);
                Assert.Throws<InvalidDataException>(() => new IMRequest(0, 0, 0).Deserialize(ms, 0));
            }
        }
    }
}
