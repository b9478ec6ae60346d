// Stand-in for the CRCTool class (Communication.IO.Tools) that the game bundled as source: the
// CRC of a byte array. Only CRC32 is served (the standard CRC32 of zip files), computed by the
// served package SharpZipLib.
using ICSharpCode.SharpZipLib.Checksum;

namespace Communication.IO.Tools
{
    public class CRCTool
    {
        public enum CRCCode { CRC_CCITT, CRC16, CRC32 }

        public void Init(CRCCode code)
        {
            if (code != CRCCode.CRC32)
            {
                throw new System.NotSupportedException("only CRC32 is served: " + code);
            }
        }

        public ulong crctablefast(byte[] p)
        {
            var crc = new Crc32();
            crc.Update(p);
            return (ulong)crc.Value;
        }
    }
}
