/*
 * Integration command kinds, covering SQL and HTTP verbs, stored as short.
 */
namespace Lannera.Afx.Services.Integration
{
    public enum CommandTypeEnum : short
    {
        Text = 1,
        StoredProcedure = 2,
        Get = 3,
        Post = 4,
        StoredProcedureExec = 5
    }
}
