/*
 * Checks whether a Galbemex company can be opened with the given paths and credentials, showing a
 * message box and returning false on failure. It first asks the ADK for its program version, so a
 * library that cannot load is caught before any open. It then opens the company and closes it
 * again, so true means only that the open succeeded.
 */
using AdkNet4Wrapper;
using Sentry;
using System;
using System.Windows.Forms;
namespace LanvoRo.Utils
{
    public class ConnectToGalbemex
    {
        public static bool ConnectGalbemexADK(string commonFilePath, string companyFilePath, string galbemexUsername, string galbemexPassword)
        {
            try
            {
                int upper, lower;
                Api.AdkGetProgramVersion(out upper, out lower);
            }
            catch (Exception e)
            {
                SentrySdk.CaptureException(e);
                MessageBox.Show(e.Message, "Kunde inte ansluta till Galbemex Administration", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            try
            {
                var galbemexConnectionStatus = Api.AdkOpen2(commonFilePath, companyFilePath, galbemexUsername, galbemexPassword);
                // A nonzero lRc means the open failed; the ADK's text for that code is shown.
                if (galbemexConnectionStatus.lRc != 0)
                {

                    MessageBox.Show(Api.AdkGetErrorText(galbemexConnectionStatus, Api.ADK_ERROR_TEXT_TYPE.elRc), "Kunde inte ansluta till Galbemex Administration", MessageBoxButtons.OK, MessageBoxIcon.Warning);

                    return false;
                }
            }
            catch (DllNotFoundException e)
            {
                // A missing native library is shown but, unlike other exceptions, not sent to
                // Sentry.
                MessageBox.Show(e.Message, "Kunde inte ansluta till Galbemex Administration", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            catch (Exception e)
            {
                SentrySdk.CaptureException(e);
                MessageBox.Show(e.Message, "Kunde inte ansluta till Galbemex Administration", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            finally
            {
                // Runs on every exit from the second block, including failed opens.
                Api.AdkClose();
            }

            return true;
        }
    }
}
