using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Web;
using BTMShell;
using Microsoft.Win32;
using Application=System.Windows.Application;

namespace BluetoothWrappers
{
    class BluetoothBPPService : BluetoothGenericService
    {
        /// <summary>
        /// The header opens a paragraph that only xFooter closes. The two constants must stay
        /// paired around the encoded text.
        /// </summary>
        private const string xHeader = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\r\n" +
            "<!DOCTYPE html PUBLIC \"-//PWG//DTD XHTML-Print 1.0//EN\" \"http://www.xhtml-print.org/xhtml-print/xhtml-print10.dtd\">\r\n" +
            "<html xmlns=\"http://www.w3.org/1999/xhtml\">\r\n" +
            "<head>\r\n" +
            "<title>Bluetooth printed text</title>\r\n" +
            "</head>\r\n" +
            "<body>\r\n" +
            "<p>\r\n";
        private const string xFooter = "\r\n</p>\r\n" +
            "</body>\r\n" +
            "</html>";

        public BluetoothBPPService()
            : base(Defines.BT_GUID_HCRPRINT)
        {
            _linkText = (string)Application.Current.FindResource("STR_BPP_SERVICE_NAME");
            _description = (string)Application.Current.FindResource("STR_BPP_SERVICE_DESCRIPTION");
            _group = (string)Application.Current.FindResource("STR_IMAGING_GROUP_HEADER");
        }

        public override void connect(BluetoothAddress btAddress)
        {
            try
            {
                IBTBPPHelper bppHelper = new CBTBPPHelperClass();
                Microsoft.Win32.OpenFileDialog printFileDlg = new OpenFileDialog();

                ushort formatSupported = 0;
                // formatSupported is used as a bit mask: bit 0 enables image printing, and bit 1
                // means plain text is accepted as-is. It stays 0, text only through XHTML, if the
                // call reports nothing.
                NativeMethods.MSBtGetBppSupportedFormats(btAddress.ToString(), ref formatSupported);

                printFileDlg.Filter = (string)Application.Current.FindResource("STR_DIALOG_FILE_PATTERN_TEXTS") + " (*.txt)|*.txt";
                // The images filter is added only when bit 0 is set, which keeps text as filter
                // index 1 in either case.
                if ((formatSupported & 1) != 0)
                {
                    printFileDlg.Filter += "|" + (string)Application.Current.FindResource("STR_DIALOG_FILE_PATTERN_IMAGES") +
                                           " (*.bmp;*.emf;*.gif;*.jpg;*.png;*.tif;*.wmf)|*.bmp;*.emf;*.gif;*.jpg;*.png;*.tif;*.wmf";
                }

                if (printFileDlg.ShowDialog() != false)
                {
                    // The file is staged in the temp folder under the chosen file's name, which
                    // overwrites any earlier copy with the same name.
                    string fullPath = Path.GetTempPath() + printFileDlg.SafeFileName;
                    BT_BPP_FORMAT format;
                    // FilterIndex is 1-based, and 1 is always the text filter.
                    if (printFileDlg.FilterIndex == 1)
                    {
                        string fileData = File.ReadAllText(printFileDlg.FileName);
                        if ((formatSupported & 2) == 0)
                        {
                            // HTML-encoding runs before the replacements, so the inserted &nbsp;
                            // and <br/> are not escaped again. For example, "a  b" followed by a
                            // newline and "c" becomes "a&nbsp;&nbsp;b<br/>c".
                            fileData = xHeader +
                                       HttpUtility.HtmlEncode(fileData).Replace(" ", "&nbsp;").Replace(Environment.NewLine, "<br/>") +
                                       xFooter;
                            // The extension is appended, not swapped, so notes.txt is staged as
                            // notes.txt.xhtml.
                            fullPath += ".xhtml";
                            format = BT_BPP_FORMAT.BT_BPP_FORMAT_XHTML;
                        }
                        else
                            format = BT_BPP_FORMAT.BT_BPP_FORMAT_TEXT;

                        var bytes = System.Text.Encoding.UTF8.GetBytes(fileData);
                        File.WriteAllBytes(fullPath, bytes);
                    }
                    else
                    {
                        // Every image is re-encoded as JPEG whatever its source format. For
                        // example, photo.png is staged as photo.png.jpg.
                        using (var image = System.Drawing.Image.FromFile(printFileDlg.FileName))
                        {
                            fullPath += ".jpg";
                            image.Save(fullPath, System.Drawing.Imaging.ImageFormat.Jpeg);
                        }
                        format = BT_BPP_FORMAT.BT_BPP_FORMAT_JPEG;
                    }
                    // The port is narrowed to byte without a check, so 300 becomes 44. The
                    // argument 1 is passed as a fixed value.
                    bppHelper.PrintFileExWithFormat(fullPath, btAddress.AsObjectArray, (byte)_port,
                                                    1, format);
                    // A print that goes through clears the error of an earlier one.
                    State = ServiceState.Idle;
                }
            }
            catch (COMException comException)
            {
                // NOTE:
                // This exception is always thrown in case of failed connection attempt (no matter what the reason is).
                // I don't know why is it happening, but because there is no other way to determine connection fail reason,
                // we should handle this exception as connection fail in any case.
                // App may specify the connection fail reason.

                onConnectionFailed(btAddress);
                return;
            }
            catch (InvalidComObjectException comObj)
            {

                onConnectionFailed(btAddress);
                return;
            }
            catch (InvalidCastException castEx)
            {

                onConnectionFailed(btAddress);
                return;
            }
            catch (Exception ex)
            {
                // A file that cannot be read or staged fails the print as well.
                onConnectionFailed(btAddress);
                return;
            }
        }
    }
}
