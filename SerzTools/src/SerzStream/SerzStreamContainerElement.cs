/*
 * Represents a named container node in the element tree. It owns an ordered child list and
 * resolves its name through the owning SerzData string table. It finds containers by
 * backslash-separated path and gets or sets child data elements and blobs. GetXMLData renders it
 * as indented text, recursively. SaveDataNew writes its binary form: each open or close signature
 * is written in full once, and after that as a one-byte index into the shared elements list. After
 * that write, SerzData runs GiveMeYourStringIndexes and then RebuildIndexes to compact the string
 * table.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

namespace SerzTools.SerzStream
{
    public class SerzStreamContainerElement : SerzStreamElementBase
    {
        /// <summary>
        /// Index into ParentStream.cDeltaStrings; -1 marks the base element, which has no name and
        /// renders as the XML declaration.
        /// </summary>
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
        /// Written back unchanged on save; only values above zero appear as d:id in the XML text.
        /// </summary>
        private int iD;

        public int ID
        {
            get
            {
                return iD;
            }
            set
            {
                iD = value;
            }
        }

        /// <summary>
        /// Filled by the Parent setter of each child, so children keep the order they were
        /// constructed in, which for a loaded file is file order.
        /// </summary>
        private List<SerzStreamElementBase> children;

        public List<SerzStreamElementBase> Children
        {
            get
            {
                return children;
            }
        }

        /// <summary>
        /// A negative index gives "BASE"; otherwise the name is the table entry at that index.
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
        /// ParentStream is copied from the parent before Parent is set, because the Parent setter
        /// appends this node to the parent's Children. The root passes null and gets its
        /// ParentStream assigned afterwards by its creator.
        /// </summary>
        public SerzStreamContainerElement(SerzStreamContainerElement parent, int nameStringIndex, int iD)
        {
            children = new List<SerzStreamElementBase>();
            if (parent != null)
            {
                ParentStream = parent.ParentStream;
            }
            Parent = parent;

            this.iD = iD;
            this.nameStringIndex = nameStringIndex;
        }

        /// <summary>
        /// Indents four spaces per Level, then writes the opening tag, each child's text in order,
        /// and the closing tag. The base element (index -1) writes the XML declaration instead and
        /// has no closing tag.
        /// </summary>
        public override string GetXMLData()
        {
            StringBuilder XMLData = new StringBuilder();
            int i;
            for (i = 0; i < this.Level; i++)
                XMLData.Append("    ");
            if (this.nameStringIndex > -1)
            {
                string firstNode = "";
                // String index 0 is treated as the root tag and gets the namespace and version
                // attributes; in a loaded file it is the first string added to the table.
                if (nameStringIndex == 0)
                {
                    firstNode = "<" + this.ParentStream.cDeltaStrings[this.nameStringIndex] + " xmlns:d=\"http://www.kuju.com/TnT/2003/Delta\" d:version=\"1.0\"";
                    XMLData.Append(firstNode);
                }
                else
                {
                    firstNode = "<" + this.ParentStream.cDeltaStrings[this.nameStringIndex];
                    XMLData.Append(firstNode);
                }
                // An ID of 0 or less is left out.
                if (this.iD > 0)
                {
                    XMLData.Append(" d:id=\"" + this.iD.ToString() + "\"");
                }
                XMLData.Append(">");

            }
            else
            {
                XMLData.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
            }
            XMLData.Append(Environment.NewLine);

            for (i = 0; i < this.children.Count; i++)
                XMLData.Append(this.children[i].GetXMLData());

            if (this.nameStringIndex > -1)
            {
                for (i = 0; i < this.Level; i++)
                    XMLData.Append("    ");

                XMLData.Append("</" + this.ParentStream.cDeltaStrings[this.nameStringIndex] + ">" + Environment.NewLine);
            }

            return XMLData.ToString();
        }

        /// <summary>
        /// Returns the .NET type for the first data child named p whose type name is one of the
        /// four listed; any other type name, or no such child, gives null.
        /// </summary>
        internal Type GetCDataType(string p)
        {
            for (int i = 0; i < this.children.Count; i++)
            {
                if (this.children[i] is SerzStreamDataElement && ((SerzStreamDataElement)this.children[i]).Name == p)
                {
                    switch (((SerzStreamDataElement)this.children[i]).ParentStream.cDeltaStrings[((SerzStreamDataElement)this.children[i]).DataStringIndex])
                    {
                        case "cDeltaString":
                            return typeof(String);
                        case "sUInt32":
                            return typeof(UInt32);
                        case "sUInt16":
                            return typeof(UInt16);
                        case "bool":
                            return typeof(Boolean);
                    }
                }
            }
            return null;

        }

        /// <summary>
        /// Does not change the value directly. It marks the new text on the element, and the type
        /// name when it is missing from the table; both are written, and added to the table if
        /// needed, when the file is saved.
        /// </summary>
        public void SetDataElement(string p, string newString)
        {
            // Every data child named p is marked, not only the first.
            for (int i = 0; i < this.children.Count; i++)
            {
                if (this.children[i] is SerzStreamDataElement && ((SerzStreamDataElement)this.children[i]).Name == p)
                {
                    SerzStreamDataElement e;
                    e = ((SerzStreamDataElement)this.children[i]);

                    // Only the presence of "cDeltaString" in the table is checked. When it is
                    // present the element's own type index stays as it is, and SaveDataNew uses
                    // NewData only when that type is cDeltaString.
                    int typeStringIndex = e.ParentStream.cDeltaStrings.IndexOf("cDeltaString");
                    if (typeStringIndex == -1)
                    {
                        e.UseNewDataType = true;
                        e.NewDataType = "cDeltaString";
                    }
                    e.UseNewData = true;
                    e.NewData = newString;
                }
            }
        }

        /// <summary>
        /// Returns the first match among the four readable types: the text from the table, a
        /// UInt32, a UInt16, or a bool where 1 is true. With no match it returns the boxed int 0,
        /// so the result's runtime type varies.
        /// </summary>
        public object GetDataElement(string p)
        {
            for (int i = 0; i < this.children.Count; i++)
            {
                if (this.children[i] is SerzStreamDataElement && ((SerzStreamDataElement)this.children[i]).Name == p)
                {
                    switch (((SerzStreamDataElement)this.children[i]).ParentStream.cDeltaStrings[((SerzStreamDataElement)this.children[i]).DataStringIndex])
                    {
                        case "cDeltaString":
                            // For strings, Data holds a table index, not the value itself.
                            return ((SerzStreamDataElement)this.children[i]).ParentStream.cDeltaStrings[(int)((SerzStreamDataElement)this.children[i]).Data];
                        case "sUInt32":
                            return (UInt32)((SerzStreamDataElement)this.children[i]).Data;
                        case "sUInt16":
                            return (UInt16)((SerzStreamDataElement)this.children[i]).Data;
                        case "bool":
                            return ((SerzStreamDataElement)this.children[i]).Data == 1;
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Walks the path one segment per pass, taking the first container child whose name
        /// matches. For example, "a\b" finds child a, then a's child b. If a segment has no match,
        /// cur still equals ret and null is returned.
        /// </summary>
        public SerzStreamContainerElement GetChildContainer(string p)
        {
            //Current Container
            SerzStreamContainerElement cur = this, ret = cur;
            string[] subs = p.Split(new char[] { '\\' });

            int i = 0;
            while (i < subs.Length)
            {
                ret = cur;
                for (int j = 0; j < cur.children.Count; j++)
                {
                    if (cur.children[j] is SerzStreamContainerElement && ((SerzStreamContainerElement)cur.children[j]).Name == subs[i])
                    {
                        cur = (SerzStreamContainerElement)cur.children[j];
                        i++;
                        break;
                    }
                }
                if (cur == ret)
                    return null;
            }

            return cur;
        }

        /// <summary>
        /// The part before the last backslash is resolved with GetChildContainer, and the last
        /// segment names the children to collect. For example, "a\b\c" gathers every container
        /// named c inside a\b.
        /// </summary>
        public SerzStreamContainerElement[] GetChildContainers(string p)
        {
            SerzStreamContainerElement currentContainer;
            if (p.Contains("\\"))
            {
                String[] pat = p.Split(new char[] { '\\' });
                String pattern = String.Join("\\", pat, 0, pat.Length - 1);

                currentContainer = this.GetChildContainer(pattern);
                p = pat[pat.Length - 1];
            }
            else
            {
                currentContainer = this;
            }
            if (currentContainer == null)
                return null;
            // Matches are counted first so the array is sized exactly, then filled in a second
            // pass; no match gives null rather than an empty array.
            int numItems = 0;
            for (int i = 0; i < currentContainer.children.Count; i++)
            {
                if (currentContainer.children[i] is SerzStreamContainerElement && ((SerzStreamContainerElement)currentContainer.children[i]).Name == p)
                {
                    numItems++;
                }
            }

            if (numItems > 0)
            {
                SerzStreamContainerElement[] retVal = new SerzStreamContainerElement[numItems];
                numItems = 0;
                for (int i = 0; i < currentContainer.children.Count; i++)
                {
                    if (currentContainer.children[i] is SerzStreamContainerElement && ((SerzStreamContainerElement)currentContainer.children[i]).Name == p)
                    {
                        retVal[numItems] = (SerzStreamContainerElement)currentContainer.children[i];
                        numItems++;
                    }
                }

                return retVal;
            }

            return null;

        }

        /// <summary>
        /// Only the first blob child is returned, or null when there is none.
        /// </summary>
        public byte[] GetDataBlob()
        {
            for (int i = 0; i < this.children.Count; i++)
            {
                if (this.children[i] is SerzStreamDBlobElement)
                {
                    return ((SerzStreamDBlobElement)this.children[i]).Data;
                }
            }
            return null;
        }

        /// <summary>
        /// The open signature is the type byte plus the name index. If it was already written in
        /// this save, its position in elements goes out as one byte. Otherwise 0xFF, the type byte
        /// and the name string are written, and the signature is appended. ID and child count
        /// follow either way, then the children, then the close marker, chosen the same way.
        /// </summary>
        internal override void SaveDataNew(ref BinaryWriter bw, List<int> stringIndexes, List<string> elements)
        {
            List<string> strings = this.ParentStream.cDeltaStrings;
            int elementIndex = elements.IndexOf(this.GetInternalElementID(false));
            if (elementIndex != -1)
            {
                bw.Write((byte)elementIndex);
            }
            else
            {
                bw.Write((byte)255);
                bw.Write((byte)SerzStreamElementType.OpenElement);
                this.WriteStringNew(ref bw, stringIndexes, this.Name);
                elements.Add(this.GetInternalElementID(false));
            }

            bw.Write((UInt32)this.iD);
            bw.Write((UInt32)this.Children.Count);
            for (int i = 0; i < this.Children.Count; i++)
            {
                this.Children[i].SaveDataNew(ref bw, stringIndexes, elements);
            }

            elementIndex = elements.IndexOf(this.GetInternalElementID(true));
            if (elementIndex != -1)
            {
                bw.Write((byte)elementIndex);
                return;
            }
            else
            {
                bw.Write((byte)255);
                bw.Write((byte)SerzStreamElementType.CloseElement);
                // The name is written as its position in stringIndexes, which is the order strings
                // were first written during this save and the order a reader adds them to its
                // table.
                bw.Write((UInt16)(stringIndexes.IndexOf(strings.IndexOf(this.Name))));
                elements.Add(this.GetInternalElementID(true));
            }


        }

        /// <summary>
        /// For example, name index 3 gives "80:3" for open and "112:3" for close, the same keys
        /// SerzData builds while reading.
        /// </summary>
        private string GetInternalElementID(bool closeElement)
        {
            return ((byte)(closeElement ? SerzStreamElementType.CloseElement : SerzStreamElementType.OpenElement)).ToString() + ":" + this.nameStringIndex.ToString();
        }

        /// <summary>
        /// Replaces the bytes of the first blob child only; does nothing when there is none.
        /// </summary>
        public void SetDataBlob(byte[] p)
        {
            for (int i = 0; i < this.children.Count; i++)
            {
                if (this.children[i] is SerzStreamDBlobElement)
                {
                    ((SerzStreamDBlobElement)this.children[i]).Data = p;
                    return;
                }
            }
        }

        /// <summary>
        /// The count rises before the compare, so index is 1-based: 1 is the first blob, while 0 or
        /// an index past the last blob changes nothing.
        /// </summary>
        public void SetDataBlobAt(int index, byte[] p)
        {
            int p_index = 0;
            for (int i = 0; i < this.children.Count; i++)
            {
                if (this.children[i] is SerzStreamDBlobElement)
                {
                    p_index++;
                    if (p_index == index)
                    {
                        ((SerzStreamDBlobElement)this.children[i]).Data = p;
                    }
                }
            }
        }

        /// <summary>
        /// Adds the name index, then each child's indexes depth-first; repeats are kept here and
        /// removed by SerzData afterwards.
        /// </summary>
        internal override void GiveMeYourStringIndexes(List<int> stringIndexes)
        {
            stringIndexes.Add(this.nameStringIndex);
            foreach (SerzStreamElementBase child in this.children)
            {
                child.GiveMeYourStringIndexes(stringIndexes);
            }
        }

        /// <summary>
        /// Name is read through the old table, because SerzData swaps in newStrings only after all
        /// RebuildIndexes calls finish.
        /// </summary>
        internal override void RebuildIndexes(List<string> newStrings)
        {
            nameStringIndex = newStrings.IndexOf(this.Name);
            foreach (SerzStreamElementBase child in this.children)
            {
                child.RebuildIndexes(newStrings);
            }
        }
    }
}
