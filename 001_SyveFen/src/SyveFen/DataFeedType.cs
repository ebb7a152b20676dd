/*
 * Small enums for feed source, connection result, instrument region and account kind; each counts
 * up from zero.
 */
namespace SyveFen
{
    public enum DataFeedType
    {
        ClientDataFeed, OurFeedFromServer, Both
    }

    public enum ConnectionResult
    {
        Connected, LoginFailed, ProgramIsOutdated, Disconnected, DublicatedDemo, SecondConnection, Kicked
    }

    public enum InstrumentType
    {
        Russia, America
    }

    public enum AccountType
    {
        Live, Demo
    }
}
