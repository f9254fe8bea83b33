/*
 * Checks ChatMessagesDAL paging against a temporary database file holding five messages for one
 * account and one for another.
 */
using System;
using System.IO;
using Solredex.CC.ChatModel;
using Xunit;

namespace Solredex.CC.Tests
{
    public class ChatMessagesDALTests
    {
        [Fact]
        public void PagesComeNewestFirstWithEachFriendsCount()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
            var dal = new ChatMessagesDAL(path);
            var start = new DateTime(2026, 1, 1);
            for (int i = 0; i < 5; i++)
            {
                dal.Add(new ChatMessageModel {Account = "a", SendTime = start.AddMinutes(i), Message = new[] {(byte) i}});
            }
            dal.Add(new ChatMessageModel {Account = "b", SendTime = start, Message = new byte[] {9}});

            // A fresh DAL on the same path sees the stored rows; page 0 of size 2 holds the newest
            // two, and each row carries the account's total of 5.
            var first = new ChatMessagesDAL(path).GetMesCountPage(0, 2, "a");
            Assert.Equal(new byte[] {4, 3}, new[] {first[0].Message[0], first[1].Message[0]});
            Assert.All(first, m => Assert.Equal(5, m.SunCount));
            // Five rows in pages of two leave page 2 with only the oldest message.
            var last = dal.GetMesCountPage(2, 2, "a");
            Assert.Equal(0, Assert.Single(last).Message[0]);
            Assert.Equal(1, Assert.Single(dal.GetMesCountPage(0, 2, "b")).SunCount);
            File.Delete(path);
        }
    }
}
