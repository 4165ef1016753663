/*
 * Gives data source settings consecutive zero-based numbers, covering command, connection,
 * request, response, caching and authentication fields.
 */
namespace Lannera.Afx.Services.Integration
{
    public enum DataSourceField
    {
        DataSourceID = 0,
        DataSourceName = 1,
        CommandType = 2,
        ConnectionString = 3,
        ConnectionType = 4,
        RequestQuery = 5,
        RequestHeaders = 6,
        ResponseXsl = 7,
        EntitySchema = 8,
        IsCacheEnabled = 9,
        CacheMinutes = 10,
        AuthType = 11,
        AuthDomain = 12,
        AuthUser = 13,
        AuthPassword = 14
    }
}
