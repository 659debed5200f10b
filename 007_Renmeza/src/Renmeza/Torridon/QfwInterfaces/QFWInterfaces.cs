/*
 * COM-visible FPGA type codes and an image interface exposing algorithm and data byte buffers with
 * separate sizes.
 */
using System;
using System.Runtime.InteropServices;

namespace Renmeza.Torridon.QfwInterfaces
{
    [ComVisible(true)]
    public enum FPGAType
    {
        None = 0,
        JTAG = 1,
        Fixture = 2
    }

    [ComVisible(true)]
    public interface IFPGAImage
    {
        /// <summary>
        /// Get-only, unlike the settable Algo and Data buffers below.
        /// </summary>
        Int32 DataSize
        {
            get;
        }

        Int32 AlgoSize
        {
            get;
        }

        byte[] Algo
        {
            get;
            set;
        }

        byte[] Data
        {
            get;
            set;
        }


    }
}
