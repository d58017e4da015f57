/*
 * Returns, through out parameters, a server address and its AddressFamily from an IP and ports
 * string.
 */
using System.Net.Sockets;

namespace New.PokerCommon.Net.Interface
{
    public interface IGetIpType
    {
        void GetIPType(string serverIp, string serverPorts, out string newServerIp, out AddressFamily mIPType);
    }
}
