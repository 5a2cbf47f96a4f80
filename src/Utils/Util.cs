/*
 * Asks Windows, through wininet's InternetGetConnectedState, whether the machine has an internet
 * connection; the connection description it returns is discarded.
 */
using System.Runtime.InteropServices;

namespace ObsaTra.Utils
{
    public class Util
    {
        [DllImport("wininet.dll")]
        private extern static bool InternetGetConnectedState(out int Description, int ReservedValue);

        public static bool ProbarConexionInternet()
        {
            int Desc;
            if (InternetGetConnectedState(out Desc, 0))
                return true;
            else
                return false;
        }
    }
}
