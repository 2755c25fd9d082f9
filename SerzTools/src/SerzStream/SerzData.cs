using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

namespace SerzTools.SerzStream
{
    /// <summary>
    /// Holds one parsed serialized file: the shared string table, the table of element signatures
    /// seen so far, and a root container whose children are the file's top-level elements.
    /// </summary>
    public class SerzData
    {
        /// <summary>
        /// String table indexed by every element; on read, strings are appended in the order they
        /// first appear, so their positions match the indexes the file uses for repeats.
        /// </summary>
        public List<string> cDeltaStrings;
        /// <summary>
        /// Element signatures in first-seen order, such as "80:3" or "86:1:2"; a byte below 0xFF in
        /// the stream is an index into this list and replays that signature without a name or type.
        /// </summary>
        internal List<string> binElements;
        internal SerzStreamContainerElement baseElement;

        public SerzData()
        {
            init();
        }

        public SerzData(FileStream s)
        {
            init();
            OpenFile(s);
        }

        public void OpenFile(string FileName)
        {
            // The stream is also closed when reading throws.
            using (FileStream s = new FileStream(FileName, FileMode.Open, FileAccess.Read))
                OpenFile(s);
        }

        /// <summary>
        /// Reads the whole stream into a tree under baseElement and closes the stream when done. It
        /// expects fresh lists: strings from an earlier read would shift the indexes that repeated
        /// strings refer to.
        /// </summary>
        public void OpenFile(FileStream s)
        {
            BinaryReader br = new BinaryReader(s);
            UInt32 flag = br.ReadUInt32();
            int level = 0;

            //Make sure we have a sane file
            if (flag != 0x5A5A5A53)
                throw new Exception(Global.RetreiveLangageItem(74, "File format appears to be incorrect"));

            // Skips the four bytes after the magic; SaveFile writes 0x00010000 there.
            br.BaseStream.Position += 4;

            SerzStreamContainerElement currentElement;
            //create our base element
            this.baseElement = currentElement = new SerzStreamContainerElement(null, -1, -1);
            baseElement.ParentStream = this;
            baseElement.Level = level;

            bool reading = true;
            while (reading)
            {
                //grab the first byte to test against
                byte elementType = br.ReadByte();

                // 0xFF starts a full element whose name and type strings follow inline. Any other
                // byte is a short form that reuses an earlier signature.
                if (elementType == 0xFF)
                {
                    elementType = br.ReadByte();
                    switch ((SerzStreamElementType)elementType)
                    {
                        // Container Element, of the form ( OpenElement 
                        // <StringLength> <StringBytes> <ID> <NumChildren> )
                        // ID and the NumChildren ULongs shouldn't get flagged as
                        // elements, and thusly take up string slots, so we'll read them here
                        case SerzStreamElementType.OpenElement:
                            SerzStreamContainerElement c;
                            int id = 0;
                            // The name is read before the signature is recorded, so a string
                            // defined inline here already has its table index when the key is
                            // built.
                            int nameIndex = this.addStringToList(ref br);
                            this.addContainerElementToList(elementType, (Int16)nameIndex);
                            id = br.ReadInt32();
                            // Child count is skipped; the tree is closed by CloseElement markers
                            // instead of by counting.
                            br.ReadInt32();
                            //Create a new Container element (this)
                            c = new SerzStreamContainerElement(currentElement, nameIndex, id);
                            currentElement = c;
                            currentElement.Level = level;
                        
                            //now increase our level
                            level++;
                            break;

                        // DataBlob Element, with the form ( DBlob <Length> <Data> ) 
                        // Length refers to the length in bytes (duh).
                        case SerzStreamElementType.DBlob:
                            int length = br.ReadInt32();
                            byte[] data = br.ReadBytes(length);

                            //add element to list if it doesn't already exist there.
                            this.addDBlobElementToList();

                            SerzStreamDBlobElement d = new SerzStreamDBlobElement(currentElement, ref data);
                            d.Level = level;

                            break;

                        // Close Element, of the form ( CloseElement <StringIndex> )
                        case SerzStreamElementType.CloseElement:
                            //Work out what our parent container is.
                            currentElement = currentElement.Parent;
                            //Move our stream past the string
                            Int16 index = br.ReadInt16();
                            // The close marker's index is used only to build the signature key
                            // "112:index". The tree is rebuilt from currentElement and never
                            // checks that this matches the open name.
                            this.addContainerElementToList(elementType, index);
                            //finally decrement our level
                            level--;
                            break;

                        // Data Element, of the form ( DataElement <Name><Type><Data> )
                        // The Data value is typically a DeltaString index, an unsigned int,
                        // a boolean, or a short
                        case SerzStreamElementType.DataElement:

                            //read the string off
                            int namestrIndex = this.addStringToList(ref br);
                            //read our string index
                            int typestrIndex = this.addStringToList(ref br);
                            //work out what we need to read
                            UInt64 elementData = getElementData(ref br, typestrIndex);

                            SerzStreamDataElement e = new SerzStreamDataElement(currentElement, namestrIndex, typestrIndex, elementData);

                            e.Level = level;
                            // The signature is recorded only after getElementData, so a
                            // cDeltaString value defined inline is added to the string table
                            // before this key is stored.
                            this.addDataElementToList(elementType, (short)namestrIndex, (short)typestrIndex);
                            break;

                        // DNil Element, consists of a single byte
                        case SerzStreamElementType.DNil:
                            SerzStreamDNilElement f = new SerzStreamDNilElement(currentElement);

                            f.Level = level;
                            this.addDNilElementToList();
                            break;

                        // Don't know what unk43 does, but it's 6 bytes in total
                        case SerzStreamElementType.unk43:
                            SerzStreamUnk43Element h = new SerzStreamUnk43Element(currentElement);
                            h.Level = level;
                            this.addUnk43ElementToList();
                            // One type byte plus these five bytes make up the six bytes of this
                            // element.
                            h.Data = br.ReadBytes(5);
                            break;

                        // Unrecognised element type
                        default:
                            throw new UnknownElementException(elementType, (int)br.BaseStream.Position);
                    }

                    // check for EOF incase we have some unrecognised flags at the end of file
                    if (br.BaseStream.Position == br.BaseStream.Length)
                    {
                        reading = false;
                    }

                }
                else
                {
                    // A byte past the end of binElements throws ArgumentOutOfRangeException.
                    // Signature fields split on ':' give the element type, then the name index,
                    // then the type index.
                    string el = binElements[elementType];
                    string[] els = el.Split(new char[] { ':' });
                    SerzStreamElementType h = (SerzStreamElementType)(Convert.ToByte(els[0]));
                    switch (h)
                    {
                        case SerzStreamElementType.OpenElement:
                            SerzStreamContainerElement c;
                            int id = br.ReadInt32();
                            br.ReadInt32();
                        
                            //Create a new Container element (this)
                            c = new SerzStreamContainerElement(currentElement, Convert.ToInt16(els[1]), id);
                            currentElement = c;
                            currentElement.Level = level;
                        
                            //now increase our level
                            level++;
                        
                            break;
                        case SerzStreamElementType.DBlob:
                            int length = br.ReadInt32();
                            byte[] data = br.ReadBytes(length);

                            SerzStreamDBlobElement d = new SerzStreamDBlobElement(currentElement, ref data);
                            d.Level = level;
                        
                            break;
                        case SerzStreamElementType.CloseElement:
                            //Work out what our parent container is.
                            currentElement = currentElement.Parent;

                            //finally decrement our level
                            level--;
                            break;
                        case SerzStreamElementType.DataElement:
                            int namestrIndex = Convert.ToInt16(els[1]);
                            int typestrIndex = Convert.ToInt16(els[2]);
                            //work out what we need to read
                            UInt64 elementData = getElementData(ref br, typestrIndex);

                            SerzStreamDataElement e = new SerzStreamDataElement(currentElement, namestrIndex, typestrIndex, elementData);

                            e.Level = level;

                            break;
                        case SerzStreamElementType.DNil:
                            SerzStreamDNilElement f = new SerzStreamDNilElement(currentElement);

                            f.Level = level;
                            break;
                        case SerzStreamElementType.unk43:
                            SerzStreamUnk43Element g = new SerzStreamUnk43Element(currentElement);
                            g.Level = level;
                            g.Data = br.ReadBytes(5);
                            break;
                        default:
                            throw new UnknownElementException(elementType, (int)br.BaseStream.Position);
                    }

                    // check for EOF incase we have some unrecognised flags at the end of file
                    if (br.BaseStream.Position == br.BaseStream.Length)
                    {
                        reading = false;
                    }


                }

            }

            // And close our filestream
            s.Close();
        }

