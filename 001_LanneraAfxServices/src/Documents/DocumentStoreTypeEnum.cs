/*
 * Document storage backends, explicitly numbered from one.
 */
namespace Lannera.Afx.Services.Documents
{
    public enum DocumentStoreTypeEnum
    {
        SharePoint2010 = 1,
        SQL = 2
    }
}
