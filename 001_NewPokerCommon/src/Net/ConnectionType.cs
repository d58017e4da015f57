/*
 * Request method choices, GET and POST, with fixed numeric values 0 and 1.
 */
namespace New.PokerCommon.Net
{
    public enum ConnectionType
    {
        GET = 0,
        POST = 1,
    }
}
