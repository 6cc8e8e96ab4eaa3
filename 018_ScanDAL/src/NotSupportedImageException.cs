using System;

namespace ScanDAL
{
    /// <summary>
    /// Ошибка срабатывающая при работе с не подходящим изображением.
    /// </summary>
    [Serializable]
    public class NotSupportedImageException : Exception
    {
        public NotSupportedImageException()
        {
        }

        public NotSupportedImageException(string message) : base(message)
        {
        }

        /// <summary>
        /// Keeps the underlying error as InnerException, so its details and stack trace survive
        /// rethrowing.
        /// </summary>
        public NotSupportedImageException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
