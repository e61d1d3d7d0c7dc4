// Sign-in stand-in for MSAL / Azure AD B2C: the sign-in errors, each with an error code.
// MsalClientException: the app side failed (the user closed the page, "authentication_canceled").
// MsalServiceException: B2C answered with an error (AADB2C90118, "forgot password").
// MsalUiRequiredException: a silent sign-in cannot be done; the user must sign in.
using System;

namespace Microsoft.Identity.Client
{
    public class MsalException : Exception
    {
        public MsalException(string errorCode, string errorMessage)
            : base(errorMessage)
        {
            ErrorCode = errorCode;
        }

        public string ErrorCode { get; }
    }

    public class MsalClientException : MsalException
    {
        public MsalClientException(string errorCode, string errorMessage)
            : base(errorCode, errorMessage)
        {
        }
    }

    public class MsalServiceException : MsalException
    {
        public MsalServiceException(string errorCode, string errorMessage)
            : base(errorCode, errorMessage)
        {
        }
    }

    public class MsalUiRequiredException : MsalException
    {
        public MsalUiRequiredException(string errorCode, string errorMessage)
            : base(errorCode, errorMessage)
        {
        }
    }
}
