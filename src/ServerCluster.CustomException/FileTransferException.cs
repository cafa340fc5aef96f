using System;

namespace PELDEBEX.ServerCluster.CustomException
{
    /// <summary>
    /// Thrown by a module's Download when a file cannot be transferred.
    /// </summary>
    public class FileTransferException : Exception
    {
        public enum ExceptionType
        {
            FileNotFoundExeption
        }

        private readonly ExceptionType type;
        public ExceptionType Type
        {
            get
            {
                return type;
            }
        }

        public FileTransferException(ExceptionType type, string message)
            : base(message)
        {
            this.type = type;
        }
    }
}
