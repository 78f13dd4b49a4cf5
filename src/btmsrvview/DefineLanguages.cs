/*
 * Opens a localized compiled HTML help file chosen from the user's default UI language. The
 * language ID is reduced to its low byte to select a language, Chinese and Portuguese look at the
 * full ID to pick a variant, and any language not listed falls back to English. The chosen file
 * name is appended to a Resources folder beside the entry assembly, and ShowHelp starts a process
 * with that path.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.ComponentModel;
using BluetoothWrappers;
namespace btmsrvview
{
    /// <summary>
    /// language defines class for connvert unicode to help file name.
    /// </summary>
    public static class DefineLanguages
    {
        /// <summary>
        /// Starts and ends with a backslash, so the directory name and a file name join to form,
        /// for example, the directory followed by \Resources\deu.chm.
        /// </summary>
        public const string PATH = @"\Resources\";

        public const string ARABIC = "ara.chm";
        public const string CHINESE_SIMPLIFIED = "chs.chm";
        public const string CHINESE_TRADITIONAL = "cht.chm";
        public const string CZECH = "csy.chm";
        public const string DANISH = "dan.chm";
        public const string DUTCH = "nld.chm";
        public const string ENGLISH = "eng.chm";
        public const string FINNISH = "fin.chm";
        public const string FRENCH = "fra.chm";
        public const string GERMAN = "deu.chm";
        public const string GREEK = "ell.chm";
        public const string HEBREW = "heb.chm";
        public const string HUNGARIAN = "hun.chm";
        public const string ITALIAN = "ita.chm";
        public const string JAPAN = "jpn.chm";
        public const string KOREAN = "kor.chm";
        public const string NORWEGIAN = "nor.chm";
        public const string POLISH = "plk.chm";
        public const string PORTUGUESE_EUROPIAN = "plg.chm";
        public const string PORTUGUESE_BRAZILIAN = "plb.chm";
        public const string RUSSIAN = "rus.chm";
        public const string SPANISH = "esn.chm";
        public const string SWEDISH = "sve.chm";
        public const string THAI = "tha.chm";
        public const string TURKISH = "trk.chm";

        //Language ID
        private const int ARA = 0x0001;//Arabic
        /// <summary>
        /// These values are compared with the low byte of the language ID only, not with the whole
        /// ID.
        /// </summary>
        private const int CH = 0x0004;//Chinese
        private const int CSY = 0x0005;//Czech
        private const int DAN = 0x0006;//Danish
        private const int DEU = 0x0007;//German
        private const int ELL = 0x0008;//Greek
        private const int ENG = 0x0009;//English
        private const int ESN = 0x000a;//Spanish
        private const int FIN = 0x000b;//Finnish
        private const int FRA = 0x000c;//French
        private const int HEB = 0x000d;//Hebrew
        private const int HUN = 0x000e;//Hungarian
        private const int ITA = 0x0010;//Italian
        private const int JPN = 0x0011;//Japanese
        private const int KOR = 0x0012;//Korean
        private const int NLD = 0x0013;//Dutch
        private const int NOR = 0x0014;//Norwegian
        private const int PLK = 0x0015;//Polish
        private const int PL = 0x0016;//Porutuguese
        private const int RUS = 0x0019;//Russian
        private const int SVE = 0x001d;//Swedish
        private const int THA = 0x001e;//Thai
        private const int TRK = 0x001f;//Turkish

        //if LANGID == CH, Sub LANGID check
        private const int CH_T = 0x7C04;
        /// <summary>
        /// Compared with the full language ID once the low byte has matched CH. CH_S equals the
        /// bare primary value 0x0004.
        /// </summary>
        private const int CH_TW = 0x0404;
        private const int CH_HK = 0x0C04;
        private const int CH_MO = 0x1404;
        private const int CH_S = 0x0004;

        //if LANGID == PL, Sub LANGID check
        private const int PL_B = 0x0416;
        /// <summary>
        /// Compared with the full ID once the low byte has matched PL.
        /// </summary>
        private const int PL_G = 0x0816;

        //extra LANGID
        private const int ARA_SA = 0x0401;//saudi arabic.
        private const int ENG_US = 0x0409;//English United States.

        /// <summary>
        /// Starts a process with the help file path as its file name. A Win32Exception, such as one
        /// raised when the file cannot be opened, is swallowed, so asking for help then does
        /// nothing.
        /// </summary>
        public static void ShowHelp()
        {
            Process p = new Process();
            try
            {
                p.StartInfo.FileName = getHelpfileName();
                p.Start();
            }
            catch (Win32Exception)
            {
            }
            // Releases only the Process object; it does not close a help viewer that has already
            // started.
            p.Dispose();
        }

        public static string getHelpfileName()
        {
            // The return value is treated as a Windows language ID, with the language in the low
            // part and the variant in the high part.
            int language = NativeMethods.GetUserDefaultUILanguage();

            String pathsourcename = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + PATH;

            //Convert language spec to help file name
            int primaryLanguage = language & 0x00ff;
            // Traced: 0x0C0C gives 0x0C0C & 0xFF = 0x0C, which is FRA, so fra.chm is chosen.
            // 0x0C04 gives 0x04, which is CH, and the inner switch then matches CH_HK and picks
            // traditional Chinese.
            switch (primaryLanguage)
            {
                case ARA:
                    return pathsourcename + ARABIC;
                case CH:
                    // The neutral ID 0x7C04 and Taiwan, Hong Kong and Macao select traditional
                    // Chinese. Every other Chinese ID, such as 0x0804, gets simplified.
                    switch (language)
                    {
                        case CH_S:
                            return pathsourcename + CHINESE_SIMPLIFIED;
                        case CH_TW:
                        case CH_HK:
                        case CH_MO:
                        case CH_T:
                            return pathsourcename + CHINESE_TRADITIONAL;
                        default:
                            return pathsourcename + CHINESE_SIMPLIFIED;
                    }
                case CSY:
                    return pathsourcename + CZECH;
                case DAN:
                    return pathsourcename + DANISH;
                case DEU:
                    return pathsourcename + GERMAN;
                case ELL:
                    return pathsourcename + GREEK;
                case ENG:
                    return pathsourcename + ENGLISH;
                case ESN:
                    return pathsourcename + SPANISH;
                case FIN:
                    return pathsourcename + FINNISH;
                case FRA:
                    return pathsourcename + FRENCH;
                case HEB:
                    return pathsourcename + HEBREW;
                case HUN:
                    return pathsourcename + HUNGARIAN;
                case ITA:
                    return pathsourcename + ITALIAN;
                case JPN:
                    return pathsourcename + JAPAN;
                case KOR:
                    return pathsourcename + KOREAN;
                case NLD:
                    return pathsourcename + DUTCH;
                case NOR:
                    return pathsourcename + NORWEGIAN;
                case PLK:
                    return pathsourcename + POLISH;
                // 0x0416 selects the Brazilian file. 0x0816 and every other ID whose low byte is
                // 0x16 get the European file.
                case PL:
                    switch (language)
                    {
                        case PL_B:
                            return pathsourcename + PORTUGUESE_BRAZILIAN;
                        case PL_G:
                            return pathsourcename + PORTUGUESE_EUROPIAN;
                        default:
                            return pathsourcename + PORTUGUESE_EUROPIAN;
                    }

                case RUS:
                    return pathsourcename + RUSSIAN;
                case SVE:
                    return pathsourcename + SWEDISH;
                case THA:
                    return pathsourcename + THAI;
                case TRK:
                    return pathsourcename + TURKISH;
                // Any ID whose low byte is not listed above gets the English help file.
                default:
                    return pathsourcename + ENGLISH;
            }

        }
    }
}
