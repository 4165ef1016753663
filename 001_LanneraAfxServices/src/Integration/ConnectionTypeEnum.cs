/*
 * Integration connection providers, including a web option, stored as short.
 */
namespace Lannera.Afx.Services.Integration
{
    public enum ConnectionTypeEnum : short
    {
        SqlServer = 1,
        OleDb = 2,
        Odbc = 3,
        Oracle = 4,
        Web = 5
    }
}
