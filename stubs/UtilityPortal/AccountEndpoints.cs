// Replacement of the utility's portal and the ArcGIS services, for local runs: the portal's account/... calls
// (login, account, profile, paperless billing, bills and payments, saved payment methods, history, statements,
// consumption, rebates, content, comments, service orders), answered from the state and changing it.
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace UtilityPortal
{
    public static class AccountEndpoints
    {
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public static void Map(WebApplication app, PortalState s)
        {
            app.MapPost("/account/Login", async (HttpRequest r) => await WithBody(s, r, (st, _, b) => Login(st, b.Text("username"), b.Text("password")), authenticate: false));
            app.MapGet("/account/getaccountinfo", (HttpRequest r) => Locked(s, () => WithSession(s, r, session =>
                Portal.Envelope(AccountInfo(session.Customer, session.Location)))));
            app.MapPost("/account/AccProfile", async (HttpRequest r) => await WithBody(s, r, UpdateProfile));
            app.MapPut("/account/SetBillStatus", async (HttpRequest r) => await WithBody(s, r, SetBillStatus));
            app.MapGet("/account/GetBillForLocation", (HttpRequest r) => Locked(s, () => WithLocation(s, r, "locationID", BillForLocation)));
            // The account's saved methods, whichever location they were saved for: the app loads them once a page and
            // keeps them when another location is picked.
            app.MapGet("/account/GetPaymentProfiles", (HttpRequest r) => Locked(s, () => WithLocation(s, r, "locationID", (session, _) =>
                Results.Text(JsonSerializer.Serialize(session.Customer.PaymentProfiles, PortalState.Json),
                    "application/json; charset=utf-8"))));
            app.MapPost("/account/SavePaymentProfile", async (HttpRequest r) => await WithBody(s, r, SavePaymentProfile));
            app.MapPost("/account/DeletePaymentProfile", async (HttpRequest r) => await WithBody(s, r, DeletePaymentProfile));
            app.MapPost("/account/PayBill", async (HttpRequest r) => await WithBody(s, r, PayBill));
            app.MapPost("/account/PayBillWithProfile", async (HttpRequest r) => await WithBody(s, r, PayBillWithProfile));
            app.MapGet("/account/SubmitCommentsToCS", (HttpRequest r) => Locked(s, () => WithSession(s, r, session => SubmitComment(s, session, r.Query["msg"]))));
            app.MapGet("/account/GetBillingHistory", (HttpRequest r) => Locked(s, () => WithSession(s, r, session =>
                Portal.Envelope(new { Success = true, BillingHistory = History(session.Location) }))));
            app.MapGet("/account/GetBillingStatmentPDF", (HttpRequest r) => Locked(s, () => WithSession(s, r, session => StatementFile(s, session, r.Query["statmentID"]))));
            app.MapGet("/account/GetConsumptionData", (HttpRequest r) => Locked(s, () => WithLocation(s, r, "locationID", (session, l) => Consumption(l))));
            app.MapGet("/account/GetRebates", (HttpRequest r) => Locked(s, () => WithLocation(s, r, "locationId", Rebates)));
            app.MapGet("/account/GetRebateImage", (HttpRequest r) => Locked(s, () => WithSession(s, r, session => RebateImage(session, r))));
            app.MapGet("/account/GetFAQs", () => Portal.Envelope(new { Success = true, s.FAQs }));
            app.MapGet("/account/GetRamdomFAQ", () =>
            {
                var tip = s.Tips[Random.Shared.Next(s.Tips.Count)];
                return Portal.Envelope(new { tip.Title, tip.Body, Success = true });
            });
            app.MapGet("/account/news", () => Portal.Envelope(new { Success = true, News = s.News.OrderByDescending(n => n.EventDate) }));
            app.MapGet("/account/GetContacts", () => Portal.Envelope(new { Success = true, s.Contacts }));
            app.MapPost("/account/GenerateServiceOrder", async (HttpRequest r) => await WithBody(s, r, GenerateServiceOrder, authenticate: false));
        }

        private static IResult Locked(PortalState s, Func<IResult> answer)
        {
            lock (s)
            {
                return answer();
            }
        }

        /// <summary>
        /// The session the token names, if username and account number are its own.
        /// </summary>
        private static Session Authenticate(PortalState s, string token, string username, string accountNo)
        {
            if (token == null || !s.Sessions.TryGetValue(token, out var session))
            {
                return null;
            }
            var customer = session.Customer;
            return string.Equals(customer.UserName, username, StringComparison.OrdinalIgnoreCase) && customer.AccountNo == accountNo ? session : null;
        }

        private static IResult WithSession(PortalState s, HttpRequest r, Func<Session, IResult> answer)
        {
            var session = Authenticate(s, r.Query["token"], r.Query["username"], r.Query["accountNo"]);
            return session == null ? Portal.Refuse(401, "Invalid or expired session") : answer(session);
        }

        private static IResult WithLocation(PortalState s, HttpRequest r, string key, Func<Session, Location, IResult> answer)
        {
            return WithSession(s, r, session =>
            {
                var location = int.TryParse(r.Query[key], out var id) ? Owned(session, id) : null;
                return location == null ? Portal.Refuse(404, "Unknown location") : answer(session, location);
            });
        }

        private static async Task<IResult> WithBody(PortalState s, HttpRequest r, Func<PortalState, Session, Body, IResult> answer, bool authenticate = true)
        {
            var body = await Body.ReadAsync(r);
            if (body == null)
            {
                return Portal.Refuse(400, "The request body is not valid");
            }
            lock (s)
            {
                var session = authenticate ? Authenticate(s, body.Text("token"), body.Text("username"), body.Text("accountNo")) : null;
                return authenticate && session == null ? Portal.Refuse(401, "Invalid or expired session") : answer(s, session, body);
            }
        }

        private static Location Owned(Session session, int locationID)
        {
            return session.Customer.Locations.FirstOrDefault(l => l.LocationID == locationID);
        }

        private static IResult Login(PortalState s, string username, string password)
        {
            var customer = s.Customers.FirstOrDefault(c => string.Equals(c.UserName, username, StringComparison.OrdinalIgnoreCase));
            if (customer == null || customer.Password != password)
            {
                return Portal.Envelope(new { Success = false, Token = (string)null, UserName = (string)null, AccountNo = (string)null, LocationID = 0, Message = "Invalid user name or password" });
            }
            var session = new Session { Customer = customer, Location = customer.Locations[0], Created = PortalState.Now() };
            var token = Portal.NewKey(24);
            s.Sessions[token] = session;
            return Portal.Envelope(new { Success = true, Token = token, customer.UserName, customer.AccountNo, session.Location.LocationID, Message = "" });
        }

        /// <summary>
        /// The account info of the customer at the location: contact data, balances and dates from the ledger.
        /// </summary>
        private static Dictionary<string, object> AccountInfo(Customer c, Location l)
        {
            var lastBill = l.Bills.OrderBy(e => e.Date).LastOrDefault();
            var lastPayment = l.Payments.OrderBy(e => e.Date).LastOrDefault();
            return new Dictionary<string, object>
            {
                ["PrimaryPhoneID"] = c.PrimaryPhoneID,
                ["CustomerID"] = c.CustomerID,
                ["LocationID"] = l.LocationID,
                ["LocationNumber"] = l.LocationNumber,
                ["FName"] = c.FName,
                ["MName"] = c.MName,
                ["LName"] = c.LName,
                ["CompanyName"] = c.CompanyName,
                ["Email"] = c.Email,
                ["CustomerAdrs1"] = c.CustomerAdrs1,
                ["CustomerAdrs2"] = c.CustomerAdrs2,
                ["City"] = c.City,
                ["State"] = c.State,
                ["StateID"] = c.StateID,
                ["ZipCode"] = c.ZipCode,
                ["CountryName"] = c.CountryName,
                ["PrimaryPhoneAreaCode"] = c.PrimaryPhoneAreaCode,
                ["PrimaryPhoneNumber"] = c.PrimaryPhoneNumber,
                ["SecondaryPhoneAreaCode"] = c.SecondaryPhoneAreaCode,
                ["SecondaryPhoneNumber"] = c.SecondaryPhoneNumber,
                ["Balance"] = PortalState.Money(l.Balance),
                ["PastDue"] = PortalState.Money(l.PastDue),
                ["DueDate"] = lastBill?.DueDate ?? DateTime.MinValue,
                ["LastBillDate"] = lastBill?.Date ?? DateTime.MinValue,
                ["LastBillAmount"] = PortalState.Money(lastBill?.Amount ?? 0),
                ["LastPaymentDate"] = lastPayment?.Date ?? DateTime.MinValue,
                ["LastPaymentAmount"] = PortalState.Money(lastPayment?.Amount ?? 0),
                ["AccountStatus"] = c.AccountStatus,
                ["EletronicBill"] = l.EletronicBill,
                ["ShowEBillCampaign"] = l.ShowEBillCampaign,
                ["AskToChooseEbillOnly"] = l.AskToChooseEbillOnly,
                ["Success"] = true,
            };
        }

        private static IResult UpdateProfile(PortalState s, Session session, Body b)
        {
            var phone = Regex.Replace(b.Text("phone") ?? "", "[^0-9]", "");
            if (string.IsNullOrWhiteSpace(b.Text("address")) || string.IsNullOrWhiteSpace(b.Text("city"))
                || !Regex.IsMatch(b.Text("zip") ?? "", @"^\d{5}(-\d{4})?$")
                || !Regex.IsMatch(b.Text("email") ?? "", @"^[^@\s]+@[^@\s]+\.[^@\s]+$") || phone.Length != 10)
            {
                return Portal.Refuse(400, "Address, city, zip, email and a 10-digit phone are required");
            }
            var c = session.Customer;
            c.CustomerAdrs1 = b.Text("address");
            c.CustomerAdrs2 = b.Text("address2") ?? "";
            c.City = b.Text("city");
            c.State = b.Text("state");
            c.StateID = b.Int("stateId");
            c.ZipCode = b.Text("zip");
            c.CountryName = b.Text("country");
            c.PrimaryPhoneAreaCode = phone.Substring(0, 3);
            c.PrimaryPhoneNumber = phone;
            c.Email = b.Text("email");
            var location = session.Location;
            if (location.EletronicBill != b.Bool("eletronicBill"))
            {
                location.EletronicBill = b.Bool("eletronicBill");
                location.ShowEBillCampaign = false;
                location.AskToChooseEbillOnly = false;
            }
            var info = AccountInfo(c, location);
            info["AccountNo"] = c.AccountNo;
            return Portal.Envelope(info);
        }

        private static IResult SetBillStatus(PortalState s, Session session, Body b)
        {
            var c = session.Customer;
            var location = b.Int("customerID") == c.CustomerID ? c.Locations.FirstOrDefault(l => l.LocationNumber == b.Int("locationNumber")) : null;
            if (location == null)
            {
                return Portal.Refuse(404, "Unknown customer or location");
            }
            location.EletronicBill = b.Bool("eBillStatus");
            location.ShowEBillCampaign = false;
            location.AskToChooseEbillOnly = false;
            var info = AccountInfo(c, location);
            info["Message"] = location.EletronicBill ? "You are now enrolled in paperless billing." : "Your paper statements are resumed.";
            return Portal.Envelope(info);
        }

        private static IResult BillForLocation(Session session, Location l)
        {
            var locations = session.Customer.Locations.OrderBy(x => x == l ? 0 : 1)
                .Select(x => new { ID = x.LocationID, Address = $"{x.Address}, {x.City}" });
            return Portal.Envelope(new
            {
                Success = true,
                Locations = locations,
                l.LocationID,
                Balance = PortalState.Money(l.Balance),
                PastDue = PortalState.Money(l.PastDue),
                l.IsAutoPay,
            });
        }

        /// <summary>
        /// Why the card or bank account in the body cannot be used, or null when it can.
        /// </summary>
        private static string MethodError(Body b, bool payment)
        {
            var now = PortalState.Now();
            switch (b.Text("method"))
            {
                case "CC":
                    var month = b.Int("ccExpMonth");
                    if (!Luhn(Regex.Replace(b.Text("ccNumber") ?? "", "[^0-9]", "")))
                    {
                        return "The card number is not valid";
                    }
                    if (month < 1 || month > 12 || b.Int("ccExpYear") * 12 + month < now.Year * 12 + now.Month)
                    {
                        return "The card has expired";
                    }
                    return payment && !Regex.IsMatch(b.Text("ccCode") ?? "", @"^\d{3,4}$") ? "The security code is not valid" : null;
                case "ECHECK":
                    var aba = b.Text("routingNumber") ?? "";
                    if (!Regex.IsMatch(aba, @"^\d{9}$")
                        || (3 * (aba[0] + aba[3] + aba[6] - 3 * '0') + 7 * (aba[1] + aba[4] + aba[7] - 3 * '0') + (aba[2] + aba[5] + aba[8] - 3 * '0')) % 10 != 0)
                    {
                        return "The routing number is not valid";
                    }
                    return Regex.IsMatch(b.Text("accNumber") ?? "", @"^\d{4,17}$") ? null : "The account number is not valid";
                default:
                    return "Unknown payment method";
            }
        }

        private static bool Luhn(string digits)
        {
            if (digits.Length < 12 || digits.Length > 19)
            {
                return false;
            }
            var sum = 0;
            for (var i = 0; i < digits.Length; i++)
            {
                var d = digits[digits.Length - 1 - i] - '0';
                sum += i % 2 == 1 ? (d * 2 > 9 ? d * 2 - 9 : d * 2) : d;
            }
            return sum % 10 == 0;
        }

        private static string Masked(string number)
        {
            var digits = Regex.Replace(number ?? "", "[^0-9]", "");
            return "XXXX" + digits.Substring(Math.Max(0, digits.Length - 4));
        }

        private static IResult SavePaymentProfile(PortalState s, Session session, Body b)
        {
            var c = session.Customer;
            var location = Owned(session, b.Int("locationID"));
            if (location == null)
            {
                return Portal.Refuse(404, "Unknown location");
            }
            var error = MethodError(b, payment: false);
            if (error != null)
            {
                return Portal.Envelope(new { Success = false, Message = error });
            }
            var card = b.Text("method") == "CC";
            var number = Masked(card ? b.Text("ccNumber") : b.Text("accNumber"));
            if (c.PaymentProfiles.Any(p => p.Method == b.Text("method") && (card ? p.CCNumber : p.BankAcctNum) == number))
            {
                return Portal.Envelope(new { Success = true, Message = "This payment method is already saved" });
            }
            var allProfiles = s.Customers.SelectMany(x => x.PaymentProfiles).ToList();
            c.ProfileID ??= (s.Customers.Where(x => x.ProfileID != null).Select(x => int.Parse(x.ProfileID)).DefaultIfEmpty(800000).Max() + 1).ToString(Inv);
            var profile = new PaymentProfile
            {
                Type = card ? 1 : 2,
                PaymentProfileID = (allProfiles.Select(p => int.Parse(p.PaymentProfileID)).DefaultIfEmpty(900000).Max() + 1).ToString(Inv),
                ProfileID = c.ProfileID,
                CustomerID = c.CustomerID,
                LocationID = location.LocationID,
                AccountNo = c.AccountNo,
                Method = b.Text("method"),
                FName = b.Text("fName"),
                LName = b.Text("lName")?.Trim(),
                Address = b.Text("address"),
                Zip = b.Text("zip"),
                State = b.Text("state"),
            };
            if (card)
            {
                profile.CCNumber = number;
                profile.CCExpMonth = b.Int("ccExpMonth");
                profile.CCExpYear = b.Int("ccExpYear");
                profile.ExpDate = $"{profile.CCExpMonth:D2}/{profile.CCExpYear}";
            }
            else
            {
                profile.BankAbaCode = b.Text("routingNumber");
                profile.BankAcctNum = number;
                profile.BankAcctType = b.Text("accType");
                profile.BankName = b.Text("bankName");
                profile.NameInTheAccount = b.Text("bankAccName");
            }
            c.PaymentProfiles.Add(profile);
            return Portal.Envelope(new { Success = true, Message = "The payment method was saved" });
        }

        private static IResult DeletePaymentProfile(PortalState s, Session session, Body b)
        {
            var profiles = session.Customer.PaymentProfiles;
            var profile = profiles.FirstOrDefault(p => p.PaymentProfileID == b.Text("paymentProfileId") && p.ProfileID == b.Text("profileId"));
            if (Owned(session, b.Int("locationID")) == null || profile == null)
            {
                return Portal.Refuse(404, "Unknown payment method");
            }
            profiles.Remove(profile);
            return Portal.Envelope(new { Success = true, Message = "The payment method was removed" });
        }

        /// <summary>
        /// Records an approved payment in the location's ledger and tells its confirmation.
        /// </summary>
        private static IResult Charge(PortalState s, Location l, decimal amount)
        {
            var last = s.Customers.SelectMany(c => c.Locations).SelectMany(x => x.Ledger)
                .Where(e => e.Confirmation != null).Select(e => int.Parse(e.Confirmation.Substring(1))).DefaultIfEmpty(0).Max();
            var entry = new LedgerEntry { Date = PortalState.Now(), Type = "Payment", Amount = amount, Confirmation = $"P{last + 1:D6}" };
            l.Ledger.Add(entry);
            var message = $"Amount: ${amount.ToString("0.00", Inv)}, Confirmation: {entry.Confirmation}, Date: {entry.Date.ToString("MM/dd/yyyy", Inv)}";
            return Portal.Envelope(new { Success = true, Message = message });
        }

        private static IResult PayBill(PortalState s, Session session, Body b)
        {
            var location = Owned(session, b.Int("locationID"));
            if (location == null)
            {
                return Portal.Refuse(404, "Unknown location");
            }
            var amount = b.Decimal("payAmount");
            var error = amount <= 0 ? "The amount must be more than zero" : MethodError(b, payment: true);
            if (error == null && b.Text("method") == "CC" && s.DeclinedCards.Contains(Regex.Replace(b.Text("ccNumber"), "[^0-9]", "")))
            {
                error = "The card was declined";
            }
            return error != null ? Portal.Envelope(new { Success = false, Message = error }) : Charge(s, location, amount);
        }

        private static IResult PayBillWithProfile(PortalState s, Session session, Body b)
        {
            var location = Owned(session, b.Int("locationID"));
            if (location == null)
            {
                return Portal.Refuse(404, "Unknown location");
            }
            var amount = b.Decimal("payAmount");
            var profile = session.Customer.PaymentProfiles.FirstOrDefault(p => p.PaymentProfileID == b.Text("paymentProfileID") && p.ProfileID == b.Text("profileID"));
            var now = PortalState.Now();
            var error = amount <= 0 ? "The amount must be more than zero"
                : profile == null ? "The saved payment method was not found"
                : profile.Type == 1 && profile.CCExpYear * 12 + profile.CCExpMonth < now.Year * 12 + now.Month ? "The saved card has expired"
                : null;
            return error != null ? Portal.Envelope(new { Success = false, Message = error }) : Charge(s, location, amount);
        }

        private static IResult SubmitComment(PortalState s, Session session, string message)
        {
            if (string.IsNullOrWhiteSpace(message))
            {
                return Portal.Refuse(400, "The comment is empty");
            }
            s.Comments.Add(new Comment { AccountNo = session.Customer.AccountNo, UserName = session.Customer.UserName, Time = PortalState.Now(), Text = message });
            return Portal.Envelope(new { Success = true, Message = "Thank you for your feedback!" });
        }

        /// <summary>
        /// The location's ledger, newest first, each row with the balance after it.
        /// </summary>
        private static IEnumerable<object> History(Location l)
        {
            var balance = 0m;
            var rows = new List<object>();
            foreach (var e in l.Ledger.OrderBy(e => e.Date))
            {
                balance += e.Type == "Bill" ? e.Amount : -e.Amount;
                rows.Add(new
                {
                    TransactionDate = e.Date,
                    e.Type,
                    Amount = PortalState.Money(e.Amount),
                    Balance = PortalState.Money(balance),
                    StatementURL = "",
                    e.StatementID,
                });
            }
            rows.Reverse();
            return rows;
        }

        private static IResult StatementFile(PortalState s, Session session, string statementID)
        {
            var id = int.TryParse(statementID, out var n) ? n : 0;
            var location = session.Customer.Locations.FirstOrDefault(l => l.Bills.Any(e => e.StatementID == id));
            if (id == 0 || location == null)
            {
                return Portal.Refuse(404, "Unknown statement");
            }
            var file = $"Statements/{id}-{Portal.NewKey(8)}.pdf";
            s.StatementFiles[file] = (session.Customer, location, location.Bills.First(e => e.StatementID == id));
            return Portal.Envelope(new { Success = true, File = file });
        }

        private static IResult Consumption(Location l)
        {
            var max = Math.Max(1, l.Consumption.Select(x => x.ConsumptionData).DefaultIfEmpty(0).Max());
            return Portal.Envelope(new
            {
                Success = true,
                l.Consumption,
                MaxConsumptionValue = (double)max,
                ValueScale = Enumerable.Range(0, 5).Select(i => new { value = (int)Math.Round(max * i / 4.0) }),
            });
        }

        /// <summary>
        /// The location's rebates; Data is the JSON text of the list, as the portal sends it.
        /// </summary>
        private static IResult Rebates(Session session, Location l)
        {
            var c = session.Customer;
            var list = l.Rebates.Select(x => new
            {
                x.ID,
                x.Amount,
                CustomerAccountNumber = c.AccountNo,
                CustomerUserName = c.UserName,
                x.Manufacturer,
                x.Model,
                x.Serial,
                x.ServiceType,
                x.Status,
                x.CreatedDate,
                x.UpdatedDate,
                x.UpdatedBy,
                RebatesImages = x.Images.Select(i => new { CustomerAccountNumber = c.AccountNo, i.FileName, i.Id, RebateID = x.ID }),
            });
            return Portal.Envelope(JsonSerializer.Serialize(list, PortalState.Json));
        }

        /// <summary>
        /// The address of the image, as plain text, on the host the request came to.
        /// </summary>
        private static IResult RebateImage(Session session, HttpRequest r)
        {
            string name = r.Query["filename"];
            var owned = session.Customer.Locations.SelectMany(l => l.Rebates).SelectMany(x => x.Images).Any(i => i.FileName == name);
            return owned ? Results.Text($"{r.Scheme}://{r.Host}/RebateImages/{name}", "text/plain") : Portal.Refuse(404, "Unknown image");
        }

        /// <summary>
        /// Stores the order once per OrderRequestID, with the availability class of its distance to a gas main.
        /// </summary>
        private static IResult GenerateServiceOrder(PortalState s, Session none, Body b)
        {
            var existing = s.ServiceOrders.FirstOrDefault(o => o.OrderRequestID == b.Text("OrderRequestID"));
            if (existing != null)
            {
                return Portal.Envelope(new { Success = true, existing.ServiceOrderID });
            }
            JsonObject request;
            try
            {
                request = JsonNode.Parse(b.Text("JsonRequest") ?? "", new JsonNodeOptions { PropertyNameCaseInsensitive = true }) as JsonObject;
            }
            catch (JsonException)
            {
                request = null;
            }
            string Field(string name) => request?[name] is JsonValue v && v.TryGetValue(out string text) ? text : null;
            var phone = Regex.Replace(Field("PhoneNumber") ?? "", "[^0-9]", "");
            if (string.IsNullOrEmpty(b.Text("OrderRequestID")) || new[] { "FullName", "Address", "City", "Zip" }.Any(f => string.IsNullOrWhiteSpace(Field(f)))
                || (phone.Length != 0 && phone.Length != 10))
            {
                return Portal.Refuse(400, "Name, address, city, zip and a 10-digit phone (or none) are required");
            }
            var distance = request["Distance"] is JsonValue d && d.TryGetValue(out double meters) ? meters : double.NaN;
            var point = Field("CandidateSelectionGeometry");
            var order = new ServiceOrder
            {
                OrderRequestID = b.Text("OrderRequestID"),
                ServiceOrderID = $"SO-{s.ServiceOrders.Count + 1:D6}",
                Created = PortalState.Now(),
                FullName = Field("FullName"),
                PhoneNumber = Field("PhoneNumber"),
                Email = Field("Email"),
                Address = Field("Address"),
                City = Field("City"),
                State = Field("State"),
                Zip = Field("Zip"),
                CandidateSelectionGeometry = point,
                Distance = distance,
                AddressType = Field("AddressType")?.ToLowerInvariant(),
                Availability = point == null || point == "0,0" ? "Unknown" : distance < 151 ? "Guaranteed" : distance < 301 ? "Possible" : "TooFar",
            };
            s.ServiceOrders.Add(order);
            return Portal.Envelope(new { Success = true, order.ServiceOrderID });
        }
    }
}
