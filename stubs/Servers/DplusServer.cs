// Stand-in for the Dplus HTTP DNS service: /d?dn=<hex of DES-ECB-PKCS7(key, host)>&id=... is answered
// with the hex of the encrypted "ip;ip" list of the host's IPv4 addresses, resolved for real.
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;

namespace Stubs.Servers
{
    public static class DplusServer
    {
        public static HttpGameServer Start(string key)
        {
            return new HttpGameServer(pathAndQuery =>
            {
                string strQuery = pathAndQuery.Substring(pathAndQuery.IndexOf('?') + 1);
                // Only dn is read and the id parameter is ignored, so the key given to Start
                // serves every request, whereas the real service picks the account's key by id.
                string strHex = strQuery.Split('&').First(p => p.StartsWith("dn=")).Substring(3);
                string strHost = Encoding.UTF8.GetString(Crypt(key, Hex(strHex), false));
                string strIps = string.Join(";", Dns.GetHostAddresses(strHost)
                    .Where(ip => ip.AddressFamily == AddressFamily.InterNetwork).Select(ip => ip.ToString()));
                byte[] answer = Crypt(key, Encoding.UTF8.GetBytes(strIps), true);
                return Tuple.Create(200, string.Concat(answer.Select(b => b.ToString("x2"))));
            });
        }

        private static byte[] Hex(string strHex)
        {
            return Enumerable.Range(0, strHex.Length / 2).Select(i => Convert.ToByte(strHex.Substring(i * 2, 2), 16)).ToArray();
        }

        private static byte[] Crypt(string key, byte[] data, bool bEncrypt)
        {
            using (DES des = DES.Create())
            {
                des.Mode = CipherMode.ECB;
                des.Padding = PaddingMode.PKCS7;
                des.Key = Encoding.UTF8.GetBytes(key);
                ICryptoTransform transform = bEncrypt ? des.CreateEncryptor() : des.CreateDecryptor();
                return transform.TransformFinalBlock(data, 0, data.Length);
            }
        }
    }
}
