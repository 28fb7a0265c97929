/*
 * One news item; Body may hold HTML, as the mock's sample shows.
 */
using System;

namespace NORVELOR.BusinessLogic.NetworkModels
{
    public class NewsNetworkModel
    {
        public string Title { get; set; }

        public string SubTitle { get; set; }

        public string Body { get; set; }

        public DateTime EventDate { get; set; }
    }
}
