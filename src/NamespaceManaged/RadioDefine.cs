/*
 * Codes for the radio's open errors, its stop, play and pause states, and whether it plays,
 * records or does both.
 */
namespace NamespaceManaged
{
    public enum eRadioError
    {
        RE_FILEOPEN,
        RE_STREAMMINGOPEN,
    };
    public enum eRadioState
    { 
        RS_STOP=0,
        RS_PLAY=1,
        RS_PAUSE=2,
    };
    public enum eRadioPlayState
    { 
        RPS_PLAYONLY=0,
        RPS_RECONLY=1,
        RPS_RECPLAY=2,
    };
}
