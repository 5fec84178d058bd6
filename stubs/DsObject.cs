// Part of the plain DirectShow stand-in (stubs/DirectShowGraph.cs): the base of its objects. The media box
// hands them to Marshal.ReleaseComObject, which under Mono throws for any object that is not a COM object
// (ArgumentException "Value must be a Com object"), so MyMediaBox.Close would stop at the first release
// and LoadDVD at its first IEnumMediaTypes. Mono counts as a COM object an instance of a class derived
// from a [ComImport] class; creating one asks ExtensibleClassFactory's callback (registered in each
// class's static constructor) for the IUnknown it wraps: here a minimal reference-counted one. Mono finds
// no code for the [ComImport] class's own constructor and says so once, on stdout, with a note that the
// install is broken (it is not): the first object is made with stdout and stderr sent to /dev/null.
using System;
using System.Runtime.InteropServices;

namespace DirectShowLib
{
    [ComImport, Guid("5C7F2B0E-3D6A-4B8E-9A41-0D2C6E7F1A01")]
    public class DsComObject
    {
    }

    public class DsObject : DsComObject
    {
        delegate int QueryInterfaceFn(IntPtr self, ref Guid riid, out IntPtr ppv);
        delegate int RefCountFn(IntPtr self);

        static readonly Guid IID_IUnknown = new Guid("00000000-0000-0000-C000-000000000046");
        static QueryInterfaceFn queryInterface = QueryInterface;
        static RefCountFn addRef = AddRef, release = Release;
        static IntPtr vtable;

        [DllImport("libc")] static extern int open(string path, int flags);
        [DllImport("libc")] static extern int dup(int fd);
        [DllImport("libc")] static extern int dup2(int fd, int fd2);
        [DllImport("libc")] static extern int close(int fd);
        [DllImport("libc")] static extern int fflush(IntPtr stream);

        class First : DsObject
        {
            static First() { Register(); }
        }

        static DsObject()
        {
            int nul = open("/dev/null", 1), o = dup(1), e = dup(2);
            dup2(nul, 1);
            dup2(nul, 2);
            new First();
            fflush(IntPtr.Zero);
            dup2(o, 1);
            dup2(e, 2);
            close(nul); close(o); close(e);
        }

        /// <summary>Called from the static constructor of each class that is created.</summary>
        protected static void Register()
        {
            ExtensibleClassFactory.RegisterObjectCreationCallback(NewUnknown);
        }

        /// <summary>An IUnknown block: its vtable pointer, then its reference count.</summary>
        static IntPtr NewUnknown(IntPtr outer)
        {
            lock (queryInterface)
            {
                if (vtable == IntPtr.Zero)
                {
                    vtable = Marshal.AllocHGlobal(3 * IntPtr.Size);
                    Marshal.WriteIntPtr(vtable, 0, Marshal.GetFunctionPointerForDelegate(queryInterface));
                    Marshal.WriteIntPtr(vtable, IntPtr.Size, Marshal.GetFunctionPointerForDelegate(addRef));
                    Marshal.WriteIntPtr(vtable, 2 * IntPtr.Size, Marshal.GetFunctionPointerForDelegate(release));
                }
            }
            IntPtr unk = Marshal.AllocHGlobal(2 * IntPtr.Size);
            Marshal.WriteIntPtr(unk, vtable);
            Marshal.WriteInt32(unk, IntPtr.Size, 1);
            return unk;
        }

        static int QueryInterface(IntPtr self, ref Guid riid, out IntPtr ppv)
        {
            ppv = IntPtr.Zero;
            if (riid != IID_IUnknown)
                return unchecked((int)0x80004002);
            ppv = self;
            AddRef(self);
            return 0;
        }

        static int AddRef(IntPtr self)
        {
            int n = Marshal.ReadInt32(self, IntPtr.Size) + 1;
            Marshal.WriteInt32(self, IntPtr.Size, n);
            return n;
        }

        static int Release(IntPtr self)
        {
            int n = Marshal.ReadInt32(self, IntPtr.Size) - 1;
            Marshal.WriteInt32(self, IntPtr.Size, n);
            if (n == 0)
                Marshal.FreeHGlobal(self);
            return n;
        }
    }
}
