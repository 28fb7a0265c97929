/*
 * Drives the logged-in app through its text screen to the Billing History, My Rebates and
 * Consumption pages and checks each page against the fixture's live state. Because the state is
 * live, the expected rows follow whatever balance or ledger earlier tests in the collection left.
 * Each test logs in with AppSession, opens a page through the menu and reads tap numbers out of
 * the rendered text. The last test stops the server around each page load, restarts it in a
 * finally block, and checks that Retry then loads the page.
 */
using System.Text.RegularExpressions;
using FormsPlatform;
using NORVELOR.Host;
using UtilityPortal;
using Xunit;

using static NORVELOR.Tests.AppSession;

namespace NORVELOR.Tests
{
    /// <summary>
    /// Billing History, My Rebates and Consumption of jdoe's first location (7), read from the screen against the
    /// server's state, and their error path.
    /// </summary>
    [Collection("portal")]
    public class HistoryRebatesConsumptionTests
    {
        private readonly PortalFixture portal;

        public HistoryRebatesConsumptionTests(PortalFixture portal)
        {
            this.portal = portal;
        }

        /// <summary>
        /// Looked up from State on every access, so it reflects payments other tests made in the
        /// same run.
        /// </summary>
        private Location Home => portal.State.Customers.Single(c => c.UserName == "jdoe").Locations.Single(l => l.LocationID == 7);


        private static string Open(TextScreen screen, string item)
        {
            screen.Menu();
            return screen.Tap(screen.Number(item));
        }

        /// <summary>
        /// The [n] of a button in a list row (Number gives the row's).
        /// </summary>
        private static int Button(string shown, string caption)
        {
            // Matches "[n] (caption)" with the caption escaped, so "[14] (Pay my Bill)" gives 14.
            // With no match the group is empty and int.Parse throws, failing the test.
            return int.Parse(Regex.Match(shown, $@"\[(\d+)\] \({Regex.Escape(caption)}\)").Groups[1].Value);
        }


        [Fact]
        public async Task BillingHistoryShowsTheLedgerAndOpensTheStatementPdf()
        {
            var screen = LogIn();
            var shown = Open(screen, "Billing History");

            // Each ledger entry renders as one line holding an HTML paragraph, so counting these
            // lines counts the entries.
            var rows = shown.Split('\n').Where(l => l.Contains("web html: <p><b>")).ToList();
            Assert.Equal(Home.Ledger.Count, rows.Count);
            // The first row's trailing balance must equal the location's current balance,
            // formatted by PortalState.Money as the page does.
            Assert.Contains("with Balance of " + PortalState.Money(Home.Balance) + "</p>", rows[0]);
            foreach (var e in Home.Ledger)
            {
                // Entries are matched anywhere among the rows, so only content is checked, not
                // order.
                Assert.Contains(rows, r => r.Contains($"<b>{e.Type}</b> on {e.Date:d} of {PortalState.Money(e.Amount)} with"));
            }

            // Only a record with a statement opens; the statement's address serves its PDF.
            var payment = Home.Payments.First();
            // A payment has no statement, and tapping its row throws instead of opening anything.
            Assert.Throws<InvalidOperationException>(() => screen.Tap(screen.Number($"<b>Payment</b> on {payment.Date:d}")));
            var bill = Home.Bills.First(b => b.StatementID != 0);
            screen.Tap(screen.Number($"<b>Bill</b> on {bill.Date:d} of {PortalState.Money(bill.Amount)}"));
            var opened = Assert.Single(screen.Opened);
            Assert.StartsWith($"{portal.BaseUrl}/Statements/{bill.StatementID}-", opened);
            // The path after the base URL and its slash is the server's key for the file, and it
            // must lead back to this very bill.
            Assert.Same(bill, portal.State.StatementFiles[opened.Substring(portal.BaseUrl.Length + 1)].Bill);
            using (var client = new HttpClient())
            {
                Assert.Equal("%PDF", System.Text.Encoding.ASCII.GetString(await client.GetByteArrayAsync(opened), 0, 4));
            }

            // The button number comes from the Billing History text captured earlier, and it still
            // leads to the payment page.
            Assert.Contains("# Location & Payment method", screen.Tap(Button(shown, "Pay my Bill")));
            LogOut(screen);
        }

        [Fact]
        public void MyRebatesShowsTheRebatesAndOpensTheImageAddress()
        {
            var screen = LogIn();
            var shown = Open(screen, "My Rebates");

            Assert.Contains("Total Rebates Expected | " + PortalState.Money(Home.Rebates.Sum(r => r.Amount)), shown);
            foreach (var r in Home.Rebates)
            {
                // Capitalises only the first character, so "acme" becomes "Acme".
                var name = char.ToUpper(r.Manufacturer[0]) + r.Manufacturer.Substring(1);
                var receipts = r.Images.Select((image, i) => $"Receipt #{i + 1} | [{screen.Number(image.FileName)}] ({image.FileName})");
                // The header, the four field rows and the numbered receipts must appear as one
                // contiguous block in this order.
                Assert.Contains(string.Join("\n", new[] { $"# {name} ({r.Model})", "Status | " + r.Status, "Value | " + PortalState.Money(r.Amount),
                    "Serial # | " + r.Serial, "Service Type | " + r.ServiceType }.Concat(receipts)), shown);
            }

            var file = Home.Rebates.Last().Images.Last().FileName;
            screen.Tap(screen.Number(file));
            Assert.Equal($"{portal.BaseUrl}/RebateImages/{file}", Assert.Single(screen.Opened));
            LogOut(screen);
        }

        [Fact]
        public void ConsumptionShowsTheReadingsNewestFirstWithBarsOfTheServersMaximum()
        {
            var screen = LogIn();
            var shown = Open(screen, "Consumption");

            double max = Home.Consumption.Max(c => c.ConsumptionData);
            // Enumerable.Reverse lists the readings newest first without reordering the state's
            // own collection. A reading of 41 under a maximum of 82 renders as "bar 0.50",
            // formatted invariantly.
            var rows = Enumerable.Reverse(Home.Consumption)
                .Select(c => $"{c.TranDate} - | {c.ConsumptionData} therm(s) | bar {(c.ConsumptionData / max).ToString("0.00", System.Globalization.CultureInfo.InvariantCulture)}");
            Assert.Contains("# Consumption\n" + string.Join("\n", rows), shown);
            LogOut(screen);
        }

        [Fact]
        public void WithoutServerEachPageAlertsAndRetryLoadsItOnceTheServerAnswers()
        {
            var screen = LogIn();
            var history = Open(screen, "Billing History");
            foreach (var (item, content) in new[] { ("Billing History", "# Billing History"), ("My Rebates", "# My Rebates Summary"), ("Consumption", "# Consumption") })
            {
                string shown;
                // The finally restarts the server even if the tap throws, keeping it up for the
                // rest of the collection.
                portal.Stop();
                try
                {
                    // Billing History is on screen already: its refresh button reloads it.
                    shown = item == "Billing History" ? screen.Tap(Button(history, "button")) : Open(screen, item);
                }
                finally
                {
                    portal.Start();
                }
                Assert.Contains("** alert: Error\nUnable to load ", shown);
                Assert.Contains("(Retry)", shown);
                Assert.DoesNotContain(content, shown);
                // The alert is dismissed first. By now the server answers, so Retry loads the page
                // and its Retry button disappears.
                screen.Answer("OK");
                shown = screen.Tap(screen.Number("(Retry)"));
                Assert.Contains(content, shown);
                Assert.DoesNotContain("(Retry)", shown);
            }
            LogOut(screen);
        }
    }
}
