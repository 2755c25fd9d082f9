using System;
using System.Collections.Generic;
using System.IO;

namespace SerzTools.SerzStream
{
	/// <summary>
	/// Represents a D:Nil element found in a *.serz stream file
	/// </summary>
	public class SerzStreamDNilElement : SerzStreamElementBase
	{
		/// <summary>
		/// Create a new D:Nil element
		/// </summary>
		/// <param name="parent">Parent element</param>
		public SerzStreamDNilElement(SerzStreamContainerElement parent)
		{
			Parent = parent;
			ParentStream = parent.ParentStream;
		}

		/// <summary>
		/// Generates an XML formatted string representing this D:Nil element
		/// </summary>
		/// <returns></returns>
		public override string GetXMLData()
		{
			string rstr = "";
			for (int i = 0; i < Level; i++)
			{
				rstr += "    ";
			}

			rstr += "<d:nil/>" + Environment.NewLine;
			return rstr;
		}

		/// <summary>
		/// Saves data out to a serz file
		/// </summary>
		/// <param name="bw"><see cref="BinaryWriter"/> handling the serz file</param>
		internal override void SaveDataNew(ref BinaryWriter bw, List<int> stringIndexes, List<string> elements)
		{
			// The element list caches type-code strings already written; a hit writes only that
			// one-byte list index instead of the full code. The byte cast assumes the list stays
			// under 255 entries, since 255 is the new-entry marker.
			int elementIndex = elements.IndexOf(GetInternalElementID());
			if (elementIndex != -1)
			{
				bw.Write((byte)elementIndex);
			}
			else
			{
				// 255 flags a first occurrence: marker, then the DNil code, then the code joins
				// the list so later nils use its index.
				bw.Write((byte)255);
				bw.Write((byte)SerzStreamElementType.DNil);
				elements.Add(GetInternalElementID());
			}
		}

		/// <summary>
		/// DNil is 0x4E, so the ID is the decimal string "78".
		/// </summary>
		private static string GetInternalElementID() { return ((byte)SerzStreamElementType.DNil).ToString(); }

		/// <summary>
		/// Nil carries no strings, so there is nothing to collect or remap.
		/// </summary>
		internal override void GiveMeYourStringIndexes(List<int> stringIndexes)
		{
		}

		internal override void RebuildIndexes(List<string> newStrings)
		{
		}

	}
}
