/*
 * Byte-array encryption and decryption contract, plus boolean queries IsEnc and IsDec.
 */
using New.PokerCommon.Net;

namespace New.PokerCommon.Net.Interface
{
    /// <summary>
    /// 加解密的接口主控对象
    /// </summary>
    public interface IAesDec
    {
        byte[] Encrypt(byte[] data);

        byte[] Decrypt(byte[] data);

        bool IsEnc();

        bool IsDec();
    }
}
