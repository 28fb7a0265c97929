/*
 * Calls the business logic's network services directly against the fixture's portal and checks
 * what the server stored and what each service reads back. Several tests change shared state, such
 * as the balance, saved payment methods, the profile and a user name. They assert relative to
 * values read first, or restore what they change in a finally block. Replying stands in for the
 * portal with a bare HttpListener whose reply the test switches per call, to check how each
 * service treats a reply without its data. The last test runs the gas-availability chain from
 * address search to a stored service order under a comma-decimal culture.
 */
using System.Globalization;
using System.Net;
using NORVELOR.BusinessLogic.Models;
using NORVELOR.BusinessLogic.NetworkModels;
using NORVELOR.BusinessLogic.NetworkServices;
using NORVELOR.BusinessLogic.NetworkServices.Interfaces;
using NORVELOR.BusinessLogic.NetworkServices.Requests;
using NORVELOR.BusinessLogic.SettingsAccess;
using Xunit;

namespace NORVELOR.Tests
{
    /// <summary>
    /// The business logic's network services, built as AppDIContainer registers them, against the replacement portal:
    /// what each service sends is understood and what the server answers reads back. The payments go to jdoe, the
    /// profile change to asmith.
    /// </summary>
    [Collection("portal")]
    public class PortalTests
    {
        private static readonly ServiceConfig Config = new ServiceConfig();
        private readonly PortalFixture portal;

        public PortalTests(PortalFixture portal)
        {
            this.portal = portal;
        }

        private static AuthLoginResult Login(string username, string password)
        {
            return new AuthNetworkService(Config).Login(username, password, out _);
        }

        private static AccountInfoNetworkModel Info(AuthLoginResult s)
        {
            return new AccountService(Config).GetAccountInfo(s.Token, s.UserName, s.AccountNo, out _);
        }

        /// <summary>
        /// Parses the money text under en-US currency rules, so "$120.00" gives 120.00m.
        /// </summary>
        private static decimal Money(string text)
        {
            return decimal.Parse(text, NumberStyles.Currency, new CultureInfo("en-US"));
        }

        /// <summary>
        /// A card method whose bank fields stay empty. The expiry year is two years ahead, so the
        /// card is never expired when the test runs.
        /// </summary>
        private static PaymentMethodNetworkModel Method(AuthLoginResult s, int locationID)
        {
            return new PaymentMethodNetworkModel
            {
                token = s.Token, username = s.UserName, accountNo = s.AccountNo, locationID = locationID, method = "CC",
                routingNumber = "", accNumber = "", accType = "Checking", bankName = "", bankAccName = "",
                ccNumber = "4111111111111111", ccCode = "123", ccExpMonth = 12, ccExpYear = DateTime.Now.Year + 2,
                fName = "Jane", lName = " Doe", address = "210 Oak Avenue", state = "Florida", zip = "34471", sourceClientType = "tests",
            };
        }

        private static List<PaymentProfileNetworkModel> Profiles(AuthLoginResult s, int locationID)
        {
            return new GetPaymentProfilesService(Config).GetPaymentProfiles(s.Token, s.UserName, s.AccountNo, locationID, out _);
        }

        private static byte[] Download(string url)
        {
            using var client = new HttpClient();
            // Blocks on the download, as every caller is synchronous.
            return client.GetByteArrayAsync(url).Result;
        }

        /// <summary>
        /// A server on a free loopback port that answers every request with 200 and the current body.
        /// </summary>
        private static HttpListener Replying(Func<string> body)
        {
            // Binding to port 0 lets the system pick a free port, which is read and then released
            // for the HttpListener.
            var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var prefix = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
            probe.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            // Serves one request at a time in the background and reads body() per request, so the
            // test's later changes apply to the next call.
            Task.Run(async () =>
            {
                while (true)
                {
                    var context = await listener.GetContextAsync();
                    context.Response.OutputStream.Write(System.Text.Encoding.UTF8.GetBytes(body()));
                    context.Response.Close();
                }
            });
            return listener;
        }

