/*
 * Exception type for update failures, thrown on failed downloads, failed unpacking, archive
 * entries outside the app folder and server error replies.
 */
using System;

namespace GARVOLIA.Edu.InfoStick.EduTools.Entities.Exceptions
{
    public class UpdateException : Exception
    {
        public UpdateException() { }

        public UpdateException(string message)
            : base(message)
        {
        }

        public UpdateException(string message, Exception inner)
            : base(message, inner)
        {
        }

    }
}
