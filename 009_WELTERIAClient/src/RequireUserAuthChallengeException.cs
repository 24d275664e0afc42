/*
 * Thrown by sign-in when the returned sign-in link cannot be opened.
 */
using System;

namespace WELTERIA.Client
{
    public class RequireUserAuthChallengeException : Exception
    {
        public RequireUserAuthChallengeException()
            : base("Require user authentication challenge")
        {}
    }
}
