/*
 * Drives the client side of a SOCKS4, SOCKS5 or HTTP CONNECT proxy handshake as a state machine.
 * Initialize fixes the proxy type, target, port and optional credentials and resets the step. Each
 * MakePacket call then either writes the next request into the shared m_szProxyBuff (exposed by
 * GetPacketBuff) and returns its length, or takes the proxy's reply text, gathers it at m_lBuffPos
 * and checks it. Other results: 0 reply passed, -1 bad reply, -2 empty input, -3 need more bytes,
 * -4 authentication refused, -5 request refused, -6 no host name for HTTP.
 */
using System;
using System.Net;
using System.Net.Sockets;
using UnityEngine;

namespace New.PokerCommon.Net.Proxy {
	public class SocketProxy {
		
		private enum ProxyType {
			PROXY_SOCKS4,
			PROXY_SOCKS5,
			PROXY_HTTP
		} ;
	
	    private ProxyType m_lProxyType;
		/// <summary>
		/// Handshake step. 0 means the first request is still to be built, and each reply that
		/// passes moves it on; for SOCKS5 a no-authentication answer adds 2 so that the credentials
		/// step is skipped.
		/// </summary>
		private long m_lProxyState;
		private long m_lAuthUserLen;
		private long m_lAuthPwdLen;
		private long m_lDestHostLen;
		private string m_szAuthUser;
		private string m_szAuthPwd;
		private string m_szDestHost;
		/// <summary>
		/// Count of reply bytes gathered for the current step. It grows by the full lLength of each
		/// call and is reset to 0 once a reply passes.
		/// </summary>
		private long m_lBuffPos;
		private bool m_bProxyConnect;
		/// <summary>
		/// Target IPv4 address. The host-name Initialize sets it to -1, and a non-zero
		/// m_lDestHostLen makes every packet use the name instead.
		/// </summary>
		private long m_ulDestAddress;
		private ushort m_nDestPort;
		private byte[] m_szProxyBuff = new byte[2048];



		/// <summary>
		/// Address-based setup: m_lDestHostLen stays 0, so the SOCKS packets carry m_ulDestAddress,
		/// while an HTTP proxy answers this setup with -6. Each credential field is set only when
		/// its argument is non-empty.
		/// </summary>
		void Initialize(ProxyType lType, bool bProxyConnect, long ulDestAddress, ushort nDestPort, string lpszAuthUser, string lpszAuthPwd) {
			m_lProxyType = lType;
			m_ulDestAddress = ulDestAddress;
			m_nDestPort = nDestPort;
			m_bProxyConnect = bProxyConnect;
			m_lProxyState = 0;
			m_lBuffPos = 0;
			m_lAuthUserLen = m_lAuthPwdLen = m_lDestHostLen = 0;

			if (lpszAuthUser != null && lpszAuthUser.Length > 0) {
				m_lAuthUserLen = lpszAuthUser.Length;
				m_szAuthUser = lpszAuthUser;
			}
			if (lpszAuthPwd != null && lpszAuthPwd.Length > 0) {
				m_lAuthPwdLen = lpszAuthPwd.Length;
				m_szAuthPwd = lpszAuthPwd;
			}
		}

		void Initialize(ProxyType lType, bool bProxyConnect, string lpszDestHost, ushort nDestPort, string lpszAuthUser, string lpszAuthPwd) {
			m_lProxyType = lType;
			m_ulDestAddress = -1;
			m_nDestPort = nDestPort;
			m_bProxyConnect = bProxyConnect;
			m_lProxyState = 0;
			m_lBuffPos = 0;
			m_lAuthUserLen = m_lAuthPwdLen = m_lDestHostLen = 0;

			if (lpszAuthUser != null && lpszAuthUser.Length > 0) {
				m_lAuthUserLen = lpszAuthUser.Length;
				m_szAuthUser = lpszAuthUser;
			}
			if (lpszAuthPwd != null && lpszAuthPwd.Length > 0) {
				m_lAuthPwdLen = lpszAuthPwd.Length;
				m_szAuthPwd = lpszAuthPwd;
			}
			if (lpszDestHost != null && lpszDestHost.Length > 0) {
				m_lDestHostLen = lpszDestHost.Length;
				m_szDestHost = lpszDestHost;
			}
		}

		private byte[] GetPacketBuff() {
			return m_szProxyBuff;
		}

