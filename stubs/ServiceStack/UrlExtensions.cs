// Stands in for ServiceStack's request-to-URL mapping (ToUrl): the route comes from the request's [Route] attributes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace ServiceStack
{
    public static class UrlExtensions
    {
        private static readonly Regex Slot = new Regex(@"\{(\w+)\}");

        /// <summary>The verb a request declares through IGet/IPut/IDelete; POST otherwise.</summary>
        public static string GetHttpMethod(object request) =>
            request is IGet ? "GET" : request is IPut ? "PUT" : request is IDelete ? "DELETE" : "POST";

        public static string ToUrl(this object request) => ToUrl(request, GetHttpMethod(request));

        /// <summary>
        /// The route with the most slots that the request's values can all fill, slots escaped; GET and DELETE
        /// carry the other non-null properties as query string.
        /// </summary>
        public static string ToUrl(this object request, string httpMethod)
        {
            var values = GetValues(request);
            var route = request.GetType().GetCustomAttributes<RouteAttribute>(true)
                .Select(r => new { r.Path, Slots = Slot.Matches(r.Path).Cast<Match>().Select(m => m.Groups[1].Value).ToList() })
                .Where(r => r.Slots.All(values.ContainsKey))
                .OrderByDescending(r => r.Slots.Count).FirstOrDefault();
            if (route == null)
                throw new InvalidOperationException($"No route of {request.GetType().Name} can be filled from its values.");

            var url = Slot.Replace(route.Path, m => Uri.EscapeDataString(Format(values[m.Groups[1].Value])));
            if (httpMethod == "GET" || httpMethod == "DELETE")
            {
                var query = values.Where(v => !route.Slots.Contains(v.Key, StringComparer.OrdinalIgnoreCase))
                    .Select(v => Uri.EscapeDataString(v.Key) + "=" + Uri.EscapeDataString(Format(v.Value))).ToList();
                if (query.Count > 0)
                    url += "?" + string.Join("&", query);
            }
            return url;
        }

        /// <summary>The request's readable public properties that have a value.</summary>
        internal static Dictionary<string, object> GetValues(object request) =>
            request.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.GetIndexParameters().Length == 0)
                .Select(p => new { p.Name, Value = p.GetValue(request) })
                .Where(p => p.Value != null)
                .ToDictionary(p => p.Name, p => p.Value, StringComparer.OrdinalIgnoreCase);

        internal static string Format(object value) =>
            value is string s ? s
            : value is IFormattable f && !(value is Enum) ? f.ToString(null, CultureInfo.InvariantCulture)
            : value is Enum || value is bool ? value.ToString()
            : JsonConvert.SerializeObject(value);
    }
}
