/*
 * Pack takes an encryption flag; PushData accepts bytes with a length; GetData returns bytes.
 */
namespace New.PokerCommon.Net.Interface
{
    public interface IDataPack
    {
        byte[] Pack(byte[] data, bool bEncrypt);

        int PushData(byte[] data, int iLen);

        byte[] GetData();
    }
}
