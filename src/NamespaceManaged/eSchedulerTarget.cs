/*
 * Lists the targets a scheduler entry can name, numbered in order from ST_PC at 0 to ST_ALERT at
 * 3.
 */
namespace NamespaceManaged
{
    //////////////////////////////////////////////////////////////////////////////////
    //SCHEDULER EVENT / MESSAGE
    public enum eSchedulerTarget
    {
        ST_PC, ST_STREAMMINGADDRESS, ST_RADIOBROADCAST, ST_ALERT,
    };
    //////////////////////////////////////////////////////////////////////////////////
}
