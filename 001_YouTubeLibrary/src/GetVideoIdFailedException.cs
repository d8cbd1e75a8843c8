using System;
using System.Runtime.Serialization;

namespace YouTubeLibrary
{
    /// <summary>
    ///     The Exception that is thrown when a YouTube Id fetch fails.
    /// </summary>
    public class GetVideoIdFailedException : Exception
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="GetVideoIdFailedException" /> class.
        /// </summary>
        public GetVideoIdFailedException()
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="GetVideoIdFailedException" /> class with a specified error message.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public GetVideoIdFailedException(string message)
            : base(message)
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="GetVideoIdFailedException" /> class with a specified error message and
        ///     a reference to the inner exception that is the cause of this exception.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="inner">The exception that is the cause of the current exception, or a null reference if no inner exception is specified.</param>
        public GetVideoIdFailedException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="GetVideoIdFailedException" /> class with serialized data.
        /// </summary>
        /// <param name="info">The <see cref="SerializationInfo" /> that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="StreamingContext" /> that contains contextual information about the source or destination.</param>
        protected GetVideoIdFailedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
