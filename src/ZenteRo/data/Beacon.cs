using System.Text;

namespace zentero.data
{
    /// <summary>An Eddystone beacon seen by the scanner.</summary>
    public class Beacon
    {
        public Beacon(string mac, int rssi, int txPower, string instanceId)
        {
            Mac = mac;
            InstanceId = instanceId;
            Update(rssi, txPower);
        }

        public string Mac { get; }
        public string InstanceId { get; }
        public int Rssi { get; private set; }
        public int TxPower { get; private set; }
        /// <summary>Battery voltage in mV from the last TLM frame; 0 before one was seen.</summary>
        public int Battery { get; private set; }

        public void Update(int rssi, int txPower)
        {
            Rssi = rssi;
            TxPower = txPower;
        }

        /// <summary>Reads the battery voltage of a TLM frame: big-endian mV at offset.</summary>
        public void SetBattery(byte[] data, bool fromServiceData, int offset)
        {
            Battery = data[offset] << 8 | data[offset + 1];
        }

        /// <summary>The instance of a UID frame (bytes 12..17) as 12 lowercase hex digits.</summary>
        public static string GetInstanceId(byte[] serviceData)
        {
            var id = new StringBuilder(12);
            for (int i = 12; i < 18; i++)
            {
                id.AppendFormat("{0:x2}", serviceData[i]);
            }
            return id.ToString();
        }
    }
}
