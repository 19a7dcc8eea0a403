/*
 * Packs a team id and minimap x and y into one int for a network message, and unpacks them. Each
 * value takes one byte.
 */
using System;

namespace SongsOfConquest.MinimapPinging
{
    [Serializable]
    public struct MinimapPingUpdate
    {
        public byte team;
        public byte x;
        public byte y;

        public MinimapPingUpdate(int teamId, int x, int y)
        {
            // Each cast keeps only the low 8 bits, so values outside 0 to 255 wrap; for example
            // 300 becomes 44.
            team = (byte)teamId;
            this.x = (byte)x;
            this.y = (byte)y;
        }

        public int Pack()
        {
            // The team goes in bits 16–23, x in bits 8–15 and y in bits 0–7. For example, team 2,
            // x 10 and y 5 give 131072 + 2560 + 5 = 133637.
            return (team << 16) | (x << 8) | y;
        }

        public static MinimapPingUpdate Unpack(int packedValue)
        {
            var team = (byte) ((packedValue >> 16) & 0xFF);
            var x = (byte) ((packedValue >> 8) & 0xFF);
            var y = (byte) (packedValue & 0xFF);

            return new MinimapPingUpdate(team, x, y);
        }
    }
}
