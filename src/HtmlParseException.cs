/*
 * An Exception subclass whose three constructors just forward an optional message and inner
 * exception to the base class.
 */
using System;

namespace TALLENEX.Applications.StruWalker.Controls 
{
    public class HtmlParseException : Exception
    {
        public HtmlParseException() { }
        public HtmlParseException(string message) : base(message) { }
        public HtmlParseException(string message, Exception inner) : base(message, inner) { }
    }

}
