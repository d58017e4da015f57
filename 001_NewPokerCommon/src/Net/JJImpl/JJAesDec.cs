/*
 * Pass-through IAesDec: Encrypt and Decrypt return the input array unchanged, and both IsEnc and
 * IsDec report true.
 */
using New.PokerCommon.Net.Interface;

namespace New.PokerCommon.Net.JJImpl
{
    public class JJAesDec : IAesDec
    {
        public byte[] Encrypt(byte[] data)
        {
            return data;
        }

        public byte[] Decrypt(byte[] data)
        {
            return data;
        }

        public bool IsEnc()
        {
            return true;
        }

        public bool IsDec()
        {
            return true;
        }
    }
}
