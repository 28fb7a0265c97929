/*
 * Starts the app through MainActivity without logging in and checks the NEWS and CONTACT tabs and
 * the menu's Gas Info and Tariff pages against the fixture's content. List items are expanded and
 * collapsed by tapping their titles. Rows and Html turn the screen text and the server's HTML
 * bodies into comparable strings. CancelledAtStart installs a synchronization context that cancels
 * a view model's load as soon as an operation starts on it, and runs the posted completion after
 * the load call returns. The last test stops the server before the app starts, so the Tariff and
 * NEWS loads fail, then restarts it before the retry.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Text.RegularExpressions;
using NORVELOR.Host;
using NORVELOR.ViewModels;
using UtilityPortal;
using Xunit;

namespace NORVELOR.Tests
{
    /// <summary>
    /// The home screen's NEWS, CONTACT and GAS INFO tabs and the menu's Tariff, through the head's setup and the text
    /// screen (a tab's load cancelled as it starts, on its view model), against the server's content (which no test
    /// changes).
    /// </summary>
    [Collection("portal")]
    public class HomeTabsTests
    {
        private readonly PortalFixture portal;

        public HomeTabsTests(PortalFixture portal)
        {
            this.portal = portal;
        }

        /// <summary>
        /// The list rows and group headers on screen, without their [n].
        /// </summary>
        private static List<string> Rows(string shown)
        {
            // Keeps headers and rows whose text after the number doesn't start with a parenthesis.
            // So "[3] Emergency" becomes "Emergency", while a button such as "[9] (Retry)" is
            // dropped.
            return shown.Split('\n').Where(l => l.StartsWith("# ") || Regex.IsMatch(l, @"^\[\d+\] [^(]"))
                .Select(l => Regex.Replace(l, @"^\[\d+\] ", "")).ToList();
        }

        /// <summary>
        /// Collapses every whitespace run to one space and trims, as the screen shows a body on one
        /// line. "&lt;p&gt;Hi\n  there&lt;/p&gt;" gives "web html: &lt;p&gt;Hi there&lt;/p&gt;".
        /// </summary>
        private static string Html(string body) => "web html: " + Regex.Replace(body, @"\s+", " ").Trim();

        /// <summary>
        /// A main thread on which a tab's load is cancelled as its worker starts, before its work begins; the
        /// load's completion runs when Load returns.
        /// </summary>
        private sealed class CancelledAtStart : SynchronizationContext
        {
            private readonly BlockingCollection<Action> posted = new BlockingCollection<Action>();
            private readonly Action cancel;

            private CancelledAtStart(Action cancel)
            {
                this.cancel = cancel;
            }

            /// <summary>
            /// Runs the view model's cancel whenever an operation is reported as started on this
            /// context, which an async void method does as it begins.
            /// </summary>
            public override void OperationStarted() => cancel();

            /// <summary>
            /// Queues instead of running, so the completion waits until Load runs it on the test
            /// thread.
            /// </summary>
            public override void Post(SendOrPostCallback d, object state) => posted.Add(() => d(state));

            public static void Load(Action load, Action cancel)
            {
                var context = new CancelledAtStart(cancel);
                SynchronizationContext.SetSynchronizationContext(context);
                try
                {
                    load();
                }
                finally
                {
                    // Cleared before the completion runs, so nothing started afterwards is
                    // captured by this context.
                    SynchronizationContext.SetSynchronizationContext(null);
                }
                // Waits up to 30 seconds for a posted completion and fails the test if none
                // arrives. Any exception thrown by the completion also fails the test.
                Assert.True(context.posted.TryTake(out var completed, 30000));
                completed();
            }
        }

        [Fact]
        public void NewsTabListsTheServersNewsNewestFirst()
        {
            var screen = MainActivity.Start();
            screen.Show();
            var shown = screen.Tap(screen.Number("NEWS"));

            // Each item becomes title, subtitle, long date and HTML body joined by " | ", with
            // empty parts dropped and items ordered newest first. An item without a subtitle gives
            // "title | date | web html: ...".
            var expected = portal.State.News.OrderByDescending(n => n.EventDate).Select(n => string.Join(" | ",
                new[] { n.Title, n.SubTitle, n.EventDate.ToString("D"), Html(n.Body) }.Where(s => !string.IsNullOrEmpty(s))));
            Assert.Equal(expected, shown.Split('\n').Where(l => l.Contains("web html: ")));
        }

        [Fact]
        public void ContactTabGroupsTheServersContactsAndAGroupOpensAndCloses()
        {
            var screen = MainActivity.Start();
            screen.Show();
            var shown = screen.Tap(screen.Number("CONTACT"));

            // Contacts are loose records read by key, and Type is trimmed because it is compared
            // by exact value below.
            var contacts = portal.State.Contacts.Select(c => (Type: ((string)c["Type"]).Trim(), Title: (string)c["Title"],
                Street: (string)c["Street"], Email: (string)c["Email"])).ToList();
            string[] Titles(string type) => contacts.Where(c => c.Type == type).Select(c => c.Title).ToArray();
            // Expected order: the Contact header and Emergency, then office titles and service
            // titles under their headers, ending with the Emails header.
            var expected = new[] { "# Contact", "Emergency", "# Office Locations" }.Concat(Titles("location"))
                .Append("# Services").Concat(Titles("service")).Append("# Emails");
            var rows = Rows(shown);
            Assert.Equal(expected, rows.Take(rows.Count - 1));
            // The final row is the emails block, and every email contact's title and link must sit
            // in it.
            Assert.All(contacts.Where(c => c.Type == "email"), c => Assert.Contains($"{c.Title}: <a href=\"{c.Email}\">", rows.Last()));

            var office = contacts.First(c => c.Type == "location");
            // Tapping an office expands it to its address block. Tapping again collapses it, and
            // the title is still listed.
            shown = screen.Tap(screen.Number(office.Title));
            Assert.Contains($"{office.Title} | web html: <p><span class=\"header\">Address</span><br/>{office.Street}<br/>", shown);
            shown = screen.Tap(screen.Number(office.Title));
            Assert.Contains(office.Title, Rows(shown));
        }

        [Fact]
        public void MenusGasInfoListsTheServersFAQsEachExpandable()
        {
            var screen = MainActivity.Start();
            screen.Menu();
            var shown = screen.Tap(screen.Number("Gas Info"));

            Assert.Equal(portal.State.FAQs.Select(f => f.Title).Prepend("# FAQs"), Rows(shown));
            var faq = portal.State.FAQs[1];
            shown = screen.Tap(screen.Number(faq.Title));
            Assert.Contains(faq.Title + " | " + Html(faq.Body), shown);
            // A second tap on the title collapses the item back to the plain list.
            Assert.Equal(portal.State.FAQs.Select(f => f.Title).Prepend("# FAQs"), Rows(screen.Tap(screen.Number(faq.Title))));
        }

        [Fact]
        public void MenusTariffSavesTheServersPdfAndShowsTheSavedFile()
        {
            var screen = MainActivity.Start();
            screen.Menu();
            var shown = screen.Tap(screen.Number("Tariff"));

            // The busy marker is gone, so the download finished before the tap returned.
            Assert.DoesNotContain("(busy...)", shown);
            var source = Regex.Match(shown, @"web: file:///android_asset/pdfjs/web/viewer\.html\?file=file://(\S+)");
            Assert.True(source.Success, shown);
            // The URL-decoded local file must hold exactly the bytes Portal.Pdf builds from the
            // server's tariff.
            Assert.Equal(Portal.Pdf(portal.State.Tariff), File.ReadAllBytes(WebUtility.UrlDecode(source.Groups[1].Value)));
        }

        [Fact]
        public void TabLoadsCancelledBeforeTheirWorkBeginsEndQuietly()
        {
            // Started only so AppDIContainer's container is set up for the view models built
            // below.
            MainActivity.Start();
            var container = AppDIContainer.Instance.Container;
            var news = new NewsPageViewModel(container);
            var contact = new ContactPageViewModel(container);
            var gasInfo = new GasInfoPageViewModel(container);

            CancelledAtStart.Load(news.LoadNewsData, news.CancelLoadingData);
            CancelledAtStart.Load(contact.LoadData, contact.CancelLoadingData);
            CancelledAtStart.Load(gasInfo.LoadData, gasInfo.CancelLoadingData);
        }

        [Fact]
        public void WithoutServerTariffAndNewsTabAlertAndRetryLoadsOnceTheServerAnswers()
        {
            // Stopped before the app starts, so its first loads meet no server either. The finally
            // restarts it even if a step throws.
            portal.Stop();
            string shown, tariff;
            FormsPlatform.TextScreen screen;
            try
            {
                screen = MainActivity.Start();
                screen.Answer("OK");
                screen.Menu();
                tariff = screen.Tap(screen.Number("Tariff"));
                screen.Answer("OK");
                shown = screen.Tap(screen.Number("NEWS"));
            }
            finally
            {
                portal.Start();
            }

            Assert.DoesNotContain("(busy...)", tariff);
            Assert.Contains("** alert: Error\nUnable to load the tariff, please try again later", tariff);
            Assert.Contains("(Retry)", shown);
            Assert.Contains("** alert: Error\nUnable to load news, please try again later", shown);
            // The news alert is still open after the restart and must be dismissed before Retry.
            screen.Answer("OK");
            shown = screen.Tap(screen.Number("Retry"));
            Assert.DoesNotContain("(Retry)", shown);
            Assert.All(portal.State.News, n => Assert.Contains(n.Title + " | ", shown));
        }
    }
}
