/*
 * Scans a barcode with the ZXing mobile scanner, accepting QR and Code 128 formats, and returns
 * the decoded text. ScanQRCodeAsync builds the options and passes them to Scan. Scan turns both a
 * null scan result and any thrown exception into a null string, so callers only need to check for
 * null.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Content;
using NorsaLix.BaseKit.Services;
using ZXing;
using ZXing.Mobile;

namespace NorsaLix.BaseKit.Droid.Services
{
    public class CodeScannerServiceAndroidImpl : ICodeScannerService
    {
        private Context _context;

        public CodeScannerServiceAndroidImpl(Context context)
        {
            _context = context;
        }

        //Scan With XING
        public async Task<string> ScanQRCodeAsync()
        {
            MobileBarcodeScanningOptions scanner = new MobileBarcodeScanningOptions();
            // Code 128 barcodes are accepted here alongside QR codes, despite the method name.
            scanner.PossibleFormats = new List<BarcodeFormat>
            {
                BarcodeFormat.QR_CODE,
                BarcodeFormat.CODE_128
            };
            var info = await Scan(scanner);
            return info;
        }

        private async Task<string> Scan(MobileBarcodeScanningOptions options)
        {
            var scanner = new MobileBarcodeScanner();

            try
            {
                Result scanResult = await scanner.Scan(options);

                // A null result means nothing was read, for example when the scan screen is
                // closed, and it is reported as null rather than as an error.
                if (scanResult != null)
                {
                    return scanResult.Text;
                }
                else
                    return null;
            }
            catch
            {
                return null;
            }
        }
        
    }
}
