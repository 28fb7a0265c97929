// Replacement of the utility's portal and the ArcGIS services, for local runs: the server's state, loaded from
// data.json at start and kept in memory (customers, their locations and ledgers, content, addresses, gas mains).
using System.Globalization;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace UtilityPortal
{
    /// <summary>
    /// Everything the server knows. Handlers lock on it while they read or change it.
    /// </summary>
    public class PortalState
    {
        /// <summary>
        /// PascalCase names as declared, no \u escapes (the payment profiles' client strips backslashes), NaN allowed.
        /// </summary>
        public static readonly JsonSerializerOptions Json = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
            ReadCommentHandling = JsonCommentHandling.Skip,
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
            NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals,
        };

        public List<Customer> Customers { get; set; }
        public List<string> DeclinedCards { get; set; }
        public List<Article> FAQs { get; set; }
        public List<Article> Tips { get; set; }
        public List<NewsItem> News { get; set; }
        public JsonArray Contacts { get; set; }
        public List<Place> Addresses { get; set; }
        public List<GasMain> GasMains { get; set; }
        public List<string> Tariff { get; set; }

        /// <summary>
        /// Logged-in sessions by token.
        /// </summary>
        [JsonIgnore]
        public Dictionary<string, Session> Sessions { get; } = new Dictionary<string, Session>();

        /// <summary>
        /// Statement files handed out by GetBillingStatmentPDF, by their file name.
        /// </summary>
        [JsonIgnore]
        public Dictionary<string, (Customer Customer, Location Location, LedgerEntry Bill)> StatementFiles { get; } = new Dictionary<string, (Customer, Location, LedgerEntry)>();

        /// <summary>
        /// Comments sent through SubmitCommentsToCS.
        /// </summary>
        [JsonIgnore]
        public List<Comment> Comments { get; } = new List<Comment>();

        /// <summary>
        /// Orders sent through GenerateServiceOrder.
        /// </summary>
        [JsonIgnore]
        public List<ServiceOrder> ServiceOrders { get; } = new List<ServiceOrder>();

        public static PortalState Load(string path)
        {
            return JsonSerializer.Deserialize<PortalState>(File.ReadAllText(path), Json);
        }

        /// <summary>
        /// The current time without a zone, so it is written without an offset.
        /// </summary>
        public static DateTime Now()
        {
            return DateTime.SpecifyKind(DateTime.Now, DateTimeKind.Unspecified);
        }

        /// <summary>
        /// "$1,234.50", or "-$12.50" for a credit.
        /// </summary>
        public static string Money(decimal value)
        {
            return (value < 0 ? "-$" : "$") + Math.Abs(value).ToString("N2", CultureInfo.InvariantCulture);
        }
    }

    public class Session
    {
        public Customer Customer { get; set; }
        public Location Location { get; set; }
        public DateTime Created { get; set; }
    }

    public class Customer
    {
        public int CustomerID { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string AccountNo { get; set; }
        public string ProfileID { get; set; }
        public string FName { get; set; }
        public string MName { get; set; }
        public string LName { get; set; }
        public string CompanyName { get; set; }
        public string Email { get; set; }
        public int PrimaryPhoneID { get; set; }
        public string PrimaryPhoneAreaCode { get; set; }
        public string PrimaryPhoneNumber { get; set; }
        public string SecondaryPhoneAreaCode { get; set; }
        public string SecondaryPhoneNumber { get; set; }
        public string CustomerAdrs1 { get; set; }
        public string CustomerAdrs2 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public int StateID { get; set; }
        public string ZipCode { get; set; }
        public string CountryName { get; set; }
        public string AccountStatus { get; set; }
        public List<Location> Locations { get; set; }
        public List<PaymentProfile> PaymentProfiles { get; set; }
    }

    /// <summary>
    /// A service location with its ledger: balances are derived from the bills and payments in it.
    /// </summary>
    public class Location
    {
        public int LocationID { get; set; }
        public int LocationNumber { get; set; }
        public string Address { get; set; }
        public string City { get; set; }
        public bool IsAutoPay { get; set; }
        public bool EletronicBill { get; set; }
        public bool ShowEBillCampaign { get; set; }
        public bool AskToChooseEbillOnly { get; set; }
        public List<LedgerEntry> Ledger { get; set; }
        public List<Reading> Consumption { get; set; }
        public List<Rebate> Rebates { get; set; }

        public IEnumerable<LedgerEntry> Bills => Ledger.Where(e => e.Type == "Bill");

        public IEnumerable<LedgerEntry> Payments => Ledger.Where(e => e.Type == "Payment");

        public decimal Balance => Bills.Sum(e => e.Amount) - Payments.Sum(e => e.Amount);

        /// <summary>
        /// What is left unpaid of the bills whose due date has passed.
        /// </summary>
        public decimal PastDue
        {
            get
            {
                var overdue = Bills.Where(e => e.DueDate < PortalState.Now().Date).Sum(e => e.Amount) - Payments.Sum(e => e.Amount);
                return Math.Max(0, Math.Min(overdue, Balance));
            }
        }
    }

    public class LedgerEntry
    {
        public DateTime Date { get; set; }
        public string Type { get; set; }
        public decimal Amount { get; set; }
        public int StatementID { get; set; }
        public DateTime? DueDate { get; set; }
        public string Period { get; set; }
        public string Confirmation { get; set; }
    }

    public class Reading
    {
        public string TranDate { get; set; }
        public int ConsumptionData { get; set; }
    }

    public class Rebate
    {
        public int ID { get; set; }
        public decimal Amount { get; set; }
        public string Manufacturer { get; set; }
        public string Model { get; set; }
        public string Serial { get; set; }
        public string ServiceType { get; set; }
        public string Status { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime? UpdatedDate { get; set; }
        public string UpdatedBy { get; set; }
        public List<RebateImage> Images { get; set; }
    }

    public class RebateImage
    {
        public int Id { get; set; }
        public string FileName { get; set; }
    }

    /// <summary>
    /// A saved payment method as GetPaymentProfiles lists it: masked numbers, no security code.
    /// </summary>
    public class PaymentProfile
    {
        public int Type { get; set; }
        public string PaymentProfileID { get; set; }
        public string ProfileID { get; set; }
        public int CustomerID { get; set; }
        public int LocationID { get; set; }
        public string AccountNo { get; set; }
        public string Method { get; set; }
        public string FName { get; set; }
        public string LName { get; set; }
        public string Address { get; set; }
        public string Zip { get; set; }
        public string State { get; set; }
        public string CCNumber { get; set; }
        public int CCExpMonth { get; set; }
        public int CCExpYear { get; set; }
        public string ExpDate { get; set; }
        public string BankAbaCode { get; set; }
        public string BankAcctNum { get; set; }
        public string BankAcctType { get; set; }
        public string BankName { get; set; }
        public string NameInTheAccount { get; set; }
    }

    public class Article
    {
        public string Title { get; set; }
        public string Body { get; set; }
    }

    public class NewsItem
    {
        public string Title { get; set; }
        public string SubTitle { get; set; }
        public string Body { get; set; }
        public DateTime EventDate { get; set; }
    }

    /// <summary>
    /// An address point of the geocoder, in WGS84 longitude (X) and latitude (Y).
    /// </summary>
    public class Place
    {
        public string Address { get; set; }
        public string City { get; set; }
        public string Region { get; set; }
        public string Postal { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
    }

    /// <summary>
    /// A gas main of the map's layer 10: one polyline of [longitude, latitude] points.
    /// </summary>
    public class GasMain
    {
        public int ID { get; set; }
        public double PipeSize { get; set; }
        public List<double[]> Path { get; set; }
    }

    public class Comment
    {
        public string AccountNo { get; set; }
        public string UserName { get; set; }
        public DateTime Time { get; set; }
        public string Text { get; set; }
    }

    public class ServiceOrder
    {
        public string OrderRequestID { get; set; }
        public string ServiceOrderID { get; set; }
        public DateTime Created { get; set; }
        public string FullName { get; set; }
        public string PhoneNumber { get; set; }
        public string Email { get; set; }
        public string Address { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Zip { get; set; }
        public string CandidateSelectionGeometry { get; set; }
        public double Distance { get; set; }
        public string AddressType { get; set; }
        public string Availability { get; set; }
    }
}
