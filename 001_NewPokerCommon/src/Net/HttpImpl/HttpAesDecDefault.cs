/*
 * Implements IAesDec as a pass-through: Encrypt and Decrypt hand back the very array they receive,
 * IsDec reports false and IsEnc reports true.
 */
using System;
using System.Net.Sockets;
using New.PokerCommon.Net.Interface;
using New.PokerUtil;

namespace New.PokerCommon.Net.HttpImpl
{
    public class HttpAesDecDefault : IAesDec
    {
        public static String[] m_strTable = {"0", "1", "2", "3", "4", "5", "6", "7", "8", "9", "A", "B", "C", "D", "E", "F"};
        private byte[] m_byteMD5Key;
        int m_iGameId = 0 ;
        private String m_strCode = "YOUR_KEY_16_BYTE";

        /// <summary>
        /// Stores the game id and copies m_strCode into m_byteMD5Key one byte per char, with each
        /// char cast down to its low 8 bits.
        /// </summary>
        public HttpAesDecDefault(int iGameID)
        {
            m_iGameId = iGameID ;
            this.m_byteMD5Key = new byte[m_strCode.Length];
            for(int i = 0; i < m_strCode.Length;i++)
            {
                m_byteMD5Key[i] = (byte)m_strCode[i];
            }
        }
        /// <summary>
        /// Nothing is transformed, so the caller gets its own array reference back and any change
        /// to the result also changes the input.
        /// </summary>
        public byte[] Encrypt(byte[] data)
        {
            return data ;
        }

        public byte[] Decrypt(byte[] data)
        {
            return data ;
        }

        public bool IsDec()
        {
            return false;
        }

        public bool IsEnc()
        {
            return true;
        }
    }
}