		private long MakePacket(string lpszReturnBuf, long lLength) {
			long lRet = 0;
            byte[] byBuf ;
			if (ProxyType.PROXY_SOCKS5 == m_lProxyType) {
				// SOCKS5 greeting: version 5, then the method count and method list. With a user
				// name it offers 0x02 (user/password) and 0x00 (none) in 4 bytes; otherwise it
				// offers only 0x00 in 3 bytes.
				if (m_lProxyState == 0) {
					bool bAuth = !string.IsNullOrEmpty(m_szAuthUser);
					m_szProxyBuff[0] = 0x05;
					m_szProxyBuff[1] = (byte) (bAuth ? 0x02 : 0x01);
					m_szProxyBuff[2] = (byte) (bAuth ? 0x02 : 0x00);
					m_szProxyBuff[3] = 0x00;
					lRet = bAuth ? 0x04 : 0x03;
					m_lProxyState++;
				} else {
					if (null == lpszReturnBuf || 0 >= lLength) {
						lRet = -2;
						return lRet;
					}
					if (1 == m_lProxyState) {
                        byBuf = System.Text.Encoding.UTF8.GetBytes( lpszReturnBuf);
                        // Only the first 2 - m_lBuffPos bytes are kept, since the method reply is
                        // exactly a version byte and the chosen method. m_lBuffPos still grows by
                        // all of lLength.
                        CopyData(m_szProxyBuff, byBuf, Math.Min(lLength, 2 - m_lBuffPos), m_lBuffPos);
						m_lBuffPos += lLength;
						if (2 > m_lBuffPos) {
							lRet = -3;
						} else if (0xff == m_szProxyBuff[1]
								|| !(0x05 == m_szProxyBuff[0])) {
							lRet = -1;
						} else if (m_szProxyBuff[1] == 0x00) {
							// The server chose no authentication, so the request is built at once:
							// command 1 (CONNECT) when m_bProxyConnect is set, else 2 (BIND), and
							// address type 1 (IPv4) or 3 (domain). Example: host "abc" and port 80
							// give 4 + 1 + 3 + 2 = 10 bytes, with the port written as 00 50.
							m_szProxyBuff[0] = 0x05;
							m_szProxyBuff[1] = (byte) (m_bProxyConnect? 0x01: 0x02);
							m_szProxyBuff[2] = 0x00;
							m_szProxyBuff[3] = (byte) (0 == m_lDestHostLen ? 0x01 : 0x03);
							lRet = 4;
							if (0 == m_lDestHostLen) {
								// The address is written in host byte order through BitConverter,
								// while the port below is converted to network order.
								byBuf = BitConverter.GetBytes((UInt32)m_ulDestAddress);
								CopyData(m_szProxyBuff, byBuf, 4, lRet);
								lRet += 4;
							} else {
								m_szProxyBuff[lRet++] = (byte) m_lDestHostLen;
                                byBuf = System.Text.Encoding.UTF8.GetBytes(m_szDestHost);
                                CopyData(m_szProxyBuff, byBuf, m_lDestHostLen, lRet);
								lRet += m_lDestHostLen;
							}
							byBuf = BitConverter.GetBytes(IPAddress.HostToNetworkOrder((short) m_nDestPort));
							CopyData(m_szProxyBuff, byBuf, 2, lRet);
							lRet += 2;
							m_lBuffPos = 0;
							m_lProxyState += 2;
						} else if(2 == m_szProxyBuff[1]){
							// User/password sub-negotiation: the two leading spaces and the
							// separating space are placeholders, later overwritten with version
							// 0x01 and the two length bytes. Example: user "ab" and password "xyz"
							// build "  ab xyz", which becomes 01 02 'a' 'b' 03 'x' 'y' 'z', 3 + 2
							// + 3 = 8 bytes.
							String szVal = "  " + m_szAuthUser + " " + m_szAuthPwd;
							byBuf = System.Text.Encoding.UTF8.GetBytes(szVal);
							for (int iLoop = 0; iLoop < byBuf.Length; iLoop++) {
                                m_szProxyBuff[iLoop] = byBuf[iLoop];
                            }
							m_szProxyBuff[0] = 0x01;
							m_szProxyBuff[1] = (byte) m_lAuthUserLen;
							m_szProxyBuff[2 + m_lAuthUserLen] = (byte) m_lAuthPwdLen;
							lRet = 3 + m_lAuthUserLen + m_lAuthPwdLen;
							m_lBuffPos = 0;
							m_lProxyState++;
						} else {
							lRet = -1;
						}
					} else if (2 == m_lProxyState) {
                        byBuf = System.Text.Encoding.UTF8.GetBytes(lpszReturnBuf);
                        CopyData(m_szProxyBuff, byBuf, Math.Min(lLength, 2 - m_lBuffPos), m_lBuffPos);
						m_lBuffPos += lLength;
						if (2 > m_lBuffPos) {
							lRet = -3;
						} else if (0xff == m_szProxyBuff[1]
								|| !(0x01 == m_szProxyBuff[0])) {
							lRet = -1;
						} else {
							//判断认证是否通过
							if (0x00 != m_szProxyBuff[1]) {
								lRet = -4;
								return lRet;
							}
							m_szProxyBuff[0] = 0x05;
							m_szProxyBuff[1] = (byte) (m_bProxyConnect? 0x01: 0x02);
                            m_szProxyBuff[2] = 0x00;
							m_szProxyBuff[3] = (byte) (0 == m_lDestHostLen ? 0x01 : 0x03);
							lRet = 4;
							if (0 == m_lDestHostLen) {
								byBuf = BitConverter.GetBytes((Int32)m_ulDestAddress);
								CopyData(m_szProxyBuff, byBuf, 4, lRet);
								lRet += 4;
							}else {
							    m_szProxyBuff[lRet++] = (byte) m_lDestHostLen;
                                byBuf = System.Text.Encoding.UTF8.GetBytes(m_szDestHost);
                                CopyData(m_szProxyBuff, byBuf, m_lDestHostLen, lRet);
								lRet += m_lDestHostLen;
							}
							byBuf = BitConverter.GetBytes(IPAddress.HostToNetworkOrder((short) m_nDestPort));
							CopyData(m_szProxyBuff, byBuf, 2, lRet);
							lRet += 2;
							m_lBuffPos = 0;
							m_lProxyState++;
						}
					} else if (3 == m_lProxyState) {
						// Reply to the connect request: the first 10 bytes are checked (version,
						// reply code, reserved, address type, 4 address bytes, 2 port bytes). A
						// non-zero reply code gives -5; success returns 0 and the step stays at 3.
						byBuf = System.Text.Encoding.UTF8.GetBytes(
								lpszReturnBuf);
						CopyData(m_szProxyBuff, byBuf, Math.Min(lLength, 10 - m_lBuffPos),
								m_lBuffPos);
						m_lBuffPos += lLength;
						if (10 > m_lBuffPos) {
							lRet = -3;
						} else if (0xff == m_szProxyBuff[1]
								|| !(0x05 == m_szProxyBuff[0])) {
							lRet = -1;
						} else {
							if (0x00 != m_szProxyBuff[1]) {
								lRet = -5;
							} else {
								m_lBuffPos = 0;
							}
						}
					}

				}

			} else if (m_lProxyType == ProxyType.PROXY_SOCKS4) {
				// SOCKS4 request: version 4 and the command, the port in network order at bytes
				// 2-3, the IPv4 address at 4-7, and an empty user id ended by the zero at byte 8,
				// giving 9 bytes in all.
				if (m_lProxyState == 0) {
					lRet = 9;
					m_szProxyBuff[0] = 0x04;
					m_szProxyBuff[1] = (byte) (m_bProxyConnect? 0x01: 0x02);
					byBuf = BitConverter.GetBytes(IPAddress.HostToNetworkOrder((short) m_nDestPort));
					CopyData(m_szProxyBuff, byBuf, 2, 2);
					if (0 != m_lDestHostLen) {
						m_szProxyBuff[4] = 0;
						m_szProxyBuff[5] = 0;
						m_szProxyBuff[6] = 0;
						m_szProxyBuff[7] = 1;
						byBuf = System.Text.Encoding.UTF8.GetBytes(m_szDestHost);
						CopyData(m_szProxyBuff, byBuf, m_lDestHostLen, 9);
						m_szProxyBuff[9 + m_lDestHostLen] = 0;
						lRet += m_lDestHostLen + 1;
					} else {
						byBuf = BitConverter.GetBytes((UInt32)m_ulDestAddress);
                        CopyData(m_szProxyBuff, byBuf, 4,4);
					}
					m_szProxyBuff[8] = 0;
					m_lProxyState++;
				} else {
					if (null == lpszReturnBuf || 0 >= lLength) {
						lRet = -2;
						return lRet;
					}
					if (1 == m_lProxyState) {
                        byBuf = System.Text.Encoding.UTF8.GetBytes(lpszReturnBuf);
                        CopyData(m_szProxyBuff, byBuf, Math.Min(lLength, 8 - m_lBuffPos), m_lBuffPos);
						m_lBuffPos += lLength;
                        // The 8-byte reply must start with 0x00. Code 90 means granted and returns
                        // 0, code 92 gives -5, and any other code gives -1.
                        if (8 > m_lBuffPos)
                        {
                            lRet = -3;
                        }
                        else if (90 == m_szProxyBuff[1] && m_szProxyBuff[0] == 0x00)
                        {
							m_lBuffPos = 0;
						} else if (92 == m_szProxyBuff[1]) { // 无法建立客户机的
																// identd 程序
							lRet = -5;
						} else {
							lRet = -1;
						}
					}
				}
				
			} else if (ProxyType.PROXY_HTTP == m_lProxyType) {
				if (m_lProxyState == 0) {
					// HTTP CONNECT needs a host name; an address-only setup returns -6 and the
					// step stays at 0.
					if (0 == m_lDestHostLen) {
						lRet = -6;
					} else {
						String szReq = "";
						String szAuth = "";
						if (string.IsNullOrEmpty(m_szAuthUser) || m_szAuthUser[0] == '\0') {
							szReq = "CONNECT {0}:{1} HTTP/1.1\r\nHost: {2}:{3}\r\n\r\n";
                            szReq = string.Format(szReq, m_szDestHost, m_nDestPort, m_szDestHost, m_nDestPort);
							byBuf = System.Text.Encoding.UTF8.GetBytes(szReq);
                            CopyData(m_szProxyBuff, byBuf, byBuf.Length, 0);
							lRet = szReq.Length;
						} else {
							// With a user name, the request carries Basic credentials (base64 of
							// "user:pwd") in both an Authorization and a Proxy-Authorization
							// header, and the blank line that ends the headers follows them.
							szReq = "CONNECT {0}:{1} HTTP/1.1\r\nHost: {2}:{3}\r\n";
                            szReq = string.Format(szReq, m_szDestHost, m_nDestPort, m_szDestHost, m_nDestPort);
							byBuf = System.Text.Encoding.UTF8.GetBytes(szReq);
                            CopyData(m_szProxyBuff, byBuf, byBuf.Length, 0);
							lRet = byBuf.Length;
							byte[] szAuthBuf = new byte[513];
                            szReq = string.Format("{0}:{1}", m_szAuthUser, m_szAuthPwd);
							szAuthBuf = System.Text.Encoding.UTF8.GetBytes(szReq);
							String szVal =  Convert.ToBase64String(szAuthBuf);
							szAuth = "Authorization: Basic ";
							szAuth += szVal;
							szAuth += "\r\n";
							szAuth += "Proxy-Authorization: Basic ";
							szAuth += szVal;
							szAuth += "\r\n\r\n";
							byBuf = System.Text.Encoding.UTF8.GetBytes(szAuth);
							CopyData(m_szProxyBuff, byBuf, byBuf.Length, lRet);
							lRet += byBuf.Length; 
						}
						m_lProxyState++;
					}
				} else{
					// The reply must fit below the end of the buffer with one byte to spare,
					// because a zero is written just past the gathered text.
					if (null == lpszReturnBuf || 0 >= lLength ||
						!(lLength < (m_szProxyBuff.Length - m_lBuffPos))) {
						lRet = -2;
						return lRet;
					}
					if (1 == m_lProxyState) {
					    byBuf = System.Text.Encoding.UTF8.GetBytes(lpszReturnBuf);
                        CopyData(m_szProxyBuff, byBuf, lLength, m_lBuffPos);
						m_lBuffPos += lLength;
						m_szProxyBuff[m_lBuffPos] = 0;
						String szOut = System.Text.Encoding.UTF8.GetString(m_szProxyBuff, 0, (int) m_lBuffPos);
						// Returns -3 until the blank line that ends the response headers has
						// arrived. After that, the three characters after the first space are the
						// status code: 200 returns 0, 407 (proxy authentication required) returns
						// -4, and anything else returns -1.
						if (szOut.IndexOf("\r\n\r\n") == -1) {
							lRet = -3;
						} else {
							int nPos = szOut.IndexOf(" ");
							if (nPos == -1) {
								lRet = -1;
							} else {
								if (szOut.Substring(nPos + 1, 3) == "200") {
								} else if (szOut.Substring(nPos + 1, 3) == "407") {
									lRet = -4;
								} else {
									lRet = -1;
								}
							}
						}
					}
				}
			}
			return lRet;			
		}	

		/// <summary>
		/// Copies copyLen bytes from the start of resBuff into m_szProxyBuff at iStartCopyIndex;
		/// every caller passes m_szProxyBuff as desBuff.
		/// </summary>
		void CopyData(byte[] desBuff,byte[] resBuff,long copyLen,long iStartCopyIndex)
		{
			for(int i=0;i<copyLen;++i)
				 m_szProxyBuff[iStartCopyIndex+i] = resBuff[i];	
		}
	}
}
