/*
 * Contract that handles a net message and registers a message queue and a socket-exception queue.
 */
using System.Collections;
namespace New.PokerCommon.Net
{
    public interface IVirtualServer
    {
        void HandleNetMsg(int bMsgType, byte[] pMsg, int iLen);


        void RegisterQueueData(Queue m_queMsg, Queue m_queSocketExp);
    }

}
