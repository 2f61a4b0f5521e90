/*
 * Callback contract with a parameterless overload and an overload taking a message.
 */
using Galsator.Common.Rest.Service;
using System;

namespace Galsator.Common.Rest.Service
{
    public interface IBadRequestExceptionHandler
    {
        void handleBadRequestException();

        void handleBadRequestException(String message);
    }
}
