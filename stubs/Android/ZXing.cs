// Stand-in for ZXing.Net.Mobile's camera scanner: no camera behind it. The scan answers the text
// the camera stand-in holds; null, a cancelled scan, unless a test sets it.
using System.Threading.Tasks;
using Android.Content;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanningOptions
    {
        public static MobileBarcodeScanningOptions Default => new MobileBarcodeScanningOptions();
    }

    public class MobileBarcodeScanner
    {
        /// <summary>What the camera sees: the barcode's text, or null when the user cancels.</summary>
        public static string CameraText { get; set; }

        public Task<Result> Scan(Context context, MobileBarcodeScanningOptions options) =>
            Task.FromResult(CameraText == null ? null : new Result(CameraText, null, null, BarcodeFormat.QR_CODE));
    }
}
