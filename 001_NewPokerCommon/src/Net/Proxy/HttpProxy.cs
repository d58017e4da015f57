/*
 * Performs the HTTP CONNECT handshake with a proxy. SetConnectInfo stores the target and
 * SendConnectInfo returns the request bytes. JudgeConnectInfoSuccess checks the proxy's answer and
 * remembers success, which GetConnectStatus then reports. SetConnectInfo has to run first, since
 * SendConnectInfo resolves the stored host.
 */
using System;
using System.Linq;
using System.Text;
using New.PokerCommon.Net.Interface;
using UnityEngine;
using System.Net;

namespace New.PokerCommon.Net.Proxy
{
    public class HttpProxy : IProxy
    {
        private string aimIp;
        private int aimPort;
        private bool m_bSuccess = false;
        #region IProxy 成员

        public void SetConnectInfo(string ip, int iPort)
        {
            aimIp = ip;
            aimPort = iPort;
        }

        public byte[] SendConnectInfo()
        {
            IPAddress[] ip = Dns.GetHostAddresses(aimIp);
            // The first DNS result replaces the stored host, so the request names a numeric
            // address rather than a host name.
            aimIp = ip[0].ToString();

            string aimResult = "CONNECT "+aimIp +":"+ aimPort.ToString()+ " HTTP/1.1\r\n\r\n";


            Debug.Log("aimResult:"+aimResult);
            return Encoding.UTF8.GetBytes(aimResult);
        }

        public int JudgeConnectInfoSuccess(byte[] data)
        {
            string receiveStr = Encoding.UTF8.GetString(data);

            Debug.Log("receiveStr:"+receiveStr);

            // Returns 2 once a success has already been seen and 1 for the first reply whose
            // status line is HTTP/1.0 or 1.1 with code 200; otherwise 0. The pattern is anchored
            // at the start of the data, so the status line must come first.
            if (m_bSuccess)
            {
                return 2;
            }
            else if(System.Text.RegularExpressions.Regex.IsMatch(receiveStr, @"^HTTP/1\.[01] 200\b"))
            {
                m_bSuccess =true;
                return 1;
            }
            else
            {
                return 0;
            }
        }

        public int GetConnectStatus()
        {
            if (m_bSuccess)
            {
                return 2;
            }
            else
            {
                return 0;
            }
        }

        #endregion
    }
}
