using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace ZenteRo
{
    /// <summary>Calls of the ZenteRo server for a region (gnr) and object (onr).</summary>
    public class ZenteRoHttpConnection
    {
        static readonly HttpClient http = new HttpClient();
        static string serverUrl;

        /// <summary>The device's id at the server (its FCM token).</summary>
        public static string AppDeviceId;

        /// <summary>Base URL of the server; by default the app's resx value.</summary>
        public static string ServerUrl
        {
            get => serverUrl ?? AppResourceTexts.serverUrl;
            set => serverUrl = value;
        }

        readonly int gnr;
        readonly int onr;
        readonly bool withDeviceId;

        public ZenteRoHttpConnection(int gnr, int onr, bool withDeviceId)
        {
            this.gnr = gnr;
            this.onr = onr;
            this.withDeviceId = withDeviceId;
        }

        /// <summary>Tells the server that this device received the push; true when it confirms.</summary>
        public async Task<bool> setPushEmpfangsDatum(Guid msgId)
        {
            var url = $"{ServerUrl}push/received?gnr={gnr}&onr={onr}&msgId={msgId}";
            if (withDeviceId)
            {
                url += "&deviceId=" + Uri.EscapeDataString(AppDeviceId ?? "");
            }
            return bool.Parse(await http.GetStringAsync(url).ConfigureAwait(false));
        }
    }
}
