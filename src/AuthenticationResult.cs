namespace DataManager
{
    /// <summary>
    /// The user name and password given in the sign-in dialog.
    /// </summary>
    public class AuthenticationResult
    {
        private readonly string username;
        private readonly string password;

        public AuthenticationResult(string username, string password)
        {
            this.username = username;
            this.password = password;
        }

        public string getUsername()
        {
            return username;
        }

        public string getPassword()
        {
            return password;
        }
    }
}
