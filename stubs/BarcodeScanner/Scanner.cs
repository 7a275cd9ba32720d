// Stand-in for the barcode scanner device, which is not on this machine. It has only the members
// that DrariNix calls; a scan is one line read from standard input.
using System;

namespace BarcodeScanner
{
    public class Scanner
    {
        private static Scanner _scanner;

        public static Scanner getScanner()
        {
            if (_scanner == null)
                _scanner = new Scanner();
            return _scanner;
        }

        public void InitScanner() { }

        public void FreeScanner() { }

        /// <summary>
        /// Reads the scanned code as one line; an empty line or the end of the input is a failed scan.
        /// </summary>
        public bool StartScan(out string code)
        {
            code = Console.In.ReadLine();
            return !String.IsNullOrEmpty(code);
        }
    }
}
