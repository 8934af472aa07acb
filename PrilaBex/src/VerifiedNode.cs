/*
 * Holds what is known about one launch target and formats it as report text. The launch message
 * decides the text when one is present. Otherwise error_msg is used, and with neither a pending
 * notice is shown.
 */
using System.Text;

namespace PrilaBex
{
    public class VerifiedNode
    {
        public enum VerificationState
        {
            INDETERMINATE,
            VERIFICATION_PENDING,
            GOOD,
            OK,
            BAD,
        }

        public VerificationState state;
        public LaunchInfoMessage message;
        public LaunchNode node;
        public string error_msg;

        /// <summary>
        /// Starts with a "__iproc__ hostname" header, so node must be set; for example, iproc 3 on
        /// host n01 gives "__3__ n01". Each message field is printed only when it is not the empty
        /// string, under an ERROR or WARNING label where there is one. Every line ends in "\n"
        /// rather than the platform newline.
        /// </summary>
        public string GetLaunchInfoString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("__{0}__ {1}\n", node.iproc, node.hostname);
            if (message != null)
            {
                if (message.good_exe_path != "")
                {
                    sb.AppendFormat("Command line: {0}\n", message.good_exe_path);
                }
                if (message.bad_exe_path != "")
                {
                    sb.AppendFormat("ERROR: Path not found: {0}\n", message.bad_exe_path);
                }
                if (message.good_wdir != "")
                {
                    sb.AppendFormat("Working directory: {0}\n", message.good_wdir);
                }
                if (message.bad_wdir != "")
                {
                    sb.AppendFormat("WARNING: Working directory not found: {0}\n", message.bad_wdir);
                }
                if (message.missing_dlls != "")
                {
                    sb.AppendFormat("ERROR: Executable unable not start due to missing dlls: {0}\n", message.missing_dlls);
                }
                if (message.missing_delayed_dlls != "")
                {
                    sb.AppendFormat("WARNING: Executable may not be able to run due to missing delay loaded dlls: {0}\n", message.missing_delayed_dlls);
                }
            }
            else if (error_msg != null)
            {
                sb.AppendFormat("{0}\n", error_msg);
            }
            else
            {
                sb.Append("Information pending ...\n");
            }
            return sb.ToString();
        }
    }
}
