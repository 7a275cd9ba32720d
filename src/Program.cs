/*
 * Starts the application. It connects to the database, starts the scanner and runs the Login
 * screen until it closes, showing any escaping exception in an error box.
 */
using System;
using System.Windows.Forms;
using BarcodeScanner;

namespace DrariNix
{
    static class Program
    {
        /// <summary>
        /// Hlavní bod vstupu pro aplikaci.
        /// </summary>
        [MTAThread]
        static void Main()
        {
            try
            {
                SqlHelper.Connect();

                Scanner.getScanner().InitScanner();

                Application.Run(new Login());
            }
            catch(Exception error)
            {
                MessageBox.Show(error.Message, "Chyba", MessageBoxButtons.OK, MessageBoxIcon.Error);  
            }
            finally
            {
                // Runs after success or failure, so the scanner is released even when the
                // connection fails before InitScanner is reached.
                Scanner.getScanner().FreeScanner();
            }
        }
    }


    /// <summary>
    /// Operation chosen for a worker. Loading shows its order fields and inserts IdProcesu as RefAg
    /// and Id as VPrOperationId.
    /// </summary>
    public class OperationStruct
    {
        public int Id;
        public int IdProcesu = 0;
        public bool CelaOBJ;
        public decimal Mnozstvi;

        public String Code = String.Empty;
        private String name = String.Empty;
        public String Name = String.Empty;
        public String Stav = String.Empty;

        public String CisloZakazky = String.Empty;
        public String NazevZakazky = String.Empty;
        public String Umisteni = String.Empty;
    }
}
