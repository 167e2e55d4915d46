namespace ZaltaLia
{
    /// <summary>
    /// Texts shown to the user.
    /// </summary>
    public static class Messages
    {
        public const string FAILED_TO_GET_AUTHENTICATION_RESPONSE = "Failed to get the authentication response from the NorraTor server.";
    }
}
