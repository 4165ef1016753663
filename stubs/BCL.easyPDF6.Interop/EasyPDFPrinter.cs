// Stand-in for the easyPDF 6 printer driver's COM interop (printer part). The driver is a
// Windows printer program that is not here: this only declares what DocumentUtilities calls.
namespace BCL.easyPDF6.Interop.EasyPDFPrinter
{
    public enum prnConversionResult
    {
        PRN_CR_SUCCESS,
        PRN_CR_CONVERSION,
        PRN_CR_CONVERSION_INIT,
        PRN_CR_CONVERSION_PRINT,
        PRN_CR_NO_FILE_ASSOCIATION
    }

    public interface PrintJob
    {
        int InitializationTimeout { get; set; }
        int PageConversionTimeout { get; set; }
        int FileConversionTimeout { get; set; }
        string ConversionResultMessage { get; }
        prnConversionResult ConversionResult { get; }
        string PrinterResultMessage { get; }
        void PrintOut(string inputFileName, string outputFileName);
        byte[] PrintOut2(string inputFileName);
        byte[] PrintOut3(byte[] inputFileBytes, string fileExtension);
    }

    public interface IEExtendedPrintJob : PrintJob
    {
    }

    public interface Printer
    {
        PrintJob PrintJob { get; }
        IEExtendedPrintJob IEExtendedPrintJob { get; }
    }
}
