using System;
using TelteRex.Models;

namespace TelteRex.Exceptions
{
    /// <summary>
    /// Thrown by the trip and traveller services when the trip API answers with an error; carries
    /// the error body that the server sent.
    /// </summary>
    public class TripserviceApiException : Exception
    {
        public TripserviceApiException(ErrorResponse errorResponse)
            : base(errorResponse?.ErrorMessage)
        {
            ErrorResponse = errorResponse;
        }

        public ErrorResponse ErrorResponse { get; }
    }
}
