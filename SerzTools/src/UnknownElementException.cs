/*
 * Reports an element type byte the reader does not handle, together with the reader's position, in
 * a message looked up from the text table.
 */
using System;

namespace SerzTools
{
    public class UnknownElementException : Exception
    {

        private byte code;
        private int fpos;

        /// <summary>
        /// Without arguments the code is 0 and the position is -1.
        /// </summary>
        public UnknownElementException()
        {
            code = 0;
            fpos = -1;
        }

        public UnknownElementException(byte code, int filePosition)
        {
            this.code = code;
            this.fpos = filePosition;

        }

        public override string Message
        {
            get
            {
                return String.Format(Global.RetreiveLangageItem(75, "Unknown element of type {0} found. BinaryReader position: {1}"), code.ToString(), this.fpos.ToString());
            }
        }
    }
}
