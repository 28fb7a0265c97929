// Replacement of the utility's portal and the ArcGIS services, for local runs: the geocoder (address candidates,
// reverse geocode) over the addresses in the data, and the geometry and map services (buffer, gas-main query,
// distance) computed from coordinates and the gas mains in the data.
using System.Globalization;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace UtilityPortal
{
    public static class GisEndpoints
    {
        private const double EarthRadius = 6371008.8;
        private const double MercatorRadius = 6378137;
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        private static readonly Dictionary<string, string> Abbreviations = new Dictionary<string, string>
        {
            ["street"] = "st", ["avenue"] = "ave", ["av"] = "ave", ["drive"] = "dr", ["road"] = "rd", ["lane"] = "ln",
            ["boulevard"] = "blvd", ["court"] = "ct", ["place"] = "pl", ["circle"] = "cir",
            ["north"] = "n", ["south"] = "s", ["east"] = "e", ["west"] = "w",
        };

        public static void Map(WebApplication app, PortalState s)
        {
            const string geocode = "/arcgis/rest/services/World/GeocodeServer/";
            const string geometry = "/arcgis/rest/services/Utilities/Geometry/GeometryServer/";
            // Only Address, City and Postal are read here. The World geocoder also takes
            // parameters such as SingleLine, outFields and maxLocations, and it searches its own
            // address data. This stub matches only the addresses in PortalState, returns every
            // candidate scoring 50 or more, and gives each one empty attributes.
            app.MapGet(geocode + "findAddressCandidates", (HttpRequest r) => Candidates(s, r.Query["Address"], r.Query["City"], r.Query["Postal"]));
            app.MapGet(geocode + "reverseGeocode", (HttpRequest r) => Reverse(s, r.Query["location"], r.Query["distance"]));
            // Only geometries and distances are read, and each must be plain comma-separated
            // numbers: one "x,y" point and one distance. Any inSR, bufferSR, outSR or unit is
            // ignored, so the point is always taken as lon/lat and the distance as Web Mercator
            // units. The GeometryServer buffer, unlike this stub, accepts several geometries and
            // distances and honours those parameters.
            app.MapGet(geometry + "buffer", (HttpRequest r) => Buffer(r.Query["geometries"], r.Query["distances"]));
            // Only the form's geometry is read, as a polygon with rings. Parameters such as where,
            // outFields, spatialRel and returnGeometry are ignored, so every gas main meeting the
            // polygon comes back with OBJECTID, PipeSize and its path, sorted by distance to the
            // ring's mean vertex rather than in the service's own order.
            app.MapPost("/arcgis/rest/services/District_Map/MapServer/10/query", async (HttpRequest r) => Query(s, (await r.ReadFormAsync())["geometry"]));
            app.MapPost(geometry + "distance", async (HttpRequest r) =>
            {
                var form = await r.ReadFormAsync();
                return Distance(form["geometry1"], form["geometry2"]);
            });
            // Both GET and POST read only geometry1, which must be a polyline, and geometry2,
            // which must be a point. Any sr, distanceUnit or geodesic parameter is ignored, and
            // the answer is always in meters from a plane tangent at the point, where the
            // GeometryServer distance operation measures in the requested unit and mode.
            app.MapGet(geometry + "distance", (HttpRequest r) => Distance(r.Query["geometry1"], r.Query["geometry2"]));
        }

        private static IResult Json(object value, int status = 200)
        {
            return Results.Json(value, PortalState.Json, "application/json; charset=utf-8", status);
        }

        private static IResult Error(string details)
        {
            return Json(new { error = new { code = 400, message = "Unable to complete operation.", details = new[] { details } } }, 400);
        }

        /// <summary>
        /// Lower-case words, street types abbreviated, punctuation dropped.
        /// </summary>
        private static List<string> Words(string text)
        {
            return Regex.Replace((text ?? "").ToLowerInvariant(), "[^a-z0-9 ]", " ")
                .Split(' ', StringSplitOptions.RemoveEmptyEntries)
                .Select(w => Abbreviations.TryGetValue(w, out var a) ? a : w).ToList();
        }

        /// <summary>
        /// Scores each address point by the words it shares with the typed street (the house number must agree),
        /// less 10 for another city or zip; weak matches are dropped, best first.
        /// </summary>
        private static IResult Candidates(PortalState s, string address, string city, string postal)
        {
            var typed = Words(address);
            if (typed.Count == 0)
            {
                return Error("Address is required.");
            }
            var candidates = new List<(double Score, Place Place)>();
            foreach (var place in s.Addresses)
            {
                var words = Words(place.Address);
                if (char.IsDigit(typed[0][0]) && typed[0] != words[0])
                {
                    continue;
                }
                var score = 100.0 * typed.Intersect(words).Count() / typed.Union(words).Count();
                score -= !string.IsNullOrWhiteSpace(city) && string.Join(" ", Words(city)) != string.Join(" ", Words(place.City)) ? 10 : 0;
                score -= !string.IsNullOrWhiteSpace(postal) && postal.Trim() != place.Postal ? 10 : 0;
                if (score >= 50)
                {
                    candidates.Add((Math.Round(score, 2), place));
                }
            }
            return Json(new
            {
                spatialReference = new { wkid = 4326, latestWkid = 4326 },
                candidates = candidates.OrderByDescending(c => c.Score).Select(c => new
                {
                    address = $"{c.Place.Address}, {c.Place.City}, {c.Place.Region}, {c.Place.Postal}",
                    location = new { x = c.Place.X, y = c.Place.Y },
                    score = c.Score,
                    attributes = new { },
                }),
            });
        }

        /// <summary>
        /// The nearest address point within the distance (meters, quotes stripped) of "lon,lat".
        /// </summary>
        private static IResult Reverse(PortalState s, string location, string distance)
        {
            var point = Numbers(location);
            if (point.Count != 2)
            {
                return Error("Invalid location.");
            }
            var limit = double.TryParse((distance ?? "").Trim('\'', '"'), NumberStyles.Float, Inv, out var d) ? d : 100;
            var nearest = s.Addresses.Select(p => (Place: p, Meters: Meters(point[0], point[1], p.X, p.Y)))
                .Where(p => p.Meters <= limit).OrderBy(p => p.Meters).Select(p => p.Place).FirstOrDefault();
            if (nearest == null)
            {
                // As the geocoder answers when nothing is near: 200 with an error object and no address.
                return Json(new { error = new { code = 400, message = "Cannot perform query. Invalid query parameters.", details = new[] { "Unable to find address for the specified location." } } });
            }
            return Json(new
            {
                address = new
                {
                    Match_addr = $"{nearest.Address}, {nearest.City}, {nearest.Region}, {nearest.Postal}",
                    LongLabel = $"{nearest.Address}, {nearest.City}, {nearest.Region}, {nearest.Postal}, USA",
                    nearest.Address,
                    nearest.City,
                    nearest.Region,
                    nearest.Postal,
                    CountryCode = "USA",
                },
                location = new { x = nearest.X, y = nearest.Y, spatialReference = new { wkid = 4326 } },
            });
        }

        private static List<double> Numbers(string text)
        {
            var values = new List<double>();
            foreach (var part in (text ?? "").Split(','))
            {
                if (!double.TryParse(part, NumberStyles.Float, Inv, out var v))
                {
                    return new List<double>();
                }
                values.Add(v);
            }
            return values;
        }

        /// <summary>
        /// A circle of the distance around the point in Web Mercator (3857) units, back in lon/lat: one closed,
        /// clockwise ring of 64 vertices.
        /// </summary>
        private static IResult Buffer(string geometries, string distances)
        {
            var point = Numbers(geometries);
            var radius = Numbers(distances);
            if (point.Count != 2 || radius.Count != 1)
            {
                return Error("Invalid geometries or distances.");
            }
            var x = MercatorRadius * point[0] * Math.PI / 180;
            var y = MercatorRadius * Math.Log(Math.Tan(Math.PI / 4 + point[1] * Math.PI / 360));
            var ring = new List<double[]>();
            for (var i = 0; i <= 64; i++)
            {
                var t = 2 * Math.PI * (i % 64) / 64;
                var px = x + radius[0] * Math.Sin(t);
                var py = y + radius[0] * Math.Cos(t);
                ring.Add(new[]
                {
                    Math.Round(px / MercatorRadius * 180 / Math.PI, 8),
                    Math.Round((2 * Math.Atan(Math.Exp(py / MercatorRadius)) - Math.PI / 2) * 180 / Math.PI, 8),
                });
            }
            return Json(new { geometryType = "esriGeometryPolygon", geometries = new[] { new { rings = new[] { ring } } } });
        }

        /// <summary>
        /// [[x, y], ...] from a JSON array, or null.
        /// </summary>
        private static List<double[]> Points(JsonNode node)
        {
            return (node as JsonArray)?.Select(p => (p as JsonArray)?.Select(v => v.GetValue<double>()).ToArray())
                .Where(p => p != null && p.Length >= 2).ToList();
        }

        /// <summary>
        /// The gas mains whose polyline intersects the polygon, nearest to its centre first.
        /// </summary>
        private static IResult Query(PortalState s, string geometry)
        {
            List<double[]> ring;
            try
            {
                ring = Points(JsonNode.Parse(geometry ?? "")?["rings"]?[0]);
            }
            catch (Exception ex) when (ex is System.Text.Json.JsonException || ex is InvalidOperationException || ex is FormatException)
            {
                ring = null;
            }
            if (ring == null || ring.Count < 3)
            {
                return Error("Invalid geometry.");
            }
            var cx = ring.Average(p => p[0]);
            var cy = ring.Average(p => p[1]);
            var features = s.GasMains.Where(m => Intersects(ring, m.Path))
                .OrderBy(m => PathMeters(cx, cy, m.Path))
                .Select(m => new { attributes = new { OBJECTID = m.ID, m.PipeSize }, geometry = new { paths = new[] { m.Path } } });
            return Json(new
            {
                displayFieldName = "",
                geometryType = "esriGeometryPolyline",
                spatialReference = new { wkid = 4326, latestWkid = 4326 },
                fields = new[]
                {
                    new { name = "OBJECTID", type = "esriFieldTypeOID", alias = "OBJECTID" },
                    new { name = "PipeSize", type = "esriFieldTypeDouble", alias = "PipeSize" },
                },
                features,
            });
        }

        private static bool Inside(List<double[]> ring, double[] p)
        {
            var inside = false;
            for (int i = 0, j = ring.Count - 1; i < ring.Count; j = i++)
            {
                if ((ring[i][1] > p[1]) != (ring[j][1] > p[1])
                    && p[0] < (ring[j][0] - ring[i][0]) * (p[1] - ring[i][1]) / (ring[j][1] - ring[i][1]) + ring[i][0])
                {
                    inside = !inside;
                }
            }
            return inside;
        }

        private static double Cross(double[] a, double[] b, double[] c)
        {
            return (b[0] - a[0]) * (c[1] - a[1]) - (b[1] - a[1]) * (c[0] - a[0]);
        }

        private static bool Crosses(double[] a, double[] b, double[] c, double[] d)
        {
            return Cross(a, b, c) * Cross(a, b, d) <= 0 && Cross(c, d, a) * Cross(c, d, b) <= 0;
        }

        private static bool Intersects(List<double[]> ring, List<double[]> path)
        {
            if (path.Any(p => Inside(ring, p)))
            {
                return true;
            }
            for (var i = 0; i + 1 < path.Count; i++)
            {
                for (var j = 0; j + 1 < ring.Count; j++)
                {
                    if (Crosses(path[i], path[i + 1], ring[j], ring[j + 1]))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Meters between two lon/lat points (haversine).
        /// </summary>
        private static double Meters(double x1, double y1, double x2, double y2)
        {
            var dLat = (y2 - y1) * Math.PI / 180;
            var dLon = (x2 - x1) * Math.PI / 180;
            var a = Math.Pow(Math.Sin(dLat / 2), 2) + Math.Cos(y1 * Math.PI / 180) * Math.Cos(y2 * Math.PI / 180) * Math.Pow(Math.Sin(dLon / 2), 2);
            return 2 * EarthRadius * Math.Asin(Math.Sqrt(a));
        }

        /// <summary>
        /// Meters from the point to the nearest segment of the path, on a plane tangent at the point (exact enough
        /// at the scale of a gas main); NaN for an empty path.
        /// </summary>
        private static double PathMeters(double x, double y, List<double[]> path)
        {
            if (path.Count == 0)
            {
                return double.NaN;
            }
            var kx = Math.Cos(y * Math.PI / 180) * EarthRadius * Math.PI / 180;
            var ky = EarthRadius * Math.PI / 180;
            var best = double.PositiveInfinity;
            for (var i = 0; i < path.Count; i++)
            {
                var b = path[Math.Min(i + 1, path.Count - 1)];
                double ax = (path[i][0] - x) * kx, ay = (path[i][1] - y) * ky, bx = (b[0] - x) * kx, by = (b[1] - y) * ky;
                double dx = bx - ax, dy = by - ay, length = dx * dx + dy * dy;
                var t = length == 0 ? 0 : Math.Clamp(-(ax * dx + ay * dy) / length, 0, 1);
                best = Math.Min(best, Math.Sqrt(Math.Pow(ax + t * dx, 2) + Math.Pow(ay + t * dy, 2)));
            }
            return best;
        }

        /// <summary>
        /// Geodesic meters from the point (geometry2) to the nearest path of the polyline (geometry1); NaN when the
        /// polyline has no points.
        /// </summary>
        private static IResult Distance(string geometry1, string geometry2)
        {
            List<List<double[]>> paths;
            double? x, y;
            try
            {
                paths = (JsonNode.Parse(geometry1 ?? "")?["geometry"]?["paths"] as JsonArray)?.Select(p => Points(p)).ToList();
                var point = JsonNode.Parse(geometry2 ?? "")?["geometry"];
                x = point?["x"]?.GetValue<double>();
                y = point?["y"]?.GetValue<double>();
            }
            catch (Exception ex) when (ex is System.Text.Json.JsonException || ex is InvalidOperationException || ex is FormatException)
            {
                paths = null;
                x = y = null;
            }
            if (paths == null || paths.Contains(null) || x == null || y == null)
            {
                return Error("Invalid geometry1 or geometry2.");
            }
            var meters = paths.Where(p => p.Count > 0).Select(p => PathMeters(x.Value, y.Value, p)).DefaultIfEmpty(double.NaN).Min();
            return Json(new { distance = Math.Round(meters, 3) });
        }
    }
}