        [Fact]
        public void LoginIsRefusedOrOpensTheAccount()
        {
            // Password casing matters: the lower-case password is refused, though the request
            // itself succeeded.
            var refused = new AuthNetworkService(Config).Login("jdoe", "welcome123", out var result);
            Assert.True(result.Success);
            Assert.False(refused.Success);
            Assert.Equal("Invalid user name or password", refused.Message);

            // User name casing doesn't matter: the name comes back in lower case, with the account
            // number and first location.
            var s = Login("JDoe", "Welcome123");
            Assert.True(s.Success);
            Assert.Equal(("jdoe", "100200", 7), (s.UserName, s.AccountNo, s.LocationID));
            Assert.NotEmpty(s.Token);
            var info = Info(s);
            Assert.Equal(("Jane", " M Doe", "Florida", 7, 1), (info.FName, info.DisplayLastName, info.State, info.LocationID, info.LocationNumber));
            Assert.Equal(new DateTime(2026, 12, 21), info.DueDate);

            // An unknown token yields no account info and a client error, rather than a transport
            // or parsing error.
            Assert.Null(new AccountService(Config).GetAccountInfo("0123abcd", s.UserName, s.AccountNo, out result));
            Assert.Equal(NetworkServiceResult.ErrorType.Client, result.Error);
        }

        [Fact]
        public void PaymentsWithANewCardAndASavedOneLowerTheBalance()
        {
            var s = Login("jdoe", "Welcome123");
            var info = Info(s);
            // Read first because other tests in the collection may already have changed the
            // balance.
            var before = Money(info.Balance);
            var card = Method(s, info.LocationID);

            var paid = new PayBillService(Config).ProcessBillPayment(new BillPaymentNetworkModel(card) { payAmount = 40.5m }, out _);
            Assert.True(paid.Success);
            Assert.StartsWith("Amount: $40.50, Confirmation: P", paid.Message);
            // With this card number the request still succeeds, but the server declines the
            // payment, so its 5.00 never reaches the balance.
            card.ccNumber = "4000000000000002";
            var declined = new PayBillService(Config).ProcessBillPayment(new BillPaymentNetworkModel(card) { payAmount = 5m }, out var result);
            Assert.True(result.Success);
            Assert.Equal((false, "The card was declined"), (declined.Success, declined.Message));

            // A saved card whose masked number ends in the same four digits.
            var saved = Profiles(s, info.LocationID).First(p => p.CCNumber == "XXXX1111");
            var withProfile = new PayBillWithProfileService(Config).ProcessBillPayment(new BillPaymentWithProfileNetworkModel
            {
                token = s.Token, username = s.UserName, accountNo = s.AccountNo, paymentProfileID = saved.PaymentProfileID,
                profileID = saved.ProfileID, locationID = info.LocationID, payAmount = 10m, fName = "Jane", lName = " Doe",
            }, out _);
            Assert.True(withProfile.Success);

            info = Info(s);
            // Only the two accepted payments count, so a balance of 120.00 drops by 40.50 and
            // 10.00 to 69.50.
            Assert.Equal(before - 50.5m, Money(info.Balance));
            Assert.Equal(("$10.00", DateTime.Today), (info.LastPaymentAmount, info.LastPaymentDate.Date));
            var bill = new GetBillForLocationService(Config).GetBillForLocation(s.Token, s.UserName, s.AccountNo, info.LocationID, out _);
            Assert.Equal(before - 50.5m, bill.Balance);
            Assert.Equal(new[] { 7, 8 }, bill.AvailableLocations.Select(l => l.ID));
            var history = new BillingHistoryService(Config).GetBillingHistory(s.Token, s.UserName, s.AccountNo, out _);
            // The newest history entry is the saved-card payment, carrying the same balance text
            // as the account info.
            Assert.Equal(("Payment", "$10.00", info.Balance), (history[0].Type, history[0].Amount, history[0].Balance));
        }

