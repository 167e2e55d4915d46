namespace ZaltaLia
{
    /// <summary>
    /// The authenticator's address and the optional proxy, as read from the settings.
    /// </summary>
    public class AuthenticationData
    {
        public string AuthenticatorBaseAddress { get; set; }
        public string ProxyAddress { get; set; }
        public string ProxyUserName { get; set; }
        public string ProxyPassword { get; set; }
    }
}
