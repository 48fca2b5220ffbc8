/*
 * Each licence state has its own bit, so states combine with bitwise OR and are tested with AND.
 * The stop action is a plain choice from 0 to 3.
 */
namespace NamespaceManaged
{
    public enum SerialStateFlags
    { 
        /// <summary>
        /// OK is zero, which means no bit is set. CORRUPTED combined with DATE_EXPIRED gives
        /// 0x0009.
        /// </summary>
        SERIAL_STATE_FLAG_OK  = 0,
        SERIAL_STATE_FLAG_CORRUPTED = 0x0001,
        SERIAL_STATE_FLAG_INVALID = 0x0002,
        SERIAL_STATE_FLAG_BLACKLISTED = 0x0004,
        SERIAL_STATE_FLAG_DATE_EXPIRED = 0x0008,
        SERIAL_STATE_FLAG_RUNNING_TIME_OVER = 0x0010,
        SERIAL_STATE_FLAG_BAD_HWID = 0x0020,
        SERIAL_STATE_FLAG_MAX_BUILD_EXPIRED = 0x0040,
        SERIAL_STATE_FLAG_LIB_FAIL = 0x0080,
        SERIAL_STATE_FALG_UNDETERMINED = 0x0100,
    };

    public enum eCommandWhenStop
    { 
        CWS_NOTHING = 0, CWS_EXITPROGRAM,CWS_SLEEPPC,CWS_SHUTDOWN,
    };

    public enum ActivationFlags
    {
        LA_OK = 0,
        LA_FAIL = 1,
        LA_INVALID_CODE = 2,
    };
}
