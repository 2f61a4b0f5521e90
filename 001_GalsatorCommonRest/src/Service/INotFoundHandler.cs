/*
 * Callback contract with a parameterless overload and an overload taking a message string.
 */
using Galsator.Common.Rest.Exceptions;
using Galsator.Common.Rest.Service;
using System;

namespace Galsator.Common.Rest.Service
{
    public interface INotFoundHandler
    {
        void handleNotFoundException();

        void handleNotFoundException(String message);
    }
}
