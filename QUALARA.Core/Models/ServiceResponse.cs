/*
 * Wraps a service result with an error flag, message and exception. Callers should test Error
 * before using Value. An error built from an exception leaves Value at default, which is null for
 * reference types. An error built from a message goes through the parameterless constructor, so
 * its Value is a fresh T.
 */
using System;

namespace QUALARA.Core.Models
{
    public class ServiceResponse<T> where T : new()
    {
        private ServiceResponse(Exception exception)
        {
            Error = true;
            Exception = exception;
            Value = default(T);
        }

        public ServiceResponse() => Value = new T();

        public ServiceResponse(T value) => Value = value;

        public static ServiceResponse<T> ErrorResponse(Exception exception = null) => new ServiceResponse<T>(exception);

        public static ServiceResponse<T> ErrorResponse(string errorMessage) => new ServiceResponse<T>()
        {
            Error = true,
            Message = errorMessage
        };

        public bool Error { get; private set; }
        public string Message { get; private set; }
        public Exception Exception { get; private set; }
        public T Value { get; private set; }
    }
}