        [Fact]
        public void PaymentMethodIsSavedListedAndRemoved()
        {
            var s = Login("jdoe", "Welcome123");
            var bank = Method(s, 7);
            bank.method = "ECHECK";
            bank.routingNumber = "111000024";
            bank.accNumber = "987654321";
            bank.bankName = "Gulf Bank";
            bank.bankAccName = "Jane Doe";
            // The first routing number is refused with a message and nothing is saved.
            var refused = new SavePaymentProfileService(Config).SavePaymentMethod(bank, out _);
            Assert.Equal((false, "The routing number is not valid"), (refused.Success, refused.Message));

            bank.routingNumber = "111000025";
            Assert.True(new SavePaymentProfileService(Config).SavePaymentMethod(bank, out _).Success);
            // The saved profile shows the account number masked to its last four digits and has no
            // card number.
            var saved = Profiles(s, 7).Single(p => p.BankAcctNum == "XXXX4321");
            Assert.Equal(("Gulf Bank", "Jane Doe", null), (saved.BankName, saved.NameInTheAccount, saved.CCNumber));

            var delete = new DeletePaymentProfileService(Config);
            // Deleting once succeeds and removes the profile from the list. Deleting the same IDs
            // again fails with a client error.
            Assert.True(delete.DeletePaymentProfile(s.Token, s.UserName, s.AccountNo, s.LocationID, saved.PaymentProfileID, saved.ProfileID, out _));
            Assert.DoesNotContain(Profiles(s, 7), p => p.BankAcctNum == "XXXX4321");
            Assert.False(delete.DeletePaymentProfile(s.Token, s.UserName, s.AccountNo, s.LocationID, saved.PaymentProfileID, saved.ProfileID, out var result));
            Assert.Equal(NetworkServiceResult.ErrorType.Client, result.Error);
        }

        [Fact]
        public void ProfileAndPaperlessChangesShowInAccountInfo()
        {
            var s = Login("asmith", "Spring2026");
            var info = Info(s);
            Assert.True(info.AskToChooseEbillOnly);
            var update = new UpdateProfileInfoNetworkModel
            {
                token = s.Token, username = s.UserName, accountNo = s.AccountNo, address = "120 Oak Avenue", address2 = "",
                city = "Cedar Hills", state = "Florida", zip = "34471", country = "US", areacode = info.PrimaryPhoneAreaCode,
                phone = "(352)555-0123", email = "x@mail", clientType = "tests", eletronicBill = true, stateId = 10,
            };
            // An email without a domain suffix is refused as a client error, and nothing is
            // updated.
            Assert.False(new UpdateProfileService(Config).UpdateProfileInfo(update, out var result));
            Assert.Equal(NetworkServiceResult.ErrorType.Client, result.Error);
            update.email = "alan@mail.example";
            Assert.True(new UpdateProfileService(Config).UpdateProfileInfo(update, out _));

            // Resuming paper statements turns e-bill off.
            var paper = new SetEBillStatusService(Config).UpdateEBillStatus(new EBillStatusNetworkModel
            {
                token = s.Token, username = s.UserName, accountNo = s.AccountNo, customerID = info.CustomerID,
                locationNumber = info.LocationNumber, eBillStatus = false, clientType = "tests",
            }, out _);
            Assert.Equal((true, "Your paper statements are resumed."), (paper.Success, paper.Message));

            info = Info(s);
            // The stored phone keeps only its digits, so the formatted number comes back as ten
            // digits.
            Assert.Equal(("120 Oak Avenue", "3525550123", "alan@mail.example"), (info.CustomerAdrs1, info.PrimaryPhoneNumber, info.Email));
            Assert.False(info.EletronicBill);
            // Once a paperless choice is made, the customer is no longer asked.
            Assert.False(info.AskToChooseEbillOnly);
        }

