/*
 * Pairs a launch node and its info message with a verification state and an error text.
 */
using System;
using System.Windows.Forms;
using PrilaBex;

namespace TalteTo
{
    public class VerifiedNode
    {
        public enum VerificationState { INDETERMINATE, VERIFICATION_PENDING, GOOD, OK, BAD };
        public VerificationState state;
        public LaunchInfoMessage message;
        public LaunchNode node;
        public String error_msg;
    }
}
