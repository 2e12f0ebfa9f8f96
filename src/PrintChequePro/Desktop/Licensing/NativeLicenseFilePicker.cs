/*
 * Wraps the Win32 GetOpenFileNameW call: Pick builds an OPENFILENAMEW-shaped struct around an
 * unmanaged character buffer, runs the modal dialog, then reads the chosen path back from that
 * buffer before freeing it.
 */
using System.Runtime.InteropServices;

namespace PrintChequePro.Desktop.Licensing;

/// <summary>
/// The Windows open-file dialog (comdlg32) for licence key files, owned by the given window.
/// </summary>
internal static class NativeLicenseFilePicker
{
    /// <summary>
    /// Counted in characters, not bytes: MaxFile gets this count, and the allocation multiplies by
    /// sizeof(char), 2, giving 2048 bytes.
    /// </summary>
    private const int FileBufferLength = 1024;
    private const int OfnNoChangeDir = 0x00000008;
    private const int OfnPathMustExist = 0x00000800;
    private const int OfnFileMustExist = 0x00001000;
    private const int OfnExplorer = 0x00080000;

    /// <summary>
    /// Returns the chosen path, or null when the user cancels the dialog.
    /// </summary>
    public static string? Pick(nint hwnd)
    {
        var fileBuffer = Marshal.AllocHGlobal(FileBufferLength * sizeof(char));
        try
        {
            // A leading zero character makes the buffer an empty string, so the dialog starts with
            // no file name instead of reading whatever the fresh allocation holds.
            Marshal.WriteInt16(fileBuffer, 0);
            // The filter is description and pattern pairs separated by nulls and ended by a double
            // null; FilterIndex 1 selects the first pair, the JSON files.
            var dialog = new OpenFileName
            {
                StructSize = Marshal.SizeOf<OpenFileName>(),
                Owner = hwnd,
                Filter = "License key files (*.json)\0*.json\0All files (*.*)\0*.*\0\0",
                FilterIndex = 1,
                File = fileBuffer,
                MaxFile = FileBufferLength,
                Title = "Upload license key",
                Flags = OfnExplorer | OfnFileMustExist | OfnPathMustExist | OfnNoChangeDir
            };

            // PtrToStringUni stops at the first null, which yields the single selected path.
            return GetOpenFileName(ref dialog) ? Marshal.PtrToStringUni(fileBuffer) : null;
        }
        finally
        {
            Marshal.FreeHGlobal(fileBuffer);
        }
    }

    [DllImport("comdlg32.dll", EntryPoint = "GetOpenFileNameW", CharSet = CharSet.Unicode, SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool GetOpenFileName(ref OpenFileName dialog);

    /// <summary>
    /// Field order and types must mirror OPENFILENAMEW, because StructSize is measured from this
    /// layout and the dialog reads the memory by that layout.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct OpenFileName
    {
        public int StructSize;
        public nint Owner;
        public nint Instance;
        public string Filter;
        public nint CustomFilter;
        public int MaxCustomFilter;
        public int FilterIndex;
        public nint File;
        public int MaxFile;
        public nint FileTitle;
        public int MaxFileTitle;
        public string? InitialDirectory;
        public string Title;
        public int Flags;
        public short FileOffset;
        public short FileExtension;
        public string? DefaultExtension;
        public nint CustomData;
        public nint Hook;
        public string? TemplateName;
        public nint Reserved;
        public int ReservedNumber;
        public int FlagsEx;
    }
}