        /// <summary>
        /// Reads the value whose size depends on the type name: a string reference, or 8, 4, 2 or
        /// 1 bytes for the number types. Any other type name reads nothing and returns 0, which
        /// leaves the stream out of step.
        /// </summary>
        private UInt64 getElementData(ref BinaryReader br, int de_typeIndex)
        {
            UInt64 elementData = 0;

            if (cDeltaStrings[de_typeIndex] == "cDeltaString")
            {
                elementData = (uint)this.addStringToList(ref br);
            }
            else
            {
                if (cDeltaStrings[de_typeIndex] == "sUInt32")
                {
                    elementData = br.ReadUInt32();
                }
                else if (cDeltaStrings[de_typeIndex] == "sUInt16")
                {
                    elementData = br.ReadUInt16();
                }
                else if (cDeltaStrings[de_typeIndex] == "bool")
                {
                    elementData = br.ReadByte();
                }
                // The other number types keep their bytes as they are, so a save writes them back.
                else if (cDeltaStrings[de_typeIndex] == "sInt32" || cDeltaStrings[de_typeIndex] == "sFloat32")
                {
                    elementData = br.ReadUInt32();
                }
                else if (cDeltaStrings[de_typeIndex] == "sInt16")
                {
                    elementData = br.ReadUInt16();
                }
                else if (cDeltaStrings[de_typeIndex] == "sInt8" || cDeltaStrings[de_typeIndex] == "sUInt8")
                {
                    elementData = br.ReadByte();
                }
                else if (cDeltaStrings[de_typeIndex] == "sInt64" || cDeltaStrings[de_typeIndex] == "sUInt64")
                {
                    elementData = br.ReadUInt64();
                }
            }

            return elementData;
        }


