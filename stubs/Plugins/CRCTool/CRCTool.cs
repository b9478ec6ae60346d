// Stand-in for the CRCTool class (Communication.IO.Tools) that the game bundled as source: the
// CRC of a byte array. Only the CRC32 code is served (reflected polynomial 0xEDB88320, start and
// final xor 0xFFFFFFFF), the standard CRC32 of zip files.
namespace Communication.IO.Tools
{
    public class CRCTool
    {
        public enum CRCCode { CRC_CCITT, CRC16, CRC32 }

        private ulong[] table;

        public void Init(CRCCode code)
        {
            if (code != CRCCode.CRC32)
            {
                throw new System.NotSupportedException("only CRC32 is served: " + code);
            }
            table = new ulong[256];
            for (ulong i = 0; i < 256; i++)
            {
                ulong c = i;
                for (int k = 0; k < 8; k++)
                {
                    c = (c & 1) != 0 ? 0xEDB88320UL ^ (c >> 1) : c >> 1;
                }
                table[i] = c;
            }
        }

        public ulong crctablefast(byte[] p)
        {
            ulong crc = 0xFFFFFFFFUL;
            foreach (byte b in p)
            {
                crc = table[(crc ^ b) & 0xFF] ^ (crc >> 8);
            }
            return crc ^ 0xFFFFFFFFUL;
        }
    }
}
