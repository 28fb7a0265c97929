/*
 * Turns the contact records received from the network into HTML snippets for display, grouping
 * them by their Type field. Records typed "location" become office entries, "service" records
 * become link entries, and "email" records are joined into one HTML string. The emergency contact
 * entry is built from fixed markup and ignores the records. Each call re-filters the stored list,
 * so output follows the input order.
 */
using NORVELOR.BusinessLogic.NetworkModels;
using System.Collections.Generic;
using System.Linq;

namespace NORVELOR.BusinessLogic.Services
{
    public class ContactContentComposer
    {
        public struct ContactModel
        {
            public string name;
            public string htmlText;
        }

        public struct OfficeLocationModel
        {
            public string name;
            public string htmlText;
        }

        public struct ServiceModel
        {
            public string name;
            public string htmlText;
        }

        /// <summary>
        /// The list is kept by reference, so changes the caller makes to it show up in the next
        /// composition call.
        /// </summary>
        private IList<ContactNetworkModel> networkModels;

        public ContactContentComposer(IList<ContactNetworkModel> networkModels)
        {
            this.networkModels = networkModels;
        }

        public List<ContactModel> ContactsModels()
        {
            return new List<ContactModel>()
            {
                new ContactModel(){ name = "Emergency", htmlText = EmergencyContactHtml() }
            };
        }

        public List<OfficeLocationModel> OfficeLocationsModels()
        {
            // Type is trimmed but compared case-sensitively, so " location " matches while
            // "Location" does not.
            return networkModels
                .Where(m => m.Type.Trim() == "location")
                .Select(m => new OfficeLocationModel() { name = m.Title, htmlText = OfficeLocationHtmlForNetworkModel(m) })
                .ToList();
        }

        public List<ServiceModel> ServicesModels()
        {
            return networkModels
                .Where(m => m.Type.Trim() == "service")
                .Select(m => new ServiceModel() { name = m.Title, htmlText = ServiceHtmlForNetworkModel(m) })
                .ToList();
        }

        public string EmailsHtml()
        {
            // Aggregate starts from an empty string, so with no email records the result is ""
            // rather than an exception.
            return networkModels
                .Where(m => m.Type.Trim() == "email")
                .Select(m => EmailHtmlForNetworkModel(m))
                .Aggregate("", (arg1, arg2) => arg1 + arg2);
        }

        private string OfficeLocationHtmlForNetworkModel(ContactNetworkModel networkModel)
        {
            // Interpolation renders a null field as an empty string, so a record without a Fax
            // still produces "Fax: " with nothing after it.
            return $@"<p><span class=""header"">Address</span><br/>{networkModel.Street}<br/>{networkModel.City}, {networkModel.State}</p><p><span class=""header"">Phones</span><br/>Main: {networkModel.Phone}<br/>Fax: {networkModel.Fax}</p><p><span class=""header"">Office Hours</span><br/>{networkModel.Hours}</p><p><a href=""{networkModel.MapURL}"">See Map</a></p>";
        }

        private string ServiceHtmlForNetworkModel(ContactNetworkModel networkModel)
        {
            return $@"<p><a href=""{networkModel.URL}"">{networkModel.URL}</a></p>";
        }

        private string EmailHtmlForNetworkModel(ContactNetworkModel networkModel)
        {
            return $@"<p>{networkModel.Title}: <a href=""{networkModel.Email}"">{networkModel.Email}</a></p>";
        }

        private string EmergencyContactHtml()
        {
            return $@"<p class=""header"">Emergency Response is Available 24/7</p><p>If you smell a distinct, rotten egg odor indicating a natural gas problem, leave the area immediately and call <a href=""#"">800-555-0199</a></p><br/><p>If you sense a more serious emergency, dial <a href=""#"">911</a></p>";
        }
    }
}
