/*
 * Exception type that carries a message and can optionally wrap the exception that caused it.
 */
using System;

namespace Assets.GameBase
{
    public class DesynchronizationException : Exception
    {
        public DesynchronizationException(string message) : base(message)
        {
        }

        public DesynchronizationException(string message, Exception e) : base(message, e)
        {
        }
    }
}
