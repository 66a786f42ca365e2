/*
 * Exception for a failed repair action. It provides the standard constructor set, including the
 * serialization constructor that a [Serializable] exception needs.
 */
using System;
using System.Runtime.Serialization;

namespace UiPath.Integration.OfficeExtensions.OfficeRepair
{
    [Serializable]
    public class RepairActionException : Exception
    {
        public RepairActionException()
        {
        }

        public RepairActionException(string message) : base(message)
        {
        }

        public RepairActionException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// The runtime calls this to rebuild the exception when it is deserialized.
        /// </summary>
        protected RepairActionException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
