/*
 * Declares a session-requiring WCF contract whose single two-way call returns a string for a
 * username and password.
 */
using System.ServiceModel;

namespace Viper
{
    [ServiceContract(SessionMode = SessionMode.Required)]
    public interface IServer
    {
        /// <summary>
        /// The caller waits for this string reply.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        string FetchUrl(string username, string password);
    }
}
