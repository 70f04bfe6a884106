// Stand-in for the CAM kernel's CRC-32 (Sylenix.Utils): the standard reflected polynomial 0xEDB88320 over UTF-8.
using System.Text;

namespace Sylenix.Utils {
    public static class Crc32 {
        public static uint Crc32FromString(string s) {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in Encoding.UTF8.GetBytes(s ?? string.Empty)) {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
            return ~crc;
        }
    }
}