        [Fact]
        public void StatementConsumptionAndRebatesReadTheAccount()
        {
            var s = Login("jdoe", "Welcome123");
            var bill = new BillingHistoryService(Config).GetBillingHistory(s.Token, s.UserName, s.AccountNo, out _).First(h => h.StatementID != 0);
            Assert.Equal(("Bill", 5106, "$84.35"), (bill.Type, bill.StatementID, bill.Amount));
            var statements = new GetBillingStatementPDFService(Config);
            var pdf = statements.GetBillingStatementPDFUri(s.Token, s.UserName, s.AccountNo, bill.StatementID, out _);
            Assert.StartsWith(portal.BaseUrl + "/Statements/", pdf.ToString());
            Assert.Equal("%PDF", System.Text.Encoding.ASCII.GetString(Download(pdf.ToString()), 0, 4));
            // Statement 5301 belongs to the other customer, who fetches it further down. Asking
            // for it with this session gives no address and a client error.
            Assert.Null(statements.GetBillingStatementPDFUri(s.Token, s.UserName, s.AccountNo, 5301, out var result));
            Assert.Equal(NetworkServiceResult.ErrorType.Client, result.Error);

            var consumption = new GetConsumptionDataService(Config).GetConsumptionData(s.Token, s.UserName, s.AccountNo, 7, out _);
            Assert.Equal(12, consumption.ConsumptionRecords.Count);
            // The first reading and the scale maximum the server derived from all twelve readings.
            Assert.Equal(("01/2026", 82.0), (consumption.ConsumptionRecords[0].TranDate, consumption.MaxScaleValue));

            var rebates = new RebatesNetworkService(Config).GetMyRebates(s.Token, s.UserName, s.AccountNo, s.LocationID, out _);
            Assert.Equal(new[] { 350m, 150m }, rebates.Select(r => r.Amount));
            Assert.Equal(new[] { "r301-receipt.png", "r301-label.png" }, rebates[0].RebatesImages.Select(i => i.FileName));
            var image = new RebateImageNetworkService(Config).GetRebateImageAddress(s.Token, s.UserName, s.AccountNo, "r302-receipt.png", out _);
            Assert.Equal(portal.BaseUrl + "/RebateImages/r302-receipt.png", image);
            // Checks the first byte of the downloaded image.
            Assert.Equal(0x89, Download(image)[0]);
        }

        [Fact]
        public void ContentIsServedWithoutLogin()
        {
            var faqs = new FAQsNetworkService(Config).GetAllFAQs(out _);
            Assert.Equal("What should I do if I smell gas?", faqs[0].Title);
            var tip = new TipsNetworkService(Config).GetRandomTipOfTheDay(out _);
            Assert.Contains(portal.State.Tips, t => t.Body == tip.Text);
            var news = new NewsNetworkService(Config).GetLatestNews(out _);
            Assert.Equal(news.OrderByDescending(n => n.EventDate).Select(n => n.Title), news.Select(n => n.Title));
            Assert.Equal("A New Year, A New Look", news.Last().Title);
            var contacts = new ContactsNetworkService(Config).GetAllContacts(out _);
            Assert.Equal(new[] { "location", "email", "service" }, contacts.Select(c => c.Type.Trim()).Distinct());
        }

        [Fact]
        public void QueryValuesWithReservedCharactersReachTheServerAsTyped()
        {
            // The shared customer object is renamed in place, and the finally restores the name so
            // other tests still find it.
            var customer = portal.State.Customers.Single(c => c.UserName == "asmith");
            // Dot, plus and the ampersand sent below are reserved in query strings. Unescaped, a
            // plus reads as a space and an ampersand splits the value.
            customer.UserName = "a.smith+bakery";
            try
            {
                var s = Login("a.smith+bakery", "Spring2026");
                Assert.Equal(12, new GetConsumptionDataService(Config).GetConsumptionData(s.Token, s.UserName, s.AccountNo, 12, out _).ConsumptionRecords.Count);
                Assert.NotNull(new GetBillForLocationService(Config).GetBillForLocation(s.Token, s.UserName, s.AccountNo, 12, out _));
                Assert.NotNull(new GetPaymentProfilesService(Config).GetPaymentProfiles(s.Token, s.UserName, s.AccountNo, 12, out _));
                Assert.NotNull(new GetBillingStatementPDFService(Config).GetBillingStatementPDFUri(s.Token, s.UserName, s.AccountNo, 5301, out _));
                var survey = new SendPaymentSurveyService(Config).SendPaymentSurvey(new SendPaymentSurveyService.Parameters
                {
                    token = s.Token, username = s.UserName, accountNo = s.AccountNo, userMessage = "Quick & easy",
                }, out _);
                Assert.Equal("Thank you for your feedback!", survey);
                // The comment is stored with its full text and the renamed user, so the ampersand
                // didn't cut the value short.
                Assert.Contains(portal.State.Comments, c => c.Text == "Quick & easy" && c.UserName == "a.smith+bakery");
            }
            finally
            {
                customer.UserName = "asmith";
            }
        }

