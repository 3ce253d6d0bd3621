/*
 * Extends the module-load exception to carry two failures: the primary one as InnerException and a
 * later one as NestedException. ToString prints both in labelled blocks, and GetObjectData and the
 * protected constructor write and read NestedException under the same key, so it survives
 * serialization.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Security.Permissions;
using System.Runtime.Serialization;
using System.Security;

namespace h
{
    [Serializable]
    internal class ModuleLoadExceptionHandlerException : ModuleLoadException
    {
        /// <summary>
        /// Placeholders: {0} is the runtime type, {1} the message, {2} the primary exception's text
        /// and {3} the nested exception's text.
        /// </summary>
        private const string formatString = "\n{0}: {1}\n--- Start of primary exception ---\n{2}\n--- End of primary exception ---\n\n--- Start of nested exception ---\n{3}\n--- End of nested exception ---\n";

        private Exception _nestedException;

        /// <summary>
        /// Reads back the value GetObjectData stored; renaming the key on one side only breaks
        /// deserialization.
        /// </summary>
        protected ModuleLoadExceptionHandlerException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            this.NestedException = (Exception)info.GetValue("NestedException", typeof(Exception));
        }

        public ModuleLoadExceptionHandlerException(string message, Exception innerException, Exception nestedException) : base(message, innerException)
        {
            this.NestedException = nestedException;
        }

        public Exception NestedException
        {
            get
            {
                return _nestedException;
            }
            set
            {
                _nestedException = value;
            }
        }
        /// <summary>
        /// A null inner exception, nested exception or message is replaced with an empty string, so
        /// the layout stays the same whichever parts are missing.
        /// </summary>
        public override string ToString()
        {
            string primaryText;
            if (this.InnerException != null)
            {
                primaryText = this.InnerException.ToString();
            }
            else
            {
                primaryText = string.Empty;
            }
            string nestedText;
            if (this.NestedException != null)
            {
                nestedText = this.NestedException.ToString();
            }
            else
            {
                nestedText = string.Empty;
            }
            object[] args = new object[4];
            // GetType returns the runtime type, so a subclass reports its own name here.
            args[0] = base.GetType();
            string message;
            if (this.Message != null)
            {
                message = this.Message;
            }
            else
            {
                message = string.Empty;
            }
            args[1] = message;
            args[2] = primaryText;
            args[3] = nestedText;
            return string.Format(formatString, args);
        }

        [SecurityCritical]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // Adds NestedException after the base data, under the key the protected constructor
            // reads.
            info.AddValue("NestedException", this.NestedException, typeof(Exception));
        }
    }

}
