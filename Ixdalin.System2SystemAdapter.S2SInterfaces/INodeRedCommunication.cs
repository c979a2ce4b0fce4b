/*
 * Declares a request contract with Initialize and Shutdown plus get, post and delete calls that
 * take an auth token type, an access token, a method and a version, and return a string.
 */
namespace Ixdalin.System2SystemAdapter.S2SInterfaces
{
    public interface INodeRedCommunication
    {
        // return value: successful?
        bool Initialize();

        void Shutdown();

        string GetData(string authTokenType, string authAccessToken, string method, string version);

        string PostData(string authTokenType, string authAccessToken, string method, string data,
                        string mediaType, string version);

        string DeleteData(string authTokenType, string authAccessToken, string method, string version);
    }
}
