/*
 * Checks ending a running operation and the Time clock. The clock test runs on the UI thread and
 * pumps messages itself, so the clock's timer ticks while the test waits.
 */
using System;
using System.Data;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using static DrariNix.Tests.Harness;

namespace DrariNix.Tests
{
    public class ProbihajiciOperaceTests
    {
        [Fact]
        public void UkoncitEndsTheOperation()
        {
            FreshDatabase();

            // Worker 1003 starts with a running MON operation on order 5002; once Ukončit ends it,
            // the next login opens the Operace menu instead.
            Run(Type<Login>("1003"), Press<Login>("Přihlásit"),
                Shows<ProbihajiciOperace>("Číslo zak: 5002"), Shows<ProbihajiciOperace>("Operace: MON"),
                Press<ProbihajiciOperace>("Ukončit"),
                Shows<InfoForm>("Změna úspěšně provedena."),
                Type<Login>("1003"), Press<Login>("Přihlásit"),
                Press<Operace>("Zpět"),
                Press<Login>("Konec"));

            DataRow row = Rows("1003").Rows[0];
            Assert.Equal(5, row["RefVPrResult"]);
            Assert.Equal("Ukončeno", row["VPrResultText"]);
            Assert.NotEmpty(row["VPrEndDate"].ToString());
            Assert.NotEmpty(row["VPrEndTime"].ToString());
        }

        [Fact]
        public void ClockTicksEverySecondForTheLatestHandlerAndTakesTheServersTime()
        {
            FreshDatabase();

            OnUi(() =>
            {
                int first = 0, second = 0;
                Time time = Time.GetInstance((s, e) => first++);
                TimeSpan start = time.ActTime;
                Wait(2500);
                // At one tick a second, 2.5 s gives two or three ticks.
                Assert.InRange(first, 2, 3);
                Assert.True(time.ActTime > start);

                // A second GetInstance moves the ticks to the new handler, so the first count must
                // stand still.
                Time.GetInstance((s, e) => second++);
                int firstBefore = first;
                Wait(1500);
                Assert.Equal(firstBefore, first);
                Assert.InRange(second, 1, 2);

                // In the first minute of an hour each tick reads the server's time, a TIME value.
                typeof(Time).GetField("_time", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(time, TimeSpan.FromHours((DateTime.Now.Hour + 12) % 24));
                Wait(1500);
                // Whole hours put _time at minute zero, e.g. 02:00:00 at a local 14:37, so the
                // next tick rereads the server's time of about 14:37, within 3 s of the local
                // clock.
                Assert.InRange((time.ActTime - DateTime.Now.TimeOfDay).Duration(), TimeSpan.Zero, TimeSpan.FromSeconds(3));
            });
        }

        /// <summary>
        /// Sleeps in 10 ms steps while DoEvents lets the Windows Forms timer fire on this blocked
        /// thread.
        /// </summary>
        static void Wait(int milliseconds)
        {
            DateTime until = DateTime.Now.AddMilliseconds(milliseconds);
            while (DateTime.Now < until)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }
    }
}
