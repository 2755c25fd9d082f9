/*
 * Holds an element of type 0x43 whose five payload bytes are kept as read and written back
 * unchanged. It prints nothing in the XML output and references no strings, so the string-table
 * rebuild passes over it.
 */
using System;
using System.Collections.Generic;

namespace SerzTools.SerzStream
{
    public class SerzStreamUnk43Element : SerzStreamElementBase
    {

        public SerzStreamUnk43Element(SerzStreamContainerElement parent)
        {
            ParentStream = parent.ParentStream;
            Parent = parent;
        }

        public override string GetXMLData()
        {
            return "";
        }
        private byte[] data;

        public byte[] Data
        {
            get
            {
                return data;
            }
            set
            {
                data = value;
            }
        }

        /// <summary>
        /// The first occurrence writes 0xFF and the type byte; later ones write the signature's
        /// one-byte position. The stored bytes follow in both cases.
        /// </summary>
        internal override void SaveDataNew(ref System.IO.BinaryWriter bw, List<int> stringIndexes, List<string> elements)
        {
            int elementIndex = elements.IndexOf(GetInternalElementID());
            if (elementIndex != -1)
            {
                bw.Write((byte)elementIndex);
            }
            else
            {
                bw.Write((byte)255);
                bw.Write((byte)SerzStreamElementType.unk43);
                elements.Add(GetInternalElementID());
            }

            bw.Write(this.data);

        }

        private static string GetInternalElementID()
        {
            return (((byte)SerzStreamElementType.unk43).ToString());
        }

        internal override void GiveMeYourStringIndexes(List<int> stringIndexes)
        {
            
        }

        internal override void RebuildIndexes(List<string> newStrings)
        {
            
        }
    }
}
