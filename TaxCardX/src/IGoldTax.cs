/*
 * Declares the dual COM interface that the coclass implements. TypeLibType marks it dual and
 * dispatchable, so callers can bind through the vtable or through IDispatch by DispId. It is also
 * marked non-extensible, so the member set cannot grow at run time. Because the interface is
 * ComImport, the order of members here fixes their vtable slots and must match the COM object. The
 * Guid is the interface ID the runtime asks the object for.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

namespace TaxCardX
{
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)]
    [Guid("7126812B-8D2A-11D6-9C69-00E04C103A76")]
    [ComImport]
    public partial interface IGoldTax
    {
        /// <summary>
        /// Reached through the vtable slot given by its position here, or through IDispatch by this
        /// DispId. Both must agree with the COM object.
        /// </summary>
        [DispId(1610743808)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void OpenCard();
        [DispId(2)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void CloseCard();
        [DispId(3)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void GetInfo();
        [DispId(4)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void Invoice();
        [DispId(5)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void CancelInv();
        [DispId(6)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void PrintInv();
        [DispId(13)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void AddInvList();
        [DispId(14)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void ClearInvList();
        [DispId(9)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void InvInfoInit();
        [DispId(20)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void InvListInit();
        /// <summary>
        /// Slot order follows this listing, while dispatch lookup follows the DispId of 7. Moving
        /// this line changes early-bound calls even though late-bound calls would still work.
        /// </summary>
        [DispId(7)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void MakeInv();
        [DispId(54)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void EnHand();
        [DispId(55)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void QryInv();
        [DispId(86)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void UploadInvoice();
        [DispId(87)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void UpdateInvoiceStatus();
        /// <summary>
        /// The argument is marshaled only toward the COM object as a BSTR. The BSTR the object
        /// returns becomes a new managed string.
        /// </summary>
        [DispId(95)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string BatchUpload([In] [MarshalAs(UnmanagedType.BStr)] string param);
        /// <summary>
        /// Putting the attributes in a different order than on BatchUpload has no effect. Only
        /// their values and this member's position matter.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.BStr)]
        [DispId(96)]
        string BatchUpdate([In] [MarshalAs(UnmanagedType.BStr)] string param);
    }
}
