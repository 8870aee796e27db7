using System;
using System.Runtime.InteropServices;

namespace TaxCardX
{
    /// <summary>
    /// The card's source interface; the project handles none of its events.
    /// </summary>
    [ComImport]
    [Guid("7126812D-8D2A-11D6-9C69-00E04C103A76")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IGoldTaxEvents
    {
    }

    /// <summary>
    /// The events of IGoldTaxEvents as .NET events, connected through IGoldTaxEvents_EventProvider.
    /// </summary>
    [ComEventInterface(typeof(IGoldTaxEvents), typeof(IGoldTaxEvents_EventProvider))]
    public interface IGoldTaxEvents_Event
    {
    }

    internal sealed partial class IGoldTaxEvents_EventProvider
    {
        /// <summary>
        /// Unadvises every sink and lets the connection point go; nothing to do when Init never ran.
        /// </summary>
        public void Finalize()
        {
            if (m_ConnectionPoint == null)
            {
                return;
            }
            foreach (IGoldTaxEvents_SinkHelper sink in m_aEventSinkHelpers)
            {
                m_ConnectionPoint.Unadvise(sink.m_dwCookie);
            }
            Marshal.ReleaseComObject(m_ConnectionPoint);
            m_ConnectionPoint = null;
        }
    }
}
