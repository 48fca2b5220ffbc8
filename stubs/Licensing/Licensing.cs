/*
 * Stand-in for the licence server and the serial-number library (outside pieces, not shipped).
 * It always refuses: no activation, no deactivation, no trial code, every serial invalid and no
 * serial data.
 */
using System.Text.RegularExpressions;
using NamespaceManaged;

namespace Licensing
{
    public static class LicenseServer
    {
        public static ActivationFlags Activate(string strCode, out string strSerial)
        {
            strSerial = string.Empty;
            bool bWellFormed = strCode != null && Regex.IsMatch(strCode, "^[0-9A-Za-z]{4}(-[0-9A-Za-z]{4}){3}$");
            return bWellFormed ? ActivationFlags.LA_FAIL : ActivationFlags.LA_INVALID_CODE;
        }

        public static ActivationFlags Deactivate(string strSerial)
        {
            return string.IsNullOrEmpty(strSerial) ? ActivationFlags.LA_INVALID_CODE : ActivationFlags.LA_FAIL;
        }

        // 0 would mean a trial code was handed out
        public static int RetrieveTrialCode(out string strCode)
        {
            strCode = string.Empty;
            return 1;
        }
    }

    public static class SerialNumberLibrary
    {
        public static SerialStateFlags SetSerialNumber(string strSerial)
        {
            return SerialStateFlags.SERIAL_STATE_FLAG_INVALID;
        }

        public static bool GetSerialNumberData(SerialNumberData sd)
        {
            return false;
        }
    }
}
