// Part of the stand-in for Outlook's interop assembly: makes the native COM objects that the stand-in
// hands out where the add-in releases what it gets with Marshal.ReleaseComObject, which accepts only
// COM objects. Each object is a block of unmanaged memory whose first word points to a table of
// function pointers: QueryInterface, AddRef and Release, then one slot per interface member in the
// order the interface declares them.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    internal static class ComObject
    {
        internal delegate int QueryInterfaceSlot(IntPtr self, ref Guid iid, out IntPtr result);

        internal delegate int CallSlot(IntPtr self);

        internal delegate int GetIntSlot(IntPtr self, out int value);

        internal delegate int GetPointerSlot(IntPtr self, out IntPtr value);

        internal delegate int SetPointerSlot(IntPtr self, IntPtr value);

        internal delegate int GetItemSlot(IntPtr self, int index, out IntPtr value);

        internal delegate int LookupSlot(IntPtr self, IntPtr key, out IntPtr value);

        /// <summary>
        /// The slots' delegates stay referenced here so that their function pointers stay valid.
        /// </summary>
        private static readonly List<Delegate> alive = new List<Delegate>
        {
            new QueryInterfaceSlot(QueryInterface), new CallSlot(AddRef), new CallSlot(Release)
        };

        /// <summary>
        /// Returns a new runtime callable wrapper for a new native object with the given member slots.
        /// </summary>
        internal static object Create(params Delegate[] members)
        {
            return Marshal.GetObjectForIUnknown(Build(members));
        }

        /// <summary>
        /// Returns the interface pointer of a new native object with the given member slots.
        /// </summary>
        internal static IntPtr Build(params Delegate[] members)
        {
            IntPtr vtable;

            lock (alive)
            {
                alive.AddRange(members);
                vtable = Marshal.AllocHGlobal(IntPtr.Size * (3 + members.Length));

                for (var i = 0; i < 3 + members.Length; i++)
                {
                    Marshal.WriteIntPtr(vtable, i * IntPtr.Size, Marshal.GetFunctionPointerForDelegate(i < 3 ? alive[i] : members[i - 3]));
                }
            }

            IntPtr self = Marshal.AllocHGlobal(IntPtr.Size);
            Marshal.WriteIntPtr(self, vtable);

            return self;
        }

        /// <summary>
        /// An interface pointer for a managed object, which the runtime hands back as the object itself.
        /// </summary>
        internal static IntPtr For<T>(T managed)
        {
            return managed == null ? IntPtr.Zero : Marshal.GetComInterfaceForObject(managed, typeof(T));
        }

        private static int QueryInterface(IntPtr self, ref Guid iid, out IntPtr result)
        {
            result = self;
            return 0;
        }

        private static int AddRef(IntPtr self)
        {
            return 1;
        }

        private static int Release(IntPtr self)
        {
            return 1;
        }
    }
}