        private int addUnk43ElementToList()
        {
            string s;

            s = ((byte)SerzStreamElementType.unk43).ToString();

            if (binElements.IndexOf(s) == -1)
            {
                binElements.Add(s);
            }

            return binElements.IndexOf(s);

        }

        private int addDNilElementToList()
        {
            string s;

            s = ((byte)SerzStreamElementType.DNil).ToString();

            if (binElements.IndexOf(s) == -1)
            {
                binElements.Add(s);
            }

            return binElements.IndexOf(s);

        }

        private int addDBlobElementToList()
        {
            string s;

            s = ((byte)SerzStreamElementType.DBlob).ToString();

            if (binElements.IndexOf(s) == -1)
            {
                binElements.Add(s);
            }

            return binElements.IndexOf(s);

        }

        private int addContainerElementToList(byte bytecode, Int16 stringIndex)
        {
            string s;

            s = bytecode.ToString() + ":" + stringIndex.ToString();

            if (binElements.IndexOf(s) == -1)
            {
                binElements.Add(s);
            }

            return binElements.IndexOf(s);
        }

        private int addDataElementToList(byte bytecode, Int16 stringIndex, Int16 stringTypeIndex)
        {
            string s;

            s = bytecode.ToString() + ":" + stringIndex.ToString() + ":" + stringTypeIndex.ToString();

            if (binElements.IndexOf(s) == -1)
            {
                binElements.Add(s);
            }

            return binElements.IndexOf(s);
        }

