/*
 * Stand-in for EasyHook (not served): the program only declares a field of this type.
 */
namespace EasyHook
{
    public class LocalHook
    {
    }
}
