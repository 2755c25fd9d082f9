/*
 * Holds a raw byte payload inside a container. GetXMLData shows it as a d:blob tag whose size
 * attribute is the byte count and whose body is grouped hex. SaveDataNew writes a one-byte short
 * form or a full marker through the signature list that the other elements share, then a length
 * and the bytes. A blob holds no string indexes, so string compaction passes over it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

namespace SerzTools.SerzStream
{
    public class SerzStreamDBlobElement : SerzStreamElementBase
    {

        public SerzStreamDBlobElement(SerzStreamContainerElement parent, ref byte[] data)
        {
            // The parent is dereferenced here, so a null parent throws, and the blob takes its
            // string table from the parent.
            this.ParentStream = parent.ParentStream;
            this.Parent = parent;
            // The array reference is kept as it is, so later changes to that array show in the XML
            // and in the saved bytes.
            this.data = data;
        }

        /// <summary>
        /// Renders the bytes as upper-case hex in groups of 16 hex characters (8 bytes) separated
        /// by spaces, four groups per line. For example, 40 bytes give 80 characters: four groups
        /// on the first line and one on the second.
        /// </summary>
        private string getDataHex()
        {
            StringBuilder retVal = new StringBuilder(this.data.Length * 2);
            String hex;
            int j = 0;
            for (int i = 0; i < this.data.Length; i++)
            {
                // Base 16 gives no leading zero, e.g. 0x0A becomes "a", so single digits are
                // padded to two characters below.
                hex = Convert.ToString(this.data[i], 16);
                if (hex.Length == 0)
                {
                    retVal.Append("00");
                }
                else if (hex.Length == 1)
                {
                    retVal.Append("0");
                    retVal.Append(hex);
                }
                else
                {
                    retVal.Append(hex);

                }

            }

            hex = retVal.ToString().ToUpper();
            // The extra capacity allows one separator per 16-character group.
            retVal = new StringBuilder(hex.Length + hex.Length / 16);

            for (int i = 0; i < hex.Length; i += 16)
            {
                // j counts the groups on the current line, so a line break comes before every
                // fifth group.
                if (j == 4)
                {
                    retVal.Append(Environment.NewLine);
                    j = 0;
                }
                // The last group gets no trailing space; a full-length last group also goes
                // through this branch.
                if (16 < hex.Length - i)
                {
                    retVal.Append(hex.Substring(i, 16));
                    retVal.Append(" ");
                }
                else
                {
                    retVal.Append(hex.Substring(i, hex.Length - i));
                }
                j++;
            }

            return retVal.ToString();
        }

        public override string GetXMLData()
        {

            StringBuilder retVal = new StringBuilder();
            for (int i = 0; i < this.Level; i++)
                retVal.Append("    ");

            retVal.Append("<d:blob d:size=\"" + data.Length + "\">");

            retVal.Append(this.getDataHex());

            retVal.Append("</d:blob>" + Environment.NewLine);

            return retVal.ToString();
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
        /// Writes a Int32 length and then the bytes; a null Data throws here.
        /// </summary>
        internal override void SaveDataNew(ref BinaryWriter bw, List<int> stringIndexes, List<string> elements)
        {
            // Every blob has the same key, so only the first blob written in a save uses the full
            // form and later blobs write its one-byte index.
            int elementIndex = elements.IndexOf(GetInternalElementID());
            if (elementIndex != -1)
            {
                bw.Write((byte)elementIndex);
            }
            else
            {
                bw.Write((byte)255);
                bw.Write((byte)SerzStreamElementType.DBlob);
                elements.Add(GetInternalElementID());
            }
            // The reader reads this as an Int32; both take the same four bytes.
            bw.Write((UInt32)(this.data.Length));
            bw.Write(this.data);

        }

        private static string GetInternalElementID()
        {
            return (((byte)SerzStreamElementType.DBlob).ToString());
        }

        internal override void GiveMeYourStringIndexes(List<int> stringIndexes)
        {
           
        }

        internal override void RebuildIndexes(List<string> newStrings)
        {
            
        }
    }
}
