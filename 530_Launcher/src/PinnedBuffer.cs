/*
 * Pins a new byte array so its Address stays fixed for native use, and releases the pin when the
 * reference count reaches zero.
 */
using System;

namespace Launcher {
    internal class PinnedBuffer {
        internal byte[] Data;
        internal System.Runtime.InteropServices.GCHandle Handle;
        internal IntPtr Address;
        private int refCount;
        private bool isFreed;

        public PinnedBuffer(int size) {
            Data = new byte[ size ];
            Handle =
                System.Runtime.InteropServices.GCHandle.Alloc(Data, System.Runtime.InteropServices.GCHandleType.Pinned);
            Address = System.Runtime.InteropServices.Marshal.UnsafeAddrOfPinnedArrayElement(Data, 0);
            // The creator holds the first reference, so one Release with no AddRef frees the
            // buffer.
            refCount++;
        }

        internal void AddRef() {
            refCount++;
        }

        internal void Release() {
            refCount--;
            if (refCount <= 0) FreeBuffer();
        }

        private void FreeBuffer() {
            // This stops later Release calls from freeing the handle twice.
            if (! isFreed) {
                Handle.Free();
                Data = null;
                isFreed = true;
            }
        }
    }
}
