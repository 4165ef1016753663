/*
 * How a document location authenticates: anonymously or with network credentials.
 */
namespace Lannera.Afx.Services.Documents
{
    public enum LocationAuthTypeEnum
    {
        Anonymous = 1,
        NetworkCredential = 2
    }
}
