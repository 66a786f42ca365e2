/*
 * Exception that Execute turns into an error response, copying both its message and its Tag. The
 * four constructors follow the usual exception pattern, including the serialization one.
 */
using System;
using System.Runtime.Serialization;

namespace UiPath.Integration.OfficeExtensions.ExcelAddin
{
    [Serializable]
    public class ExcelAddinSetupException : Exception
    {
        /// <summary>
        /// No constructor sets it, so it stays null unless assigned after construction.
        /// </summary>
        public string Tag { get; set; }

        public ExcelAddinSetupException()
        {
        }

        public ExcelAddinSetupException(string message)
            : base(message)
        {
        }

        public ExcelAddinSetupException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected ExcelAddinSetupException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
