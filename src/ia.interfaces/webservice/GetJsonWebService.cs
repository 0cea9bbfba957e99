/*
 * Authenticated JSON service preset to the GET method; everything else comes from
 * AuthJsonWebService.
 */
namespace ia.interfaces.webservice
{
    public class GetJsonWebService : AuthJsonWebService
    {
        public GetJsonWebService(string host, TokenInfo tokenInfo)
            : base(host, tokenInfo)
        {
            Method = HttpMethodEnum.Get;
        }
    }
}
