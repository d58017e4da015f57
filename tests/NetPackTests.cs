/*
 * Checks JJ framing and the XConvert layout. Messages stamped with their type are framed by
 * JJDataPack.Pack and pushed back in uneven chunks, and every packet must come out whole and in
 * order. A bad version byte must be refused, and XConvert must read records laid end to end.
 */
using System.Collections.Generic;
using System.Linq;
using New.PokerCommon.Model.Msg;
using New.PokerCommon.Net.JJImpl;
using New.PokerUtil;
using Xunit;

namespace NewPoker.Tests
{
    public class NetPackTests
    {
        /// <summary>
        /// Pushes each chunk, then calls GetData until it returns null, so every complete packet is
        /// drained before the next chunk; -1 from PushData means the data was refused.
        /// </summary>
        private static List<byte[]> Feed(JJDataPack pack, params byte[][] chunks)
        {
            List<byte[]> packets = new List<byte[]>();
            foreach (byte[] chunk in chunks)
            {
                Assert.NotEqual(-1, pack.PushData(chunk, chunk.Length));
                for (byte[] data = pack.GetData(); data != null; data = pack.GetData()) packets.Add(data);
            }
            return packets;
        }

        [Fact]
        public void UnevenChunksGiveBackTheSamePackets()
        {
            byte[] first = Wire.Stamp(new JJAuthenReqDef { iUserID = 7, szUserToken = "tok" }, (int)CommandMsgType.MSG_CS_CONNECT_AUTHENTICATION_REQ);
            byte[] second = Wire.Stamp(new JJCenterServerResDef { iNum = 2 }, (int)CommandMsgType.MSG_SC_SEVERNUM_RE);
            byte[] third = Wire.Stamp(new JJCommonClientResDef { iResult = 3, strErrorMsg = "bye" }, (int)CommandMsgType.MSG_C_KICK_OUT_SERVER);
            JJDataPack framer = new JJDataPack();
            byte[] stream = new[] { first, second, third, first }.SelectMany(p => framer.Pack(p, true)).ToArray();
            // The first two frames plus 10 bytes of the third; with framed lengths of 30, 20 and
            // 40, iCut1 is 60.
            int iCut1 = framer.Pack(first, true).Length + framer.Pack(second, true).Length + 10;
            // The second chunk ends 2 bytes into the fourth frame: 60 + 40 - 10 + 2 = 92, while
            // the third frame ends at 90.
            int iCut2 = iCut1 + framer.Pack(third, true).Length - 10 + 2;

            // two packets and part of the third; the rest of the third and half a header; the rest
            List<byte[]> packets = Feed(new JJDataPack(), stream.Take(iCut1).ToArray(),
                stream.Skip(iCut1).Take(iCut2 - iCut1).ToArray(), stream.Skip(iCut2).ToArray());

            // Packets come back exactly as stamped, with the framing removed.
            Assert.Equal(new[] { first, second, third, first }, packets);
            JJLogicDataPack logic = new JJLogicDataPack();
            Assert.Equal((int)CommandMsgType.MSG_SC_SEVERNUM_RE, logic.UnPack(packets[1]));
            Assert.Equal("bye", XConvert.ToObject<JJCommonClientResDef>(packets[2]).strErrorMsg);
        }

        [Fact]
        public void BadVersionByteIsRefused()
        {
            byte[] frame = new JJDataPack().Pack(Wire.Stamp(new JJCenterServerResDef(), 11), true);
            // Changing only the first byte is enough for PushData to refuse the whole frame.
            frame[0] = 0x04;
            Assert.Equal(-1, new JJDataPack().PushData(frame, frame.Length));
        }

        [Fact]
        public void XConvertReadsRecordsOneAfterAnother()
        {
            byte[] data = XConvert.ToByte(new UserPropInfoResDef { iNum = 2 })
                .Concat(XConvert.ToByte(new PropInfoDef(5, 6, 7, 8))).Concat(XConvert.ToByte(new PropInfoDef(9, 1, 0, 0))).ToArray();
            int iOffset = 0;
            Assert.Equal(2u, XConvert.ToObject<UserPropInfoResDef>(data, ref iOffset).iNum);
            Assert.Equal(6, XConvert.ToObject<PropInfoDef>(data, ref iOffset).iPropNum);
            Assert.Equal(9, XConvert.ToObject<PropInfoDef>(data, ref iOffset).iPropID);
            // Each read moves iOffset past its record; ending at data.Length shows there is no
            // padding between records.
            Assert.Equal(data.Length, iOffset);
        }
    }
}
