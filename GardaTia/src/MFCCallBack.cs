/*
 * Callback arguments are packed into one explicitly laid-out struct: sender, state, data size and
 * result code as ints, then data, EMV callback and card as raw pointers.
 */
using System;
using System.Runtime.InteropServices;


namespace GardaTia
{
    public delegate void MFCCallBack(Parameters parameters);


    /// <summary>
    /// Explicit layout places each field at the byte offset given in its FieldOffset attribute,
    /// whatever the declaration order.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct Parameters
    {
        /// <summary>
        /// Holds an ZALNORIA_DEVICE_Types value as an integer.
        /// </summary>
        [FieldOffset(0)] public int sender;
        [FieldOffset(4)] public int state;
        [FieldOffset(8)] public int dataSize;
        [FieldOffset(12)] public int transactionResultCode;
        [FieldOffset(16)] public IntPtr data;
        [FieldOffset(20)] public IntPtr emvCallback;
        [FieldOffset(24)] public IntPtr card;

    }
}
