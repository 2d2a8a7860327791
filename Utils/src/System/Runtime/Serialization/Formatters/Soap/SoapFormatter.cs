/*
 * Writes one- or two-dimensional string arrays as a SOAP-encoded XML envelope and reads such an
 * envelope back into a string array. Serialize picks the array type text and flattens a
 * two-dimensional array row by row. WriteArray then emits one item element per value. Deserialize
 * finds the first Array element and resolves items that point at another item through href. It
 * rebuilds a string[,] when the arrayType attribute names two sizes, and a string[] otherwise. Any
 * other object graph is refused with NotSupportedException.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Security;
using System.Text;
using System.Xml;

namespace System.Runtime.Serialization.Formatters.Soap
{
   public class SoapFormatter
   {
      /// <summary>Set by callers that guard the types read back; only string arrays are read.</summary>
      public SerializationBinder Binder { get; set; }

      /// <summary>
      /// The stream is written to but neither flushed nor closed here, so disposing it stays with
      /// the caller.
      /// </summary>
      public void Serialize(IO.Stream serializationStream, object graph)
      {
         if (graph is string[] strings)
         {
            // The declared size is the element count: three strings give "xsd:string[3]", which
            // Deserialize reads back as a one-dimensional array because it has no comma.
            WriteArray(serializationStream, "xsd:string[" + strings.Length.ToString(CultureInfo.InvariantCulture) + "]", strings);
            return;
         }

         if (graph is string[,] twoDimensionalStrings)
         {
            int rowCount = twoDimensionalStrings.GetLength(0);
            int columnCount = twoDimensionalStrings.GetLength(1);
            // Flattened row-major: in a 2×3 array, element [1,0] lands at index 3, the same order
            // in which Deserialize refills the grid.
            string[] flattened = new string[rowCount * columnCount];
            int index = 0;

            for (int row = 0; row < rowCount; row++)
            {
               for (int column = 0; column < columnCount; column++)
               {
                  flattened[index] = twoDimensionalStrings[row, column];
                  index++;
               }
            }

            // Both sizes go into the type text, e.g. "xsd:string[2,3]", because the flat item list
            // alone cannot tell the shape; invariant culture matches the invariant int.Parse on
            // the reading side.
            string arrayType = "xsd:string[" + rowCount.ToString(CultureInfo.InvariantCulture) + "," + columnCount.ToString(CultureInfo.InvariantCulture) + "]";
            WriteArray(serializationStream, arrayType, flattened);
            return;
         }

         // A null graph is reported as "null" instead of calling GetType on it.
         string typeName = graph == null ? "null" : graph.GetType().FullName;
         throw new System.NotSupportedException("SBAI stores only string arrays in soap files. Type: " + typeName);
      }

      public object Deserialize(IO.Stream serializationStream)
      {
         // Whitespace is kept, so that a value of only spaces or line breaks reads back whole.
         XmlDocument document = new XmlDocument { PreserveWhitespace = true };
         document.Load(serializationStream);
         XmlNode arrayNode = null;

         // Elements are visited in document order and matched by local name only, so any namespace
         // prefix on Array is accepted; only the first match is read.
         foreach (XmlNode node in document.GetElementsByTagName("*"))
         {
            if (node.LocalName == "Array")
            {
               arrayNode = node;
               break;
            }
         }

         if (arrayNode == null)
         {
            throw new System.NotSupportedException("SBAI soap reader found no string array.");
         }

         string arrayType = "";

         if (arrayNode.Attributes != null)
         {
            // If several attributes share the local name arrayType, the last one wins.
            foreach (XmlAttribute attribute in arrayNode.Attributes)
            {
               if (attribute.LocalName == "arrayType")
               {
                  arrayType = attribute.Value;
               }
            }
         }

         Dictionary<string, string> referencedValues = new Dictionary<string, string>();
         List<XmlNode> itemNodes = new List<XmlNode>();

         foreach (XmlNode child in arrayNode.ChildNodes)
         {
            if (child.LocalName != "item")
            {
               continue;
            }

            itemNodes.Add(child);
            string id = AttributeValue(child, "id");
            string href = AttributeValue(child, "href");

            // Only items with an id and no href become reference targets; a later duplicate id
            // replaces the earlier text.
            if (id.Length > 0 && href.Length == 0)
            {
               referencedValues[id] = child.InnerText;
            }
         }

         List<string> values = new List<string>();

         // This second pass is needed because an href may point at an item that comes after it.
         // Each item yields exactly one value, in document order; an href whose target is missing
         // yields an empty string.
         foreach (XmlNode child in itemNodes)
         {
            string href = AttributeValue(child, "href");

            if (href.Length > 0)
            {
               // Strips the leading '#', so href "#ref-2" looks up id "ref-2".
               string referenceId = href.TrimStart('#');
               string value = "";

               if (referencedValues.ContainsKey(referenceId))
               {
                  value = referencedValues[referenceId];
               }

               values.Add(value);
            }
            else
            {
               values.Add(child.InnerText);
            }
         }

         // For "xsd:string[2,3]" the dimension is "2,3"; with no arrayType attribute or no '[', it
         // stays empty and a string[] is returned.
         int bracketIndex = arrayType.IndexOf('[');
         string dimension = "";

         if (bracketIndex >= 0)
         {
            dimension = arrayType.Substring(bracketIndex + 1).TrimEnd(']');
         }

         if (dimension.Contains(","))
         {
            string[] parts = dimension.Split(',', System.StringSplitOptions.None);
            // Non-numeric sizes make int.Parse throw FormatException.
            int rowCount = int.Parse(parts[0], CultureInfo.InvariantCulture);
            int columnCount = int.Parse(parts[1], CultureInfo.InvariantCulture);
            string[,] result = new string[rowCount, columnCount];
            int index = 0;

            for (int row = 0; row < rowCount; row++)
            {
               for (int column = 0; column < columnCount; column++)
               {
                  // Too few items are padded with empty strings, and items beyond rows×columns are
                  // dropped.
                  result[row, column] = index < values.Count ? values[index] : "";
                  index++;
               }
            }

            return result;
         }

         // The length comes from the number of items, not from the declared size.
         return values.ToArray();
      }

      /// <summary>
      /// Matches by local name, ignoring any prefix, and returns the first match; a missing
      /// attribute and an empty one both give "", which callers treat as absent.
      /// </summary>
      private static string AttributeValue(XmlNode node, string localName)
      {
         if (node.Attributes == null)
         {
            return "";
         }

         foreach (XmlAttribute attribute in node.Attributes)
         {
            if (attribute.LocalName == localName)
            {
               return attribute.Value ?? "";
            }
         }

         return "";
      }

      /// <summary>
      /// Each item gets id "ref-N", starting at N=2 for index 0; no href is written, so Deserialize
      /// reads every item from its own text.
      /// </summary>
      private static void WriteArray(IO.Stream serializationStream, string arrayType, string[] values)
      {
         StringBuilder soap = new StringBuilder();
         soap.Append("<SOAP-ENV:Envelope xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:SOAP-ENC=\"http://schemas.xmlsoap.org/soap/encoding/\" xmlns:SOAP-ENV=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:clr=\"http://schemas.microsoft.com/soap/encoding/clr/1.0\" SOAP-ENV:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\">");
         soap.Append("<SOAP-ENV:Body>");
         soap.Append("<SOAP-ENC:Array SOAP-ENC:arrayType=\"");
         soap.Append(arrayType);
         soap.Append("\">");

         for (int index = 0; index < values.Length; index++)
         {
            // A null entry is written as an empty item and therefore reads back as "", not null.
            string value = values[index] ?? "";
            soap.Append("<item id=\"ref-");
            soap.Append((index + 2).ToString(CultureInfo.InvariantCulture));
            soap.Append("\">");
            // Escaping <, >, & and quotes keeps a value from breaking the XML; XmlDocument
            // unescapes them on load.
            soap.Append(SecurityElement.Escape(value));
            soap.Append("</item>");
         }

         soap.Append("</SOAP-ENC:Array></SOAP-ENV:Body></SOAP-ENV:Envelope>");
         // Encoding.UTF8.GetBytes adds no byte order mark, and XmlDocument.Load reads UTF-8
         // without one.
         byte[] bytes = Encoding.UTF8.GetBytes(soap.ToString());
         serializationStream.Write(bytes, 0, bytes.Length);
      }
   }
}
