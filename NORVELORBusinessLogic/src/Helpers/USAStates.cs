using System;
using System.Collections.Generic;

namespace NORVELOR.BusinessLogic.Helpers
{
    public class USAStates
    {
        /// <summary>
        /// A new list each call, so callers may change it freely.
        /// </summary>
        public static List<string> All()
        {
            // Order defines the indexes from IndexOfState; inserting or reordering shifts every
            // state after it. Multi-word names use underscores.
            return new List<string>
            {
                "Alabama",
                "Alaska",
                "Arizona",
                "Arkansas",
                "California",
                "Colorado",
                "Connecticut",
                "Delaware",
                "District_Of_Columbia",
                "Florida",
                "Georgia",
                "Hawaii",
                "Idaho",
                "Illinois",
                "Indiana",
                "Iowa",
                "Kansas",
                "Kentucky",
                "Louisiana",
                "Maine",
                "Maryland",
                "Massachusetts",
                "Michigan",
                "Minnesota",
                "Mississippi",
                "Missouri",
                "Montana",
                "Nebraska",
                "Nevada",
                "New_Hampshire",
                "New_Jersey",
                "New_Mexico",
                "New_York",
                "North_Carolina",
                "North_Dakota",
                "Ohio",
                "Oklahoma",
                "Oregon",
                "Pennsylvania",
                "Rhode_Island",
                "South_Carolina",
                "South_Dakota",
                "Tennessee",
                "Texas",
                "Utah",
                "Vermont",
                "Virginia",
                "Washington",
                "West_Virginia",
                "Wisconsin",
                "Wyoming"
            };
        }

        /// <summary>
        /// Get the index of the state in the All() composition needed to make dropdown menu call in the mvc website
        /// </summary>
        /// <example>Florida part of All composition and its index = 9. If removed from All composition then the index not needed is -1</example>
        public static int IndexOfState(string state)
        {
            // Exact, case-sensitive match, so "florida" or "New York" return -1.
            int index = USAStates.All().IndexOf(state);

            // Turns 0-based into 1-based, e.g. Alabama 1 and Florida 10, while not-found stays -1.
            return (index < 0) ? (index) : (index + 1);
        }
    }
}