        [Fact]
        public void AReplyWithoutItsDataIsIncorrectDataAndNotALink()
        {
            // Captured by the stub, so each assignment changes what the next request gets back.
            var body = "";
            using var server = Replying(() => body);
            // Points every service at the stub. The finally calls portal.Start, which leaves the
            // running fixture alone but sets the variable back to its address.
            Environment.SetEnvironmentVariable(ServerSetting.VariableName, server.Prefixes.Single());
            try
            {
                // An empty body, an empty object and a null Data all lack the payload. A case
                // listed with empty alone is tried only with the empty body.
                var noData = new[] { "", "{}", "{\"Data\":null}" };
                var empty = new[] { "" };
                var cases = new List<(string[] Replies, Func<(object Value, NetworkServiceResult Result)> Call)>
                {
                    (noData, () => (new NewsNetworkService(Config).GetLatestNews(out var r), r)),
                    (noData, () => (new TipsNetworkService(Config).GetRandomTipOfTheDay(out var r), r)),
                    (noData, () => (new ContactsNetworkService(Config).GetAllContacts(out var r), r)),
                    (noData, () => (new FAQsNetworkService(Config).GetAllFAQs(out var r), r)),
                    (noData, () => (new GetConsumptionDataService(Config).GetConsumptionData("t", "u", "a", 7, out var r), r)),
                    (noData, () => (new SavePaymentProfileService(Config).SavePaymentMethod(new PaymentMethodNetworkModel(), out var r), r)),
                    (noData, () => (new SetEBillStatusService(Config).UpdateEBillStatus(new EBillStatusNetworkModel(), out var r), r)),
                    (noData, () => (new UpdateProfileService(Config).UpdateProfileInfo(new UpdateProfileInfoNetworkModel(), out var r) ? "updated" : null, r)),
                    (noData, () => (new GenerateServiceOrderRequest().Perform(Config, new GenerateServiceOrderRequest.Parameters(), out var r), r)),
                    (new[] { "", "{\"Data\":{\"Success\":false}}" }, () => (new GetBillingStatementPDFService(Config).GetBillingStatementPDFUri("t", "u", "a", 5106, out var r), r)),
                    (new[] { "", "{\"error\":{\"code\":400}}" }, () => (new GetAddressCandidatesRequest().Perform(Config, new GetAddressCandidatesRequest.Parameters(), out var r), r)),
                    (empty, () => (new GetPaymentProfilesService(Config).GetPaymentProfiles("t", "u", "a", 7, out var r), r)),
                    (empty, () => (new BufferGeoLocationRequest().Perform(Config, new BufferGeoLocationRequest.Parameters(), out var r), r)),
                    (empty, () => (new GetGeoLocationToPipeDistanceRequest().Perform(Config, new GetGeoLocationToPipeDistanceRequest.Parameters(), out var r) == 0 ? null : "distance", r)),
                    (empty, () => (new GetPolygonPathsFromGeoringsRequest().Perform(Config, new GetPolygonPathsFromGeoringsRequest.Parameters(), out var r), r)),
                    (empty, () => (new GetReverseGeolocationRequest().Perform(Config, new GetReverseGeolocationRequest.Parameters { Location = new Coordinates(29.18, -82.13) }, out var r), r)),
                };
                foreach (var (replies, call) in cases)
                {
                    foreach (var reply in replies)
                    {
                        body = reply;
                        var (value, result) = call();
                        Assert.Null(value);
                        // Every such reply must give no value and a deserialization error.
                        Assert.Equal(NetworkServiceResult.ErrorType.Deserialization, result.Error);
                    }
                }
            }
            finally
            {
                portal.Start();
            }
        }

