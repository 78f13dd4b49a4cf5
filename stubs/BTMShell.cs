// Stand-in for the Bluetooth stack's shell helpers (COM namespace BTMShell): not the stack itself.
// The VDP player goes through the media stand-in's shared connection; a print job is copied into
// an outbox folder beside the device file, under a name that shows its format.
using System.IO;
using BTMAudioSrv;
using BTMStack;

namespace BTMShell
{
    public enum BT_BPP_FORMAT
    {
        BT_BPP_FORMAT_TEXT,
        BT_BPP_FORMAT_XHTML,
        BT_BPP_FORMAT_JPEG
    }

    public interface IBTBPPHelper
    {
        void PrintFileExWithFormat(string fileName, object[] address, byte channel, int copies, BT_BPP_FORMAT format);
    }

    public class CBTBPPHelperClass : IBTBPPHelper
    {
        public void PrintFileExWithFormat(string fileName, object[] address, byte channel, int copies, BT_BPP_FORMAT format)
        {
            string outbox = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(StackFile.Path)), "outbox");
            Directory.CreateDirectory(outbox);
            File.Copy(fileName, Path.Combine(outbox, Path.GetFileName(fileName) + "." + format), true);
        }
    }

    public class CBTRunDllHelperClass
    {
        public void StartVDPPlayer(object[] address)
        {
            CBTMediaServiceClass.connect(BT_MEDIA_PROFILE.BT_MEDIA_PROFILE_VDP, BT_MEDIA_PROFILE_ROLE.BT_MEDIA_PROFILE_ROLE_Initiate,
                                         address, CBTMediaServiceClass.VIDEOSOURCE, 0);
        }
    }
}
