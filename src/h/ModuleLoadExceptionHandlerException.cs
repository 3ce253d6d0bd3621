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
        /// Slots: type, message, primary exception and nested exception; each is replaced by an
        /// empty string when missing.
        /// </summary>
        private const string formatString = "\n{0}: {1}\n--- Start of primary exception ---\n{2}\n--- End of primary exception ---\n\n--- Start of nested exception ---\n{3}\n--- End of nested exception ---\n";

        private Exception _nestedException;

        protected ModuleLoadExceptionHandlerException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // Restores the nested exception saved by GetObjectData under the same key name.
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
        public override string ToString()
        {
            string text;
            // Each null part becomes an empty string so the format call never receives a null
            // argument.
            if (this.InnerException != null)
            {
                text = this.InnerException.ToString();
            }
            else
            {
                text = string.Empty;
            }
            string text2;
            if (this.NestedException != null)
            {
                text2 = this.NestedException.ToString();
            }
            else
            {
                text2 = string.Empty;
            }
            object[] array = new object[4];
            array[0] = base.GetType();
            string text3;
            if (this.Message != null)
            {
                text3 = this.Message;
            }
            else
            {
                text3 = string.Empty;
            }
            array[1] = text3;
            string text4;
            if (text != null)
            {
                text4 = text;
            }
            else
            {
                text4 = string.Empty;
            }
            array[2] = text4;
            string text5;
            if (text2 != null)
            {
                text5 = text2;
            }
            else
            {
                text5 = string.Empty;
            }
            array[3] = text5;
            return string.Format(formatString, array);
        }

        [SecurityCritical]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // The key must match the one read in the serialization constructor.
            info.AddValue("NestedException", this.NestedException, typeof(Exception));
        }
    }

}
