/*
 * Contract for a receipt and label printer: set it up and close it, choose mode, paper type and
 * width, print text, bitmaps and XML label layouts, feed paper, and read result codes and error
 * text.
 */
using POS.Devices;

namespace Ixnenor.NORMELOR.MilaTor
{
    public interface BizOposPrinterInterface
    {
        void Initialize();
        void Close();
        void SetLog(bool bEnable);
        void SetLearningMode();
        void SetPrinterMode(int mode);
        void SetPaperType(int paperType);
        void SetPaperWidth(int width);
        void PrintTicketBitmap(string Filepath, int width, int alignment);
        void PrintText(string PrintTxt);

        void PrintText(string PrintTxt, int fontSize);
        void PrePrintText(string text, int fontSize);
        void BeginPrint();
        void SetLabelPrintBLDXml(string xmlFile);
        void PrintLabelBitmap(string bmpFileName);
        void PrinterFeed();
        int GetLastResult();
        string ErrorString();
        int GetResultCode();
    }
}
