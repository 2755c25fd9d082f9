/*
 * Common base for every tree node. It links each node to its container and to the owning SerzData,
 * and it stores the nesting depth used for indentation. It declares the four operations each node
 * type supplies: XML output, binary saving, and the two steps of the string-table rebuild.
 * WriteStringNew is the shared routine for writing a string reference.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

namespace SerzTools.SerzStream
{

    public abstract class SerzStreamElementBase
    {
        private SerzStreamContainerElement parent;

        public SerzStreamContainerElement Parent
        {
            get
            {
                return parent;
            }
            // Each non-null assignment appends this node to that parent's Children; setting null
            // leaves an earlier parent's list unchanged.
            set
            {
                this.parent = value;
                if (this.parent != null)
                {
                    value.Children.Add(this);
                }
            }
        }

        private SerzData parentStream;

        public SerzData ParentStream
        {
            get
            {
                return parentStream;
            }
            set
            {
                parentStream = value;
            }
        }

        private int level;

        public int Level
        {
            get
            {
                return level;
            }
            set
            {
                level = value;
            }
        }


        public abstract string GetXMLData();
        internal abstract void SaveDataNew(ref BinaryWriter bw, List<int> stringIndexes, List<string> elements);
        internal abstract void GiveMeYourStringIndexes(List<int> stringIndexes);
        internal abstract void RebuildIndexes(List<string> newStrings);

        /// <summary>
        /// Adds str to the table if absent. If str was already written in this save, only its
        /// two-byte position in usedStringIndexes is written. Otherwise it writes 0xFFFF, a
        /// four-byte length and the ASCII bytes, and records the string as written. For example,
        /// the first "Foo" is written in full and the second as its position.
        /// </summary>
        public void WriteStringNew(ref BinaryWriter bw, List<int> usedStringIndexes, string str)
        {
            //get index for this string
            int stringIndex = this.parentStream.cDeltaStrings.IndexOf(str);
            if (stringIndex == -1)
            {
                this.parentStream.cDeltaStrings.Add(str);
            }
            stringIndex = this.parentStream.cDeltaStrings.IndexOf(str);
            // see if we have an entry already
            int usedIndex = usedStringIndexes.IndexOf(stringIndex);

            if (usedIndex > -1)
            {
                bw.Write((ushort)(usedIndex));
            }
            else
            {
                // write out a hint.
                bw.Write((ushort)0xFFFF);
                bw.Write((uint)str.Length);
                ASCIIEncoding ae = new ASCIIEncoding();
                bw.Write(ae.GetBytes(str));
                usedStringIndexes.Add(stringIndex);
            }
        }



    }
}
