// Stand-in for the GraitecModelExchange library: the model, read from a small XML file of its objects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Xml.Linq;

namespace GraitecModelExchange
{
    /// <summary>
    /// Reads a model file whose root element holds one element per object, named after its class
    /// without the GREX prefix (Beam, Column, PolyBeam, FootingC, Plate, FoldedPlate, Slab, Wall,
    /// SpecialPart, Rebar, Grid, Bolt, BoltPattern, Weld, WeldPreparation). Attributes set the
    /// object's values by name (enums by member name, numbers in invariant culture). Child
    /// elements set its nested values the same way (&lt;Material&gt;, &lt;AmbassadorToCurrent&gt;
    /// with &lt;Xaxis&gt;, &lt;Yaxis&gt;, &lt;Origin&gt; ...) or, repeated, add to its lists
    /// (&lt;ExternalRef&gt;GUID&lt;/ExternalRef&gt;, &lt;DefinitionPoint&gt;, &lt;GridLineX&gt;,
    /// &lt;ContourPoint&gt;). &lt;ConnectedObject ID="n"/&gt; names another object of the file by
    /// its ID; an ID no object has gives null.
    /// </summary>
    public class GREXModelClass : IGREXModel
    {
        private readonly List<object> mObjects = new List<object>();
        private readonly List<KeyValuePair<GREXObject, int>> mConnections = new List<KeyValuePair<GREXObject, int>>();

        /// <summary>
        /// The objects as an object[], in file order.
        /// </summary>
        public object Objects => mObjects.ToArray();

        /// <summary>
        /// Reads the model file, replacing what was read before.
        /// </summary>
        public void ReadFromFile(string path)
        {
            mObjects.Clear();
            mConnections.Clear();
            foreach (XElement element in XDocument.Load(path).Root.Elements())
            {
                Type type = typeof(GREXObject).Assembly.GetType("GraitecModelExchange.GREX" + element.Name.LocalName);
                if (type == null || !typeof(GREXObject).IsAssignableFrom(type))
                {
                    throw new InvalidDataException("unknown Graitec object: " + element.Name.LocalName);
                }
                mObjects.Add(Fill(Activator.CreateInstance(type), element));
            }
            Dictionary<int, GREXObject> byId = new Dictionary<int, GREXObject>();
            foreach (GREXObject o in mObjects)
            {
                byId[o.ID] = o;
            }
            foreach (KeyValuePair<GREXObject, int> connection in mConnections)
            {
                GREXObject connected;
                byId.TryGetValue(connection.Value, out connected);
                connection.Key.ConnectedObject.Add(connected);
            }
        }

        private object Fill(object target, XElement element)
        {
            foreach (XAttribute attribute in element.Attributes())
            {
                PropertyInfo property = Property(target, attribute.Name.LocalName);
                property.SetValue(target, Parse(attribute.Value, property.PropertyType));
            }
            foreach (XElement child in element.Elements())
            {
                if (child.Name.LocalName == "ConnectedObject" && target is GREXObject)
                {
                    mConnections.Add(new KeyValuePair<GREXObject, int>((GREXObject)target, (int)Parse(child.Attribute("ID").Value, typeof(int))));
                    continue;
                }
                PropertyInfo property = Property(target, child.Name.LocalName);
                IList list = property.GetValue(target) as IList;
                if (list == null)
                {
                    property.SetValue(target, Fill(Activator.CreateInstance(property.PropertyType), child));
                }
                else
                {
                    Type itemType = property.PropertyType.GetGenericArguments()[0];
                    list.Add(itemType == typeof(string) ? child.Value : Fill(Activator.CreateInstance(itemType), child));
                }
            }
            return target;
        }

        private static PropertyInfo Property(object target, string name)
        {
            PropertyInfo property = target.GetType().GetProperty(name);
            if (property == null)
            {
                throw new InvalidDataException("no value " + name + " on a Graitec " + target.GetType().Name.Substring(4));
            }
            return property;
        }

        private static object Parse(string text, Type type)
        {
            if (type.IsEnum)
            {
                return Enum.Parse(type, text);
            }
            return type == typeof(object) ? text : Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }
}
