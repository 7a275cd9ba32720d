using System;
using System.IO;
using System.Windows.Forms;
using Xunit;
using static DrariNix.Tests.Harness;

namespace DrariNix.Tests
{
    public class LoginTests
    {
        [Fact]
        public void StartWithoutDatabaseGivesTheConnectionError()
        {
            StopServer();

            Exception error = Assert.ThrowsAny<Exception>(() => SqlHelper.Connect());
            Assert.StartsWith("CHYBA: Nepodařilo se připojit k databázi.", error.Message);
        }

        [Fact]
        public void TypedBadgeCodeOpensTheMenuOrTheRunningOperation()
        {
            FreshDatabase();

            // Code 1001 opens the Operace menu and 1003 the in-progress screen, whether by button
            // or by Enter; 9999 gives the not-found message.
            Run(Type<Login>("1001"), Press<Login>("Přihlásit"),
                Press<Operace>("Zpět"),
                Type<Login>("1003"), Key<Login>(Keys.Enter),
                Press<ProbihajiciOperace>("Zpět"),
                Type<Login>("9999"), Press<Login>("Přihlásit"),
                Shows<InfoForm>("Pracovník nenalezen!"),
                // An empty field opens nothing, so Login stays on top.
                Type<Login>(""), Press<Login>("Přihlásit"), Pause(1000),
                Press<Login>("Konec"));

            // Zpět on the in-progress screen leaves the operation running.
            Assert.Equal(1, Rows("1003").Rows[0]["RefVPrResult"]);
        }

        [Fact]
        public void ScannedBadgeCodeLogsIn()
        {
            FreshDatabase();
            Console.SetIn(new StringReader("1001\n"));

            // Standard input holds 1001 before key 238 is sent, and the run passes only once
            // Operace opens.
            Run(Key<Login>((Keys)238), Press<Operace>("Zpět"), Press<Login>("Konec"));
        }

        [Fact]
        public void KonecEndsTheProgram()
        {
            FreshDatabase();

            Run(Press<Login>("Konec"));

            Assert.Empty(Application.OpenForms);
        }
    }
}
