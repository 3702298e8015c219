/*
 * Declares a COM-visible interface with two read-write string properties under a fixed interface
 * GUID.
 */
using System;
using System.Runtime.InteropServices;

namespace EVTEVIO
{
    [ComVisible(true)]
    [Guid("A22875C0-0E2D-45AB-8C2B-143CC7220ABB")]
    public interface IBEMapUnidade
    {
        /// <summary>
        /// DispId 0 makes Unidade the default member for late-bound COM callers.
        /// </summary>
        [DispId(0)]
        string Unidade { get; set; }

        [DispId(1)]
        string UnidadeJM { get; set; }
    }
}
