// Stand-in for the easyPDF 6 printer driver's COM interop (loader part). The driver is a
// Windows printer program that is not here: this only declares what DocumentUtilities calls.
namespace BCL.easyPDF6.Interop.EasyPDFLoader
{
    public interface Loader
    {
        object LoadObject(string progID);
    }
}
