/*
 * Declares the server contract: callers choose a mobile or social server type and a social
 * network, then send queries.
 */
using System;

namespace TALTETRA
{
    public enum ServerType
    {
        SERVER_TYPE_MOBILE,
        SERVER_TYPE_SOCIAL
    }

    public enum SocialType
    {
        FB,
        VK,
        OK
    }

    public interface IServer
    {
        ServerType GetServerType();
        void SetServerType(ServerType type);

        SocialType GetSocialType();
        void SetSocialType(SocialType type);

        /// <summary>
        /// The outcome arrives through the callback as a response status and a string, not as a
        /// return value.
        /// </summary>
        void SendRequest(Query query, Action<Request.ResponseStatus, string> callback);
    }
}
