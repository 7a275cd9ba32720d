/*
 * Follows the path from the Operace menu through the operation list to the Loading screen. A
 * chosen operation is saved as a running row for the worker, and a countdown can start it without
 * Zahájit. A bad order, an empty list, Zpět or Zrušit saves nothing. The saved rows are read back
 * with Rows after each Run.
 */
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using static DrariNix.Tests.Harness;

namespace DrariNix.Tests
{
    public class OperaceTests
    {
        [Fact]
        public void StartingAnOperationRecordsItAndLogsOut()
        {
            FreshDatabase();
            DataTable listed = null;

            Run(Type<Login>("1001"), Press<Login>("Přihlásit"),
                Type<Operace>("5001"), Press<Operace>("Další"),
                On<VsechnyOperace>(form =>
                {
                    // The grid's table is kept for the check after Run; row index 1 is the second
                    // listed operation, Svařování, so the saved row must carry it.
                    DataGrid grid = All(form).OfType<DataGrid>().First();
                    listed = (DataTable)grid.DataSource;
                    grid.CurrentRowIndex = 1;
                    return true;
                }),
                Press<VsechnyOperace>("Vybrat"),
                Shows<Loading>("Číslo zak: 5001"), Shows<Loading>("Název operace: Svařování"), Shows<Loading>("Stav operace: Nezahájeno"),
                Press<Loading>("Zahájit"),
                // The menu has closed, and the next login finds the operation in progress.
                Type<Login>("1001"), Key<Login>(Keys.Enter),
                Shows<ProbihajiciOperace>("Operace: SVA"), Press<ProbihajiciOperace>("Zpět"),
                Press<Login>("Konec"));

            Assert.Equal(new[] { "Řezání", "Svařování", "Lakování" }, listed.Rows.Cast<DataRow>().Select(r => r["VPrName"].ToString()));
            DataRow row = Rows("1001").Rows.Cast<DataRow>().Single();
            // Operation 2 is saved as running, with code 1, text Probíhá and OrderFld 1.
            Assert.Equal(new object[] { 1, 2, "Svařování", 1, "Probíhá", 1 },
                new[] { row["RefAg"], row["VPrOperationId"], row["VPrOperationName"], row["RefVPrResult"], row["VPrResultText"], row["OrderFld"] });
            Assert.NotEmpty(row["VPrStartDate"].ToString());
            Assert.NotEmpty(row["VPrStartTime"].ToString());
        }

        [Fact]
        public void CountdownStartsTheOperationWithTheNextOrderFld()
        {
            FreshDatabase();

            // Order 5002 has a row with OrderFld 1 for Montáž, the first of its operations.
            Run(Type<Login>("1002"), Press<Login>("Přihlásit"),
                Type<Operace>("5002"), Key<Operace>(Keys.Enter),
                Press<VsechnyOperace>("Vybrat"),
                Shows<Loading>("Stav operace: Probíhá"),
                Press<Login>("Konec"));

            // Zahájit is never pressed: the Loading screen reaches Probíhá on its own. The saved
            // row takes operation 4 with OrderFld 2, one past the existing row.
            DataRow row = Rows("1002").Rows.Cast<DataRow>().Single();
            Assert.Equal(4, row["VPrOperationId"]);
            Assert.Equal(2, row["OrderFld"]);
        }

        [Fact]
        public void MenuStaysWhenNothingIsStarted()
        {
            FreshDatabase();
            // An order without a technology order has no operations.
            SqlHelper.Query("INSERT INTO VTbProdProc (ID, Cislo, Nazev) VALUES (3, 'PRO5003', 'Vzorek')", new SqlParameter[0]);

            // Each dead end returns to the menu: 9999 is not found, 5003 lists nothing so Vybrat
            // goes back, and Zpět leaves the list. Další then reuses the 5001 still typed, and
            // Zrušit cancels on Loading.
            Run(Type<Login>("1001"), Press<Login>("Přihlásit"),
                Type<Operace>("9999"), Press<Operace>("Další"),
                Shows<InfoForm>("Zakázka nenalezena!"),
                Type<Operace>("5003"), Press<Operace>("Další"),
                Press<VsechnyOperace>("Vybrat"),
                Type<Operace>("5001"), Press<Operace>("Další"),
                Press<VsechnyOperace>("Zpět"),
                Press<Operace>("Další"),
                Press<VsechnyOperace>("Vybrat"),
                Press<Loading>("Zrušit"),
                Shows<InfoForm>("Operace zrušena."),
                Press<Operace>("Zpět"),
                Press<Login>("Konec"));

            // None of those paths may leave a row for the worker.
            Assert.Empty(Rows("1001").Rows);
        }
    }
}
