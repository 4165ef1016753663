/*
 * Integration authentication modes stored as short, numbered from one.
 */
namespace Lannera.Afx.Services.Integration
{
    public enum AuthTypeEnum : short
    {
        Anonymous = 1,
        NetworkCredential = 2
    }
}
