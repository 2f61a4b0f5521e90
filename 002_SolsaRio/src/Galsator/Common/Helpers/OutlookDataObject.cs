using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;
using System.Windows.Forms;
using IComDataObject = System.Runtime.InteropServices.ComTypes.IDataObject;
using STATSTG = System.Runtime.InteropServices.ComTypes.STATSTG;

namespace Galsator.Common.Helpers
{
    /// <summary>
    /// Reads a virtual-file drop (Outlook items and attachments): "FileGroupDescriptor" gives the
    /// file names of FileGroupDescriptorW or FileGroupDescriptor, "FileContents" one MemoryStream
    /// per name, in the same order. Other formats come from the wrapped data unchanged.
    /// </summary>
    public class OutlookDataObject
    {
        private const int DESCRIPTOR_NAME_OFFSET = 72;
        private const int MAX_PATH = 260;

        private System.Windows.Forms.IDataObject data;

        public OutlookDataObject(System.Windows.Forms.IDataObject data)
        {
            this.data = data;
        }

        public object GetData(string format)
        {
            switch (format)
            {
                case "FileGroupDescriptor": return fileNames();
                case "FileContents":
                    int count = fileNames().Length;
                    return Enumerable.Range(0, count).Select(i => fileContents(i, count)).ToArray();
                default: return data.GetData(format);
            }
        }

        /// <summary>
        /// A descriptor is a count followed by FILEDESCRIPTOR records, each ending in a
        /// MAX_PATH-long, zero-padded name (two bytes a character in the W form).
        /// </summary>
        private string[] fileNames()
        {
            bool unicode = data.GetDataPresent("FileGroupDescriptorW");
            byte[] bytes = ((MemoryStream)data.GetData(unicode ? "FileGroupDescriptorW" : "FileGroupDescriptor")).ToArray();
            int nameLength = unicode ? MAX_PATH * 2 : MAX_PATH;
            string[] names = new string[BitConverter.ToInt32(bytes, 0)];
            for (int i = 0; i < names.Length; i++)
            {
                int offset = 4 + i * (DESCRIPTOR_NAME_OFFSET + nameLength) + DESCRIPTOR_NAME_OFFSET;
                names[i] = (unicode ? Encoding.Unicode : Encoding.Default).GetString(bytes, offset, nameLength).Split('\0')[0];
            }
            return names;
        }

        /// <summary>
        /// A single stream is taken as the data offers it. Otherwise, and for items that come as
        /// storage (dragged mails), the OLE data is asked for the item by index.
        /// </summary>
        private MemoryStream fileContents(int index, int count)
        {
            if (count == 1 && data.GetData("FileContents") is MemoryStream single)
                return single;
            FORMATETC format = new FORMATETC
            {
                cfFormat = (short)DataFormats.GetFormat("FileContents").Id,
                dwAspect = DVASPECT.DVASPECT_CONTENT,
                lindex = index,
                tymed = TYMED.TYMED_ISTREAM | TYMED.TYMED_ISTORAGE | TYMED.TYMED_HGLOBAL
            };
            STGMEDIUM medium;
            ((IComDataObject)data).GetData(ref format, out medium);
            try
            {
                switch (medium.tymed)
                {
                    case TYMED.TYMED_ISTORAGE:
                        return new MemoryStream(storageBytes((IStorage)Marshal.GetObjectForIUnknown(medium.unionmember)));
                    case TYMED.TYMED_HGLOBAL:
                        IStream global;
                        Marshal.ThrowExceptionForHR(CreateStreamOnHGlobal(medium.unionmember, false, out global));
                        return new MemoryStream(streamBytes(global));
                    default:
                        return new MemoryStream(streamBytes((IStream)Marshal.GetObjectForIUnknown(medium.unionmember)));
                }
            }
            finally
            {
                ReleaseStgMedium(ref medium);
            }
        }

        private static byte[] streamBytes(IStream stream)
        {
            STATSTG stat;
            stream.Stat(out stat, 1);
            byte[] bytes = new byte[stat.cbSize];
            stream.Seek(0, 0, IntPtr.Zero);
            stream.Read(bytes, bytes.Length, IntPtr.Zero);
            return bytes;
        }

        /// <summary>
        /// Copies the storage into an in-memory compound file and returns its bytes (.msg form).
        /// </summary>
        private static byte[] storageBytes(IStorage source)
        {
            ILockBytes lockBytes;
            IStorage copy;
            Marshal.ThrowExceptionForHR(CreateILockBytesOnHGlobal(IntPtr.Zero, true, out lockBytes));
            Marshal.ThrowExceptionForHR(StgCreateDocfileOnILockBytes(lockBytes, 0x1012, 0, out copy));
            source.CopyTo(0, IntPtr.Zero, IntPtr.Zero, copy);
            copy.Commit(0);
            STATSTG stat;
            lockBytes.Stat(out stat, 1);
            byte[] bytes = new byte[stat.cbSize];
            int read;
            lockBytes.ReadAt(0, bytes, bytes.Length, out read);
            return bytes;
        }

        [DllImport("ole32.dll")]
        private static extern int CreateStreamOnHGlobal(IntPtr hGlobal, bool deleteOnRelease, out IStream stream);

        [DllImport("ole32.dll")]
        private static extern int CreateILockBytesOnHGlobal(IntPtr hGlobal, bool deleteOnRelease, out ILockBytes lockBytes);

        [DllImport("ole32.dll")]
        private static extern int StgCreateDocfileOnILockBytes(ILockBytes lockBytes, uint mode, uint reserved, out IStorage storage);

        [DllImport("ole32.dll")]
        private static extern void ReleaseStgMedium(ref STGMEDIUM medium);

        /// <summary>
        /// Only the slots up to the last method used are declared; the others keep their place.
        /// </summary>
        [ComImport, Guid("0000000B-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IStorage
        {
            void CreateStream();
            void OpenStream();
            void CreateStorage();
            void OpenStorage();
            void CopyTo(int excludeCount, IntPtr exclude, IntPtr excludeNames, IStorage destination);
            void MoveElementTo();
            void Commit(int flags);
        }

        [ComImport, Guid("0000000A-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface ILockBytes
        {
            void ReadAt(long offset, [Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] byte[] buffer, int count, out int read);
            void WriteAt();
            void Flush();
            void SetSize();
            void LockRegion();
            void UnlockRegion();
            void Stat(out STATSTG stat, int flags);
        }
    }
}
