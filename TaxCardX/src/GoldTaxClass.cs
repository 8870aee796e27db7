/*
 * Wraps a COM coclass so managed code can create it with new and call it directly. The ComImport
 * and Guid attributes make construction create the registered COM object. Each extern method has a
 * runtime-supplied body that forwards the call to that object instead of running managed code. The
 * class implements IGoldTax and GoldTax for calls and IGoldTaxEvents_Event for events, and
 * ComSourceInterfaces names the outgoing event interface as a null-terminated list. Every DispId
 * here equals the one on the same member of IGoldTax.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

namespace TaxCardX
{
    [ComImport]
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces("TaxCardX.IGoldTaxEvents\0\0")]
    [Guid("7126812F-8D2A-11D6-9C69-00E04C103A76")]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    public partial class GoldTaxClass : IGoldTax, GoldTax, IGoldTaxEvents_Event
    {
        /// <summary>
        /// Like each void method here, OpenCard takes no arguments and returns nothing, so its
        /// signature carries no data. Its large DispId is kept exactly as IGoldTax declares it, so
        /// both paths reach the same member.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(1610743808)]
        public virtual extern void OpenCard();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(2)]
        public virtual extern void CloseCard();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(3)]
        public virtual extern void GetInfo();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(4)]
        public virtual extern void Invoice();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(5)]
        public virtual extern void CancelInv();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(6)]
        public virtual extern void PrintInv();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(13)]
        public virtual extern void AddInvList();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(14)]
        public virtual extern void ClearInvList();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(9)]
        public virtual extern void InvInfoInit();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(20)]
        public virtual extern void InvListInit();
        /// <summary>
        /// MakeInv is listed after InvListInit although its DispId, 7, is lower. Dispatch calls
        /// look members up by DispId, not by their position in this class.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(7)]
        public virtual extern void MakeInv();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(54)]
        public virtual extern void EnHand();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(55)]
        public virtual extern void QryInv();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(86)]
        public virtual extern void UploadInvoice();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(87)]
        public virtual extern void UpdateInvoiceStatus();
        /// <summary>
        /// BatchUpload and BatchUpdate are the only members that pass data. The string goes to the
        /// COM object as a BSTR, and In means nothing is copied back into it. The returned BSTR is
        /// turned into a managed string.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(95)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string BatchUpload([In] [MarshalAs(UnmanagedType.BStr)] string param);
        /// <summary>
        /// Marshals the same way as BatchUpload, with DispId 96 matching IGoldTax.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(96)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string BatchUpdate([In] [MarshalAs(UnmanagedType.BStr)] string param);
    }
}
