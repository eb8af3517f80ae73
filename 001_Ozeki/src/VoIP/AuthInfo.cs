/*
 * Holds a username and password pair, set once in the constructor and then read-only.
 */
namespace Ozeki.VoIP
{
    public class AuthInfo
    {
        public string Username { get; private set; }
        public string Password { get; private set; }

        public AuthInfo(string username, string password)
        {
            this.Username = username;
            this.Password = password;
        }
    }
}
