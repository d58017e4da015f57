/*
 * Encodes bytes as text, two table entries per byte with the high four bits first, and decodes
 * such text back.
 */
using System;
using System.Text;
using New.PokerCommon.Net.Interface;

namespace New.PokerCommon.Net.HttpImpl
{
    /// <summary>
    /// 默认的HTTP数据打包：字节写成HttpAesDecDefault.m_strTable的十六进制文本
    /// </summary>
    public class HttpDataPackDefault : IHttpDataPack
    {
        public string Pack(byte[] bytes)
        {
            StringBuilder builder = new StringBuilder(bytes.Length * 2);
            foreach (byte b in bytes)
            {
                // For byte 0x5A, b >> 4 selects entry 5 and b & 0x0F selects entry 10.
                builder.Append(HttpAesDecDefault.m_strTable[b >> 4]);
                builder.Append(HttpAesDecDefault.m_strTable[b & 0x0F]);
            }
            return builder.ToString();
        }

        /// <summary>
        /// 不是这种十六进制文本时返回空数组
        /// </summary>
        public byte[] unPack(string data)
        {
            // A null string throws here; an empty string passes and gives an empty array, the same
            // result as invalid input.
            if (data.Length % 2 != 0)
            {
                return new byte[0];
            }
            byte[] bytes = new byte[data.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                int iHigh = Array.IndexOf(HttpAesDecDefault.m_strTable, data.Substring(i * 2, 1));
                int iLow = Array.IndexOf(HttpAesDecDefault.m_strTable, data.Substring(i * 2 + 1, 1));
                if (iHigh < 0 || iLow < 0)
                {
                    return new byte[0];
                }
                // Entries 5 and 10 rebuild (5 << 4) | 10 = 0x5A, the byte from the example above.
                bytes[i] = (byte)((iHigh << 4) | iLow);
            }
            return bytes;
        }
    }
}
