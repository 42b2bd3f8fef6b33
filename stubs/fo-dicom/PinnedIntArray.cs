// Stand-in for fo-dicom's FellowOakDicom.IO.PinnedIntArray (fo-dicom is not served): an int array
// pinned in memory, so its pixels can be copied from a pointer.
using System;
using System.Runtime.InteropServices;

namespace FellowOakDicom.IO
{
    /// <summary>
    /// An int array pinned until disposed.
    /// </summary>
    public sealed class PinnedIntArray : IDisposable
    {
        private GCHandle handle;

        public PinnedIntArray(int count)
        {
            this.Data = new int[count];
            this.handle = GCHandle.Alloc(this.Data, GCHandleType.Pinned);
            this.Pointer = this.handle.AddrOfPinnedObject();
        }

        /// <summary>
        /// The values.
        /// </summary>
        public int[] Data { get; }

        /// <summary>
        /// The address of the first value while pinned.
        /// </summary>
        public IntPtr Pointer { get; private set; }

        /// <summary>
        /// Size of the values in bytes.
        /// </summary>
        public int ByteSize => this.Data.Length * sizeof(int);

        public void Dispose()
        {
            if (this.handle.IsAllocated)
            {
                this.handle.Free();
            }
            this.Pointer = IntPtr.Zero;
        }
    }
}
