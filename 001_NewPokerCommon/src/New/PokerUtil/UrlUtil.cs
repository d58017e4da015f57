/*
 * Splits a URL into host, port and path by plain string search.
 */
namespace New.PokerUtil
{
    public class UrlUtil
    {
        /// <summary>
        /// 拆分URL：没有端口时为80，没有路径时为"/"
        /// </summary>
        public static void ParseUrl(string url, out string host, out int port, out string pathAndQuery)
        {
            string strRest = url;
            int iScheme = strRest.IndexOf("://");
            if (iScheme >= 0)
            {
                strRest = strRest.Substring(iScheme + 3);
            }

            int iPath = strRest.IndexOf('/');
            string strHostPort = iPath < 0 ? strRest : strRest.Substring(0, iPath);
            pathAndQuery = iPath < 0 ? "/" : strRest.Substring(iPath);

            int iColon = strHostPort.IndexOf(':');
            host = iColon < 0 ? strHostPort : strHostPort.Substring(0, iColon);
            port = iColon < 0 ? 80 : int.Parse(strHostPort.Substring(iColon + 1));
        }
    }
}
