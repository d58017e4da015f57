/*
 * Proxy contract that takes a target ip and port, builds connect-request bytes, checks reply bytes
 * and reports a status.
 */
namespace New.PokerCommon.Net.Interface
{
    public interface IProxy
    {
        void SetConnectInfo(string ip, int iPort);

        // 发送连接请求
        byte[] SendConnectInfo();

        int JudgeConnectInfoSuccess(byte[] data);

        int GetConnectStatus();

    }
}
