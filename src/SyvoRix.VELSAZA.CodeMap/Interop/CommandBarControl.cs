using System.Runtime.InteropServices;

namespace Microsoft.VisualStudio.CommandBars
{
    [ComImport]
    [Guid("43FD5911-7BAC-4BDC-AB6C-2DE65B5C0233")]
    [TypeIdentifier]
    public interface CommandBarControl : _IVsMsoOleAccDispObj, IAccessible
    {
        string Caption { 
            [return: MarshalAs(UnmanagedType.BStr)] 
            [DispId(1610874883)] 
            get;
            [DispId(1610874883)] 
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        [DispId(1610874887)]
        void Delete([Optional][MarshalAs(UnmanagedType.Struct)][In] object Temporary);

        string Tag { 
            [return: MarshalAs(UnmanagedType.BStr)] 
            [DispId(1610874915)] 
            get;
            [DispId(1610874915)] 
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }
    }
}
