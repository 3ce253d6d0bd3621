/*
 * Defines the exception raised when a module fails to load, with the serialization constructor
 * that exception types need; Nested is message text for a second failure that follows the first.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.Serialization;

namespace h
{
    [Serializable]
    internal class ModuleLoadException : Exception
    {
        /// <summary>
        /// Ends in a newline so it can be placed before further text.
        /// </summary>
        public const string Nested = "A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n";

        protected ModuleLoadException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        public ModuleLoadException(string message, Exception innerException) : base(message, innerException)
        {
        }

        public ModuleLoadException(string message) : base(message)
        {
        }
    }
}
