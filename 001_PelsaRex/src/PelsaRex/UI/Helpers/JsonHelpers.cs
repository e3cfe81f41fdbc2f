using Newtonsoft.Json;

namespace PelsaRex.UI.Helpers
{
    public static class JsonHelpers
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore
        };

        /// <summary>
        /// The object as JSON, leaving out null members.
        /// </summary>
        public static string SerializeObject(object value)
        {
            return JsonConvert.SerializeObject(value, Formatting.None, Settings);
        }
    }
}