        /// <summary>
        /// Reads a string reference: the 0xFFFF hint is followed by an Int32 length and ASCII
        /// bytes, and any other value is already a table index. For example, FF FF 03 00 00 00 'a'
        /// 'b' 'c' adds "abc" at the next index.
        /// </summary>
        private int addStringToList(ref BinaryReader br)
        {

            ushort stringHint = br.ReadUInt16();

            if (stringHint == 0xFFFF)
            {
                int stringLen = br.ReadInt32();

                byte[] s = br.ReadBytes(stringLen);

                ASCIIEncoding ae = new ASCIIEncoding();

                string theString = ae.GetString(s);

                this.cDeltaStrings.Add(theString);
                // IndexOf returns the first match, so if an inline string repeats text already in
                // the table, the earlier slot is returned rather than the new one.
                return this.cDeltaStrings.IndexOf(theString);
            }
            else
            {
                return stringHint;
            }
        }

        private void init()
        {
            cDeltaStrings = new List<string>();
            binElements = new List<string>();
        }

        public override string ToString()
        {
            return this.baseElement.GetXMLData();
        }

        /// <summary>
        /// Walks a backslash-separated path from the root, taking the first container child that
        /// matches each segment, such as "A\B". It returns null as soon as a segment has no match.
        /// </summary>
        public SerzStreamContainerElement GetContainer(string p)
        {
            //Current Container
            SerzStreamContainerElement cur = baseElement, ret = cur;
            string[] subs = p.Split(new char[] { '\\' });

            int i = 0;
            while (i < subs.Length)
            {
                ret = cur;
                for (int j = 0; j < cur.Children.Count; j++)
                {
                    if (cur.Children[j] is SerzStreamContainerElement && ((SerzStreamContainerElement)cur.Children[j]).Name == subs[i])
                    {
                        cur = (SerzStreamContainerElement)cur.Children[j];
                        i++;
                        break;
                    }
                }
                // If no child matched, cur did not move, and that is how a missing segment is
                // detected.
                if (cur == ret)
                    return null;
            }

            return cur;
        }

        /// <summary>
        /// Writes the tree, then compacts the string table. The writing comes first because it can
        /// append strings that data elements later resolve by IndexOf.
        /// </summary>
        public void SaveFile(string fileName)
        {
            List<int> stringIndexes = new List<int>();
            List<string> elements = new List<string>();
            FileStream fs = new FileStream(fileName, FileMode.Create, FileAccess.Write);
            BinaryWriter bw = new BinaryWriter(fs);
            // Same magic and header word that OpenFile checks and skips.
            bw.Write((UInt32)0x5A5A5A53);
            bw.Write((UInt32)0x00010000);
            for (int i = 0; i < this.baseElement.Children.Count; i++)
            {
                // The signature and used-string lists start empty here, just as they do when
                // reading, so short-form indexes in the output refer to this file's own order.
                this.baseElement.Children[i].SaveDataNew(ref bw, stringIndexes, elements);
            }

            bw.Close();

            // build our new string indexes list
            stringIndexes.Clear();
            for (int i = 0; i < this.baseElement.Children.Count; i++)
            {
                this.baseElement.Children[i].GiveMeYourStringIndexes(stringIndexes);

            }
            // strip out repeated string indexes. 
            List<string> newStrs = new List<string>();
            for (int i = 0; i < stringIndexes.Count; i++)
            {
                if (!newStrs.Contains(this.cDeltaStrings[stringIndexes[i]]))
                {
                    newStrs.Add(this.cDeltaStrings[stringIndexes[i]]);
                }
            }
            // Each element finds its new index by name through the old table, so the table must be
            // replaced only after every element has been rebuilt.
            for (int i = 0; i < this.baseElement.Children.Count; i++)
            {
                this.baseElement.Children[i].RebuildIndexes(newStrs);
            }
            this.cDeltaStrings = newStrs;
        }

    }
}
