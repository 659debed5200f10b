namespace Renmeza.JTAG
{
    public enum JtagUpdateStatus
    {
        /// <summary>
        /// verify failed
        /// </summary>
        ERR_VERIFY_FAIL = -1,
        /// <summary>
        /// Failed to find algo file.
        /// </summary>
        ERR_FIND_ALGO_FILE = -2,
        /// <summary>
        /// Failed to find data file.
        /// </summary>
        ERR_FIND_DATA_FILE = -3,
        /// <summary>
        /// Algo and data file versions are wrong.
        /// </summary>
        ERR_WRONG_VERSION = -4,
        /// <summary>
        /// Failed to open algo file.
        /// </summary>
        ERR_ALGO_FILE_ERROR = -5,
        /// <summary>
        /// Failed to open data file.
        /// </summary>
        ERR_DATA_FILE_ERROR = -6,
        /// <summary>
        /// Out of memory
        /// </summary>
        ERR_OUT_OF_MEMORY = -7
    };
}
