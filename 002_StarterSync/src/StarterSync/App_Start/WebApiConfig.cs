using System.Web.Http.SelfHost;
using System.Net.Http.Formatting;
using Newtonsoft.Json;

namespace Starter.Sync.App_Start
{
    internal static class WebApiConfig
    {
        internal static void Config(HttpSelfHostConfiguration config)
        {
            // With the XML formatter gone, every response is JSON.
            config.Formatters.Remove(config.Formatters.XmlFormatter);
            config.Formatters.JsonFormatter.SerializerSettings.DateTimeZoneHandling = DateTimeZoneHandling.Local;
            config.Formatters.JsonFormatter.SerializerSettings.DateFormatHandling = DateFormatHandling.IsoDateFormat;
            // Incoming date strings are read as DateTimeOffset, so their offset is kept.
            config.Formatters.JsonFormatter.SerializerSettings.DateParseHandling = DateParseHandling.DateTimeOffset;
            // Lifts the request body size limit to its maximum.
            config.MaxReceivedMessageSize = int.MaxValue;
            config.MaxConcurrentRequests = 4; // Mono: each pending receive holds a pool thread; the default (100 per core) starves the pool and the API stops answering
        }
    }
}
