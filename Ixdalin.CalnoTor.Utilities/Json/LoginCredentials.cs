/*
 * Carries a name and password pair; the empty constructor leaves both null for a deserializer or a
 * caller that sets them later.
 */
namespace Ixdalin.CalnoTor.Utilities.Json
{
    public class LoginCredentials
    {
        public LoginCredentials()
        { }

        public LoginCredentials(string name, string password)
        {
            this.name = name;
            this.password = password;
        }

        public string? name { get; set; }

        public string? password { get; set; }
    }
}
