using System;
using Newtonsoft.Json;

namespace NORVELOR.BusinessLogic.Models
{
    public struct Coordinates : IEquatable<Coordinates>
    {
        /// <summary>
        /// Gets the latitude.
        /// </summary>
        /// <value>The latitude.</value>
        public double Latitude { get; private set; }

        /// <summary>
        /// Gets the longitude.
        /// </summary>
        /// <value>The longitude.</value>
        public double Longitude { get; private set; }

        /// <summary>
        /// Gets an empty point.
        /// </summary>
        /// <value>The point at latitude 0, longitude 0.</value>
        public static Coordinates Empty => new Coordinates(0f, 0f);

        /// <summary>
        /// Gets whether this position is in fact empty
        /// </summary>
        [JsonIgnore]
        public bool IsEmpty => (Math.Abs(this.Latitude) < double.Epsilon) && (Math.Abs(this.Longitude) < double.Epsilon);

        /// <summary>
        /// Gets whether this position is not "empty" or 0, 0.
        /// </summary>
        /// <value><c>true</c> if is not empty; otherwise, <c>false</c>.</value>
        [JsonIgnore]
        public bool IsNotEmpty => !this.IsEmpty;

        /// <summary>
        /// Lets Json.NET set the private setters through the constructor.
        /// </summary>
        [JsonConstructor]
        public Coordinates(double latitude = 0f, double longitude = 0f)
        {
            this.Latitude = latitude;
            this.Longitude = longitude;
        }

        public Coordinates Copy()
        {
            // The struct is already copied on assignment, so this returns a boxed copy unboxed
            // back.
            return (Coordinates) this.MemberwiseClone();
        }

        public bool Equals(Coordinates other)
        {
            // Below double.Epsilon means bitwise near-equality, so 0.1+0.2 and 0.3 are not equal
            // here.
            return Math.Abs(this.Latitude - other.Latitude) < double.Epsilon
                   && Math.Abs(this.Longitude - other.Longitude) < double.Epsilon;
        }

        public override int GetHashCode()
        {
            // Hash of the exact values; equal values give equal hashes since the Equals tolerance
            // admits only identical doubles in practice.
            return this.Latitude.GetHashCode() ^ this.Longitude.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return obj is Coordinates other && this.Equals(other);
        }
    }
}
