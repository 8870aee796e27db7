/*
 * Lets managed code reach the COM object's event connection point. The provider holds the object
 * as an IConnectionPointContainer. Init looks up the connection point and starts an empty list of
 * sink helpers. Each helper is an IGoldTaxEvents receiver whose cookie field starts at zero.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

namespace TaxCardX
{
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    [ClassInterface(ClassInterfaceType.None)]
    public sealed class IGoldTaxEvents_SinkHelper : IGoldTaxEvents
    {
        public int m_dwCookie;

        internal IGoldTaxEvents_SinkHelper()
        {
            m_dwCookie = 0;
        }
    }

    internal sealed partial class IGoldTaxEvents_EventProvider : IGoldTaxEvents_Event, IDisposable
    {
        private System.Runtime.InteropServices.ComTypes.IConnectionPointContainer m_ConnectionPointContainer;

        private System.Collections.ArrayList m_aEventSinkHelpers;

        private System.Runtime.InteropServices.ComTypes.IConnectionPoint m_ConnectionPoint;

        private void Init()
        {
            System.Runtime.InteropServices.ComTypes.IConnectionPoint pp = null;
            // FindConnectionPoint returns the connection point for the outgoing interface with
            // this IID.
            Guid riid = new Guid(0x7126812d, 0x8d2a, 0x11d6, 0x9c, 0x69, 0, 0xe0, 0x4c, 0x10, 0x3a, 0x76);
            m_ConnectionPointContainer.FindConnectionPoint(ref riid, out pp);
            m_ConnectionPoint = pp;
            m_aEventSinkHelpers = new System.Collections.ArrayList();
        }

        /// <summary>
        /// The cast queries the COM object and throws InvalidCastException if it lacks
        /// IConnectionPointContainer. The connection point and the helper list stay null until Init
        /// runs.
        /// </summary>
        public IGoldTaxEvents_EventProvider(object container)
        {
            m_ConnectionPointContainer = (System.Runtime.InteropServices.ComTypes.IConnectionPointContainer)container;
        }

        public void Dispose()
        {
            Finalize();
            // SuppressFinalize stops the finalizer from running a second time after this explicit
            // call.
            GC.SuppressFinalize(this);
        }
    }
}
