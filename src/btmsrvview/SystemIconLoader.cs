using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace btmsrvview
{
    /// <summary>
    /// Loads icons by index from a system library, which it holds loaded as a data file until it is
    /// disposed.
    /// </summary>
    public sealed class SystemIconLoader : IDisposable
    {
        private const uint LOAD_LIBRARY_AS_DATAFILE = 0x00000002;

        private string _libraryName;
        private IntPtr _library;

        /// <summary>
        /// Throws ArgumentException where the library cannot be loaded.
        /// </summary>
        public SystemIconLoader(string libraryName)
        {
            _library = LoadLibraryEx(libraryName, IntPtr.Zero, LOAD_LIBRARY_AS_DATAFILE);
            if (_library == IntPtr.Zero)
            {
                throw new ArgumentException(libraryName, "libraryName");
            }
            _libraryName = libraryName;
        }

        /// <summary>
        /// The icon at that index of the library, or null where there is none.
        /// </summary>
        public ImageSource LoadIcon(int index)
        {
            IntPtr[] icons = new IntPtr[1];
            if (ExtractIconEx(_libraryName, index, icons, null, 1) == 0 || icons[0] == IntPtr.Zero)
            {
                return null;
            }
            try
            {
                return Imaging.CreateBitmapSourceFromHIcon(icons[0], Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            }
            finally
            {
                DestroyIcon(icons[0]);
            }
        }

        public void Dispose()
        {
            if (_library != IntPtr.Zero)
            {
                FreeLibrary(_library);
                _library = IntPtr.Zero;
            }
        }

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr LoadLibraryEx(string fileName, IntPtr file, uint flags);

        [DllImport("kernel32.dll")]
        private static extern bool FreeLibrary(IntPtr module);

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern uint ExtractIconEx(string file, int index, IntPtr[] largeIcons, IntPtr[] smallIcons, uint icons);

        [DllImport("user32.dll")]
        private static extern bool DestroyIcon(IntPtr icon);
    }
}
