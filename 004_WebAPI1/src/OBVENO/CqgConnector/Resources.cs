namespace OBVENO.CqgConnector
{
    /// <summary>Log and error texts of the connector.</summary>
    internal static class Resources
    {
        public const string Title = "CQG";
        public const string ConnectionTo = "Connecting to {0}...";
        public const string ConnectionSucceeded = "Connection succeeded.";
        public const string ClosedByRemote = "Connection closed by the remote side.";
        public const string Disconnecting = "Disconnecting...";
        public const string Disconnecting_reason = "Logged off: {0} {1}";
        public const string Error = "Error: {0}";
        public const string SerializationError = "Serialization error: {0}";
        public const string DeserializationError = "Deserialization error: {0}";
        public const string LogonResult = "Logon result: {0}";
        public const string LogonResultText = "Logon result: {0} {1}";
        public const string LogonRedirect = "Logon result: {0} {1}, redirected to {2}";
        public const string LogonError = "Logon redirected to ";
        public const string DemoRegistrationDesc = "Logon failed: {0} {1}";
        public const string SuccessRegistration = "Subscribed to {0}, level {1}";
        public const string RegitrationSecurityFailed = "Subscription to {0} failed: {1} {2}";
        public const string RegistrationSecurityFailed = "Subscription failed: {0} {1}";
        public const string SubscriptionStatus = "Trade subscription {0}: {1}";
        public const string SubscriptionStatusDesc = "Trade subscription {0}: {1} {2}";
    }

    internal static class Constants
    {
        /// <summary>Joins a security's code and exchange into its id.</summary>
        public const string TitleSeparator = ".";
    }
}
