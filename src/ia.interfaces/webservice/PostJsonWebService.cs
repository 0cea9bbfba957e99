/*
 * Authenticated JSON service preset to POST, which JsonWebService also sets by default.
 */
namespace ia.interfaces.webservice
{
    public class PostJsonWebService : AuthJsonWebService
    {
        public PostJsonWebService(string host, TokenInfo tokenInfo)
            : base(host, tokenInfo)
        {
            Method = HttpMethodEnum.Post;
        }
    }
}
