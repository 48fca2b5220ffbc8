/*
 * Tells recordings the user started from scheduled ones. Ranks OS versions from 0 (below 7) to 4
 * (10 or later), with OSVERSION_UNKNOWN after them at 5.
 */
namespace NamespaceManaged
{
    public enum eRecCaller
    { 
        RC_USER,
        RC_SCHEDULER,
    };
    //////////////////////////////////////////////////////////////////////////////////
    //OS VERSION
    public enum eOSVER
    { 
        OSVERSION_UNDER7=0,
        OSVERSION_7,
        OSVERSION_8,
        OSVERSION_81,
        OSVERSION_10OROVER,
        OSVERSION_UNKNOWN,
    };
    //////////////////////////////////////////////////////////////////////////////////
    //RECORDING STATE (CBCMD_STATECHANGED lParam)
    public enum eREC_STATE
    {
        STATE_STOP = 0,
        STATE_BEGINREC = 1,
        STATE_REC = 2,
        STATE_PAUSE = 3,
        STATE_FINISHREC = 4,
        STATE_MUTE = 5,
    };
}
