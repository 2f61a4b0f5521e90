/*
 * Callback contract with a parameterless overload and an overload taking a message.
 */
using Galsator.Common.Rest.Exceptions;
using System;

namespace Galsator.Common.Rest.Service
{
    public interface IForbiddenExceptionHandler
    {
        void HandleForbiddenException();

        void HandleForbiddenException(String message);

    }
}
