/*
 * Represents one typed value inside a container. Its name and type name are both held as indexes
 * into the owning string table. Its value is a 64-bit number read according to the type: a string
 * index for cDeltaString, otherwise the number's raw bytes. It renders itself as one XML line,
 * writes its binary form through SaveDataNew using the shared signature list, and takes part in
 * the table rebuild after a save. Edits from SetDataElement wait in the pending fields until
 * SaveDataNew applies them.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace SerzTools.SerzStream
{
    public class SerzStreamDataElement : SerzStreamElementBase
    {
        private int nameStringIndex;

        public int NameStringIndex
        {
            get
            {
                return nameStringIndex;
            }
            set
            {
                nameStringIndex = value;
            }
        }

        /// <summary>
        /// Holds the table index of the type name; Type reads it.
        /// </summary>
        private int dataStringIndex;

        public int DataStringIndex
        {
            get
            {
                return dataStringIndex;
            }
            set
            {
                dataStringIndex = value;
            }
        }

        private UInt64 data;

        public UInt64 Data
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
        /// Pending edits set by SetDataElement: the new text, and a type name not yet in the table,
        /// added to the table when the element is saved.
        /// </summary>
        private bool useNewData;
        private string newData;
        private bool useNewDataType;
        private string newDataType;

        /// <summary>
        /// A negative index gives "BASE".
        /// </summary>
        public string Name
        {
            get
            {
                if (this.nameStringIndex > -1)
                {
                    return this.ParentStream.cDeltaStrings[this.nameStringIndex];
                }
                return "BASE";
            }
        }

        /// <summary>
        /// A negative index gives "NONE".
        /// </summary>
        public string Type
        {
            get
            {
                if (this.dataStringIndex > -1)
                {
                    return this.ParentStream.cDeltaStrings[this.dataStringIndex];
                }
                return ("NONE");
            }
        }

        /// <summary>
        /// Assigning Parent appends this element to the parent's Children, so construction alone
        /// places it in the tree; parent must not be null.
        /// </summary>
        public SerzStreamDataElement(SerzStreamContainerElement parent, 
            int nameStringIndex, int typeStringIndex, UInt64 data)
        {
            this.ParentStream = parent.ParentStream;
            this.Parent = parent;
            
            this.nameStringIndex = nameStringIndex;
            this.dataStringIndex = typeStringIndex;

            this.data = data;

        }

        /// <summary>
        /// Only cDeltaString, sUInt32, sUInt16 and bool values are printed, matched without regard
        /// to case. Other types give an empty element; for example, a sFloat32 named x shows as
        /// &lt;x d:Type="sFloat32"&gt;&lt;/x&gt;.
        /// </summary>
        public override string GetXMLData()
        {
            string retVal = "";
            int i;
            for (i = 0; i < this.Level; i++)
                retVal += "    ";
            // Value text is escaped; names and types are inserted as they are.
            retVal += "<" + this.ParentStream.cDeltaStrings[this.nameStringIndex] + " d:Type=\""
                + this.ParentStream.cDeltaStrings[this.dataStringIndex] + "\">";
            switch (this.ParentStream.cDeltaStrings[this.dataStringIndex].ToLower())
            {
                case "cdeltastring":
                    // Data is the string's table index; the text itself is escaped.
                    retVal += System.Security.SecurityElement.Escape(this.ParentStream.cDeltaStrings[(int)this.data]);
                    break;
                case "suint32":
                case "suint16":
                case "bool":
                    // Numbers print in decimal, and a bool prints as 0 or 1.
                    retVal += this.data;
                    break;

            }
            retVal += "</" + this.ParentStream.cDeltaStrings[this.nameStringIndex] + ">" + Environment.NewLine;

            return retVal;
        }

        internal bool UseNewData
        {
            get
            {
                return useNewData;
            }
            set
            {
                useNewData = value;
            }
        }

        internal string NewData
        {
            get
            {
                return newData;
            }
            set
            {
                newData = value;
            }
        }

        internal bool UseNewDataType
        {
            get
            {
                return useNewDataType;
            }
            set
            {
                useNewDataType = value;
            }
        }

        internal string NewDataType
        {
            get
            {
                return newDataType;
            }
            set
            {
                newDataType = value;
            }
        }

        /// <summary>
        /// The signature is the type byte, name index and type index. A repeat is written as its
        /// one-byte position in elements; a first occurrence is written as 0xFF, the type byte,
        /// then the name and type strings. The value always follows, sized by type: 4 bytes for the
        /// 32-bit types, 2 for 16-bit, 1 for bool and 8-bit, 8 for 64-bit, and a string reference
        /// for cDeltaString. An unknown type throws after the header is written.
        /// </summary>
        internal override void SaveDataNew(ref BinaryWriter bw, List<int> stringIndexes, List<string> elements)
        {
            List<string> dStrings = this.ParentStream.cDeltaStrings;
            // An edited type goes into the table first, so the key below and the value switch
            // use the type that is written, and it is not matched against the old signature.
            if (this.useNewDataType)
            {
                if (dStrings.IndexOf(newDataType) == -1)
                    dStrings.Add(newDataType);
                this.dataStringIndex = dStrings.IndexOf(newDataType);
            }
            int elementIndex = elements.IndexOf(this.GetInternalElementID());

            if (elementIndex != -1)
            {
                bw.Write((byte)elementIndex);
            }
            else
            {
                elements.Add(this.GetInternalElementID());

                // write flag
                bw.Write((byte)255);
                bw.Write((byte)SerzStreamElementType.DataElement);
                // write out the name string(s)

                WriteStringNew(ref bw, stringIndexes, this.Name);
                if (this.useNewDataType)
                {
                    WriteStringNew(ref bw, stringIndexes, this.newDataType);
                }
                else
                {
                    WriteStringNew(ref bw, stringIndexes, this.Type);
                }
            }

            // The type name is matched without regard to case.
            switch (this.ParentStream.cDeltaStrings[this.dataStringIndex].ToLower())
            {
                case "cdeltastring":
                    if (!this.useNewData)
                    {
                        WriteStringNew(ref bw, stringIndexes, dStrings[(int)this.data]);
                    }
                    else
                    {
                        // rather than try to fiddle our string indexes, we'll just add it to the file and move on.
                        WriteStringNew(ref bw, stringIndexes, this.newData);
                        // WriteStringNew has just added newData to the table if it was missing, so
                        // this index is valid. Data now points at the new text, and the old string
                        // is dropped by the rebuild when nothing else refers to it.
                        this.data = (UInt64)(this.ParentStream.cDeltaStrings.IndexOf(this.newData));
                    }
                    break;
                case "suint32":
                case "sint32":
                case "sfloat32":
                    bw.Write((UInt32)this.data);
                    break;
                case "suint16":
                case "sint16":
                    bw.Write((UInt16)this.data);
                    break;
                case "bool":
                case "sint8":
                case "suint8":
                    bw.Write((byte)(this.data));
                    break;
                case "sint64":
                case "suint64":
                    bw.Write(this.data);
                    break;
                default:
                    throw new Exception(String.Format(Global.RetreiveLangageItem(73, "Can't understand the format: {0}"), this.ParentStream.cDeltaStrings[this.dataStringIndex]));
            }
        }

        
           
        /// <summary>
        /// For example, name 4 and type 5 give "86:4:5", the same key SerzData builds when reading
        /// a data element.
        /// </summary>
        private string GetInternalElementID()
        {
            return (((byte)SerzStreamElementType.DataElement).ToString() + ":" + this.nameStringIndex.ToString() + ":" + this.dataStringIndex.ToString());
        }

        /// <summary>
        /// The value's index is added for strings too, so text referenced only as a value survives
        /// the rebuild.
        /// </summary>
        internal override void GiveMeYourStringIndexes(List<int> stringIndexes)
        {
            stringIndexes.Add(this.nameStringIndex);
            stringIndexes.Add(this.dataStringIndex);
            if (this.Type == "cDeltaString")
            {
                stringIndexes.Add((int)this.data);
            }
        }

        internal override void RebuildIndexes(List<string> newStrings)
        {
            // The type is read through the old table before its index is replaced.
            bool isString = this.Type == "cDeltaString";
            // Name and Type still read the old table here.
            this.nameStringIndex = newStrings.IndexOf(this.Name);
            this.dataStringIndex = newStrings.IndexOf(this.Type);
            if (isString)
            {
                // Old index, to text through the old table, to position in newStrings. For
                // example, old index 7 holding "x" becomes the index where "x" sits in the new
                // list.
                this.data = (UInt64)(newStrings.IndexOf(this.ParentStream.cDeltaStrings[(int)this.data]));
            }


        }

    }

}
