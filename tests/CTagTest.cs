/*
 * Checks that setValue keeps the newest and the preceding reading and counts every call, and that
 * a packet's tag list keeps the order in which tags were added.
 */
using Xunit;

namespace TALDAREN
{
    public class CTagTest
    {
        [Fact]
        public void setValue_KeepsPreviousReadingAndCounts()
        {
            CTag tag = new CTag();
            tag.setValue(5);
            tag.setValue(7);
            tag.setValue(9);
            Assert.Equal(9, tag.DbValue);
            Assert.Equal(7, tag.DbLastValue);
            // Three calls give a count of three; the u suffix matches an unsigned count.
            Assert.Equal(3u, tag.NUpdateCount);
        }

        [Fact]
        public void Packet_KeepsTagsInOrder()
        {
            CPacket packet = new CPacket();
            for (int n = 1; n <= 3; n++)
            {
                CTag tag = new CTag();
                tag.NID = n;
                tag.setValue(n * 1.5);
                packet.m_arTagList.Add(tag);
            }
            Assert.Equal(new[] { 1, 2, 3 }, packet.m_arTagList.ConvertAll(t => t.NID));
            Assert.Equal(new[] { 1.5, 3.0, 4.5 }, packet.m_arTagList.ConvertAll(t => t.DbValue));
        }
    }
}
