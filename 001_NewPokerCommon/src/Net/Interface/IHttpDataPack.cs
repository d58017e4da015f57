/*
 * Converts between bytes and strings: Pack yields a string, unPack yields bytes.
 */
namespace New.PokerCommon.Net.Interface
{
    public interface IHttpDataPack
    {
        string Pack(byte[] bytes);

        byte[] unPack(string data);

    }
}
