using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using StrumxCommon.Events;
using StrumxCommon.Events.Interfaces;
using StrumxDocument.Interfaces;

namespace StrumxSerialization.IO.Interfaces
{
    /// <summary>
    /// Writes a document to a stream.
    /// </summary>
    public interface IWriter<TDocument, TStream>
    {
        /// <summary>
        /// Writes the document; it returns when the document is written.
        /// </summary>
        void Write(TDocument document, TStream stream);
    }

    /// <summary>
    /// A writer that reports when it has finished with the stream.
    /// </summary>
    public interface IStreamWriter<TDocument, TStream> : IWriter<TDocument, TStream> where TStream : Stream
    {
        /// <summary>
        /// Raised at the end of each Write with the stream and the IOException it ended with, if any.
        /// </summary>
        event EventHandler<IProgressCompletedEventArgs<TStream, IOException>> OnProgressComplete;
    }
}

namespace StrumxSerialization.Factories
{
    using StrumxSerialization.IO;
    using StrumxSerialization.IO.Interfaces;

    /// <summary>
    /// Makes the writers of .strumx files.
    /// </summary>
    public static class Writer
    {
        /// <summary>
        /// A new writer of .strumx documents to streams of type TStream.
        /// </summary>
        public static IStreamWriter<IDocument, TStream> GetStrumxWriter<TStream>() where TStream : Stream
        {
            return new StrumxXmlWriter<TStream>();
        }
    }
}

namespace StrumxSerialization.IO
{
    using StrumxSerialization.IO.Interfaces;

    /// <summary>
    /// Writes a .strumx file: the XML element "strumx" (the document name) holding per model a "model" (name,
    /// transform) with its "body" elements (id; "positions", "normals" and "triangles" with count) and its "entity"
    /// elements (body id, body type, colour #AARRGGBB, transform) with "attribute" (name, value) children.
    /// Transforms are 16 numbers column by column; numbers are written in the invariant culture.
    /// </summary>
    internal sealed class StrumxXmlWriter<TStream> : IStreamWriter<IDocument, TStream> where TStream : Stream
    {
        /// <summary>
        /// Raised at the end of each Write with the stream and the IOException it ended with, if any.
        /// </summary>
        public event EventHandler<IProgressCompletedEventArgs<TStream, IOException>> OnProgressComplete;

        /// <summary>
        /// Writes the document and raises OnProgressComplete; the stream is left open.
        /// </summary>
        public void Write(IDocument document, TStream stream)
        {
            IOException error = null;
            try
            {
                using (XmlWriter xml = XmlWriter.Create(stream, new XmlWriterSettings { Indent = true, CloseOutput = false }))
                {
                    xml.WriteStartElement("strumx");
                    xml.WriteAttributeString("name", document.Name);
                    foreach (IModel model in document.Models)
                    {
                        WriteModel(xml, model);
                    }
                    xml.WriteEndElement();
                }
            }
            catch (IOException ex)
            {
                error = ex;
            }
            OnProgressComplete?.Invoke(this, new ProgressCompletedEventArgs<TStream, IOException>(stream, error));
        }

        private static void WriteModel(XmlWriter xml, IModel model)
        {
            xml.WriteStartElement("model");
            xml.WriteAttributeString("name", model.Name);
            xml.WriteAttributeString("transform", Numbers(model.Transform));
            Dictionary<IBody, int> bodyIDs = new Dictionary<IBody, int>();
            foreach (IBody body in model.Entities.Select(x => x.Body).Distinct())
            {
                body.GetTriangles(out double[] positions, out double[] normals, out uint[] indices);
                xml.WriteStartElement("body");
                xml.WriteAttributeString("id", bodyIDs.Count.ToString(CultureInfo.InvariantCulture));
                xml.WriteElementString("positions", Numbers(positions));
                xml.WriteElementString("normals", Numbers(normals));
                xml.WriteStartElement("triangles");
                xml.WriteAttributeString("count", (indices.Length / 3).ToString(CultureInfo.InvariantCulture));
                xml.WriteString(string.Join(" ", indices));
                xml.WriteEndElement();
                xml.WriteEndElement();
                bodyIDs.Add(body, bodyIDs.Count);
            }
            foreach (IEntity entity in model.Entities)
            {
                xml.WriteStartElement("entity");
                xml.WriteAttributeString("body", bodyIDs[entity.Body].ToString(CultureInfo.InvariantCulture));
                xml.WriteAttributeString("type", entity.Body.Type);
                xml.WriteAttributeString("colour", "#" + entity.Colour.ToString("X8"));
                xml.WriteAttributeString("transform", Numbers(entity.Transform));
                foreach (KeyValuePair<string, string> attribute in entity.Attributes)
                {
                    xml.WriteStartElement("attribute");
                    xml.WriteAttributeString("name", attribute.Key);
                    xml.WriteAttributeString("value", attribute.Value);
                    xml.WriteEndElement();
                }
                xml.WriteEndElement();
            }
            xml.WriteEndElement();
        }

        private static string Numbers(IEnumerable<double> values)
        {
            return string.Join(" ", values.Select(x => x.ToString("R", CultureInfo.InvariantCulture)));
        }
    }
}
