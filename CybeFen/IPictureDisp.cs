/*
 * Declares the OLE picture automation interface so a COM picture object can be used through
 * late-bound IDispatch calls. Each DispId maps a member to the automation dispatch ID that the COM
 * object exposes.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace CybeFen
{
    [ComImport]
    [Guid("7BF80981-BF32-101A-8BBB-00AA00300CAB")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [ComConversionLoss]
    public interface IPictureDisp
    {
        /// <summary>
        /// OLE_HANDLE is declared here as a 32-bit int.
        /// </summary>
        [DispId(0)]
        [ComAliasName("stdole.OLE_HANDLE")]
        int Handle
        {
            [DispId(0)]
            get;
        }

        [DispId(2)]
        [ComAliasName("stdole.OLE_HANDLE")]
        int hPal
        {
            [DispId(2)]
            get;
            [DispId(2)]
            set;
        }

        [DispId(3)]
        short Type
        {
            [DispId(3)]
            get;
        }

        /// <summary>
        /// Width and Height are in HIMETRIC units, as the aliases show, not in pixels.
        /// </summary>
        [DispId(4)]
        [ComAliasName("stdole.OLE_XSIZE_HIMETRIC")]
        int Width
        {
            [DispId(4)]
            get;
        }

        [DispId(5)]
        [ComAliasName("stdole.OLE_YSIZE_HIMETRIC")]
        int Height
        {
            [DispId(5)]
            get;
        }

        /// <summary>
        /// PreserveSig stops a failure HRESULT from Render being turned into an exception.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [DispId(6)]
        void Render(int hdc, int x, int y, int cx, int cy,
            [ComAliasName("stdole.OLE_XPOS_HIMETRIC")] int xSrc,
            [ComAliasName("stdole.OLE_YPOS_HIMETRIC")] int ySrc,
            [ComAliasName("stdole.OLE_XSIZE_HIMETRIC")] int cxSrc,
            [ComAliasName("stdole.OLE_YSIZE_HIMETRIC")] int cySrc,
            IntPtr prcWBounds);
    }
}
