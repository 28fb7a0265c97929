/*
 * Implements INewsNetworkService without any network call. Every call reports success and returns
 * a new list holding one fixed news item.
 */
using NORVELOR.BusinessLogic.NetworkModels;
using NORVELOR.BusinessLogic.NetworkServices.Interfaces;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NORVELOR.BusinessLogic.NetworkServices.Mocks
{
    public class NewsNetworkServiceMock : INewsNetworkService
    {
        public IList<NewsNetworkModel> GetLatestNews(out NetworkServiceResult outResult)
        {
            outResult = new NetworkServiceResult(true, null);

            // A fresh list is built on each call, so callers may modify it without affecting later
            // calls.
            return new List<NewsNetworkModel>()
            {
                new NewsNetworkModel()
                {
                    // EventDate uses DateTime.Parse, which reads the text with the current
                    // culture's rules. Body is an HTML fragment with entities and CRLF breaks,
                    // meant for an HTML renderer.
                    Title = "A New Year, A New Look",
                    SubTitle = "NORVELOR Logo Changes",
                    EventDate = DateTime.Parse("October 01, 2014"),
                    Body = "<p>Congratulations to the following customers who were winners in&nbsp;our &ldquo;2014 Guess the Weight of the Pumpkin&rdquo; contest:</p>\r\n<p>1) Anna from our Cedar Hills Office</p>\r\n<p>2) Ben from our Pine Valley Office</p>\r\n<p>3) Carla from our Maple Grove Office</p>\r\n<p>Each of these three won a $25 credit to their gas account!&nbsp;&ldquo;Thank you&rdquo; also to our many customers who participated!</p>\r\n<p>Happy Thanksgiving to all of our customers!</p>\r\n<p><img src=\"http://www.cityservice.example/Content/Images/logo.png\" alt=\"\" width=\"257\" height=\"75\" /></p>",
                }
            };
        }
    }
}