        [Fact]
        public async Task CheckGasChainClassifiesTheAddressAndTakesTheOrder()
        {
            // Under a comma-decimal culture the coordinates still travel with decimal points.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            var gas = new CheckGasAvailabilityService(Config);
            // Rings around the point, then the pipe paths inside them, then the point's distance
            // to those paths.
            async Task<(List<List<double>> Pipe, double Meters)> Chain(AddressCandidate c)
            {
                var ring = await gas.BufferGeoLocationToGetRings(c.GeoPositionX, c.GeoPositionY);
                var pipe = await gas.GetPolygonPathsFromGeorings(ring.Value);
                return (pipe.Value, (await gas.GetGeoLocationToPipeDistanceRequest(pipe.Value, c.GeoPositionX, c.GeoPositionY)).Value);
            }

            var near = (await gas.GetAddressCandidates("240 Oak Ave", "Cedar Hills", "34471")).Value[0];
            Assert.Equal(("240 Oak Avenue, Cedar Hills, Florida, 34471", 100), (near.Address, near.Score));
            var (pipe, meters) = await Chain(near);
            Assert.Equal(CheckGasAvailabilityService.DistanceType.Guaranteed, gas.DistanceTypeFromDistance(meters));
            // A distance of about 85 to 95 metres falls in the guaranteed band.
            Assert.InRange(meters, 85, 95);
            var far = (await gas.GetAddressCandidates("900 Magnolia Drive", "Cedar Hills", "")).Value[0];
            Assert.Equal(CheckGasAvailabilityService.DistanceType.TooFar, gas.DistanceTypeFromDistance((await Chain(far)).Meters));
            var between = (await gas.GetAddressCandidates("415 Cypress Ln", "Cedar Hills", "34471")).Value[0];
            // Measured against the near address's pipe rather than this address's own chain, which
            // puts it in the possible band.
            var toMain = await gas.GetGeoLocationToPipeDistanceRequest(pipe, between.GeoPositionX, between.GeoPositionY);
            Assert.Equal(CheckGasAvailabilityService.DistanceType.Possible, gas.DistanceTypeFromDistance(toMain.Value));
            // An unknown street gives an empty list, not an error.
            Assert.Empty((await gas.GetAddressCandidates("12 Nowhere Road", "Cedar Hills", "34471")).Value);

            var here = await gas.GetReverseGeolocation(new Coordinates(29.1807, -82.1366));
            Assert.Equal(("240 Oak Avenue", "Cedar Hills", "Florida", "34471"), (here.Value?.Street, here.Value?.City, here.Value?.State, here.Value?.Zip));
            // A point outside the served area has no address and is an error.
            Assert.True((await gas.GetReverseGeolocation(new Coordinates(28.5, -81.4))).IsError);

            // A fresh ID picks out this order among all orders the state already holds.
            var id = Guid.NewGuid().ToString();
            var order = await gas.GenerateServiceOrderRequest(new GenerateServiceOrderRequest.Parameters
            {
                OrderRequestID = id, FullName = "Jane Doe", PhoneNumber = "(352)555-0100", Address = "240 Oak Avenue",
                City = "Cedar Hills", State = "Florida", Zip = "34471", CandidateSelectionGeometryX = near.GeoPositionX,
                CandidateSelectionGeometryY = near.GeoPositionY, Distance = meters,
                AddressType = GenerateServiceOrderRequest.AddressType.residential,
            });
            Assert.False(order.IsError);
            var stored = Assert.Single(portal.State.ServiceOrders, o => o.OrderRequestID == id);
            Assert.Equal(("240 Oak Avenue", "Guaranteed", "residential"), (stored.Address, stored.Availability, stored.AddressType));
            // Formatted invariantly to match the coordinates sent with decimal points despite the
            // comma culture.
            Assert.Equal(FormattableString.Invariant($"{near.GeoPositionX},{near.GeoPositionY}"), stored.CandidateSelectionGeometry);
        }
    }
}
