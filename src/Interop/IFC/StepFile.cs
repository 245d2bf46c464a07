using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace StruMIS.BIMReview.Interop.IFC
{
    /// <summary>
    /// A STEP physical file (ISO 10303-21): its header's FILE_SCHEMA and the entity instances of its DATA section,
    /// created as the classes of the schema's namespace with their attributes set by position.
    /// </summary>
    public class StepFile
    {
        /// <summary>
        /// The namespace of the classes for each schema name FILE_SCHEMA may give.
        /// </summary>
        static readonly Dictionary<string, string> sSchemaNamespaces = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "IFC2X2_FINAL", "StruMIS.BIMReview.Interop.IFC.IFC2X2" },
            { "IFC2X2", "StruMIS.BIMReview.Interop.IFC.IFC2X2" },
            { "IFC2X3", "StruMIS.BIMReview.Interop.IFC.IFC2X3" },
            { "IFC2X4", "StruMIS.BIMReview.Interop.IFC.IFC2X4" },
            { "IFC4", "StruMIS.BIMReview.Interop.IFC.IFC2X4" },
        };

        static readonly Dictionary<Type, PropertyInfo[]> sSlots = new Dictionary<Type, PropertyInfo[]>();

        /// <summary>
        /// A #n reference, resolved once every instance exists.
        /// </summary>
        class Reference
        {
            public int Number;
        }

        /// <summary>
        /// A .NAME. literal: an enumeration value or a boolean/logical.
        /// </summary>
        class Literal
        {
            public string Name;
        }

        /// <summary>
        /// A typed parameter NAME(value), the value of a defined type in a select slot.
        /// </summary>
        class Typed
        {
            public string Name;
            public object Value;
        }

        /// <summary>
        /// A number, kept as written until the slot's type is known.
        /// </summary>
        class Number
        {
            public string Text;
        }

        readonly string mText;
        int mPos;
        Dictionary<string, Type> mTypes;
        Dictionary<int, StepEntity> mInstances;

        /// <summary>
        /// Reads the file and its header.
        /// </summary>
        public StepFile(string path)
        {
            mText = File.ReadAllText(path);
            int start = FindKeyword("FILE_SCHEMA", 0);
            if (start < 0)
            {
                throw new FormatException("not a STEP file: no FILE_SCHEMA in " + Path.GetFileName(path));
            }
            mPos = start + "FILE_SCHEMA".Length;
            List<object> schemas = Parameters();
            List<object> names = schemas.Count > 0 ? schemas[0] as List<object> : null;
            Schema = names != null && names.Count > 0 ? names[0] as string : null;
        }

        /// <summary>
        /// The first schema FILE_SCHEMA names, e.g. "IFC2X3".
        /// </summary>
        public string Schema { get; private set; }

        /// <summary>
        /// The DATA section's instances in file order, one object per #id. Instances whose entity has no class in the
        /// schema's namespace, and complex instances, are left out; references to them are null.
        /// </summary>
        public List<StepEntity> ReadEntities()
        {
            string ns;
            if (Schema == null || !sSchemaNamespaces.TryGetValue(Schema, out ns))
            {
                throw new NotSupportedException("unknown schema " + Schema);
            }
            mTypes = typeof(StepEntity).Assembly.GetTypes()
                .Where(x => x.Namespace == ns)
                .ToDictionary(x => x.Name.ToUpperInvariant());

            int data = FindKeyword("DATA", 0);
            if (data < 0)
            {
                throw new FormatException("no DATA section");
            }
            mPos = data + 4;
            Expect(';');

            // First pass: create the instances and keep their parameters; references need every instance.
            mInstances = new Dictionary<int, StepEntity>();
            List<KeyValuePair<StepEntity, List<object>>> records = new List<KeyValuePair<StepEntity, List<object>>>();
            while (true)
            {
                SkipSpace();
                if (Peek() != '#')
                {
                    break;
                }
                ++mPos;
                int number = int.Parse(Word(), CultureInfo.InvariantCulture);
                Expect('=');
                SkipSpace();
                if (Peek() == '(')
                {
                    // A complex instance (A(...)B(...)) is skipped.
                    Parameters();
                }
                else
                {
                    string name = Word();
                    List<object> parameters = Parameters();
                    Type type;
                    if (mTypes.TryGetValue(name, out type) && typeof(StepEntity).IsAssignableFrom(type) && !type.IsAbstract)
                    {
                        StepEntity entity = (StepEntity)Activator.CreateInstance(type);
                        entity.Number = number;
                        mInstances[number] = entity;
                        records.Add(new KeyValuePair<StepEntity, List<object>>(entity, parameters));
                    }
                }
                Expect(';');
            }

            // Second pass: assign the attributes by position.
            foreach (KeyValuePair<StepEntity, List<object>> record in records)
            {
                PropertyInfo[] slots = Slots(record.Key.GetType());
                for (int i = 0; i < slots.Length && i < record.Value.Count; ++i)
                {
                    if (slots[i] != null)
                    {
                        object value = Convert(record.Value[i], slots[i].PropertyType);
                        if (value != null)
                        {
                            slots[i].SetValue(record.Key, value, null);
                        }
                    }
                }
            }
            return records.Select(x => x.Key).ToList();
        }

        /// <summary>
        /// The properties of a class by STEP position, walked from the root supertype down so that a subtype's
        /// property takes a position its supertype also declares.
        /// </summary>
        static PropertyInfo[] Slots(Type type)
        {
            lock (sSlots)
            {
                PropertyInfo[] slots;
                if (!sSlots.TryGetValue(type, out slots))
                {
                    Dictionary<int, PropertyInfo> byPosition = new Dictionary<int, PropertyInfo>();
                    List<Type> chain = new List<Type>();
                    for (Type t = type; t != null; t = t.BaseType)
                    {
                        chain.Insert(0, t);
                    }
                    foreach (Type t in chain)
                    {
                        foreach (PropertyInfo property in t.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                        {
                            StepAttribute attribute = (StepAttribute)Attribute.GetCustomAttribute(property, typeof(StepAttribute));
                            if (attribute != null)
                            {
                                byPosition[attribute.Position] = property;
                            }
                        }
                    }
                    slots = new PropertyInfo[byPosition.Count == 0 ? 0 : byPosition.Keys.Max() + 1];
                    foreach (KeyValuePair<int, PropertyInfo> slot in byPosition)
                    {
                        slots[slot.Key] = slot.Value;
                    }
                    sSlots[type] = slots;
                }
                return slots;
            }
        }

        /// <summary>
        /// Converts a parameter to the slot's type; null where it is unset ($), derived (*), a reference to an
        /// instance that is missing or of another type, or a value that does not fit.
        /// </summary>
        object Convert(object value, Type target)
        {
            if (value == null)
            {
                return null;
            }
            Type underlying = Nullable.GetUnderlyingType(target);
            if (underlying != null)
            {
                target = underlying;
            }

            Reference reference = value as Reference;
            if (reference != null)
            {
                StepEntity entity;
                return mInstances.TryGetValue(reference.Number, out entity) && target.IsInstanceOfType(entity) ? entity : null;
            }
            Typed typed = value as Typed;
            if (typed != null)
            {
                Type type;
                if (!mTypes.TryGetValue(typed.Name, out type) || !target.IsAssignableFrom(type))
                {
                    return null;
                }
                return Convert(typed.Value, type);
            }
            List<object> list = value as List<object>;
            if (list != null)
            {
                if (!target.IsArray)
                {
                    return null;
                }
                Type elementType = target.GetElementType();
                Array array = Array.CreateInstance(elementType, list.Count);
                for (int i = 0; i < list.Count; ++i)
                {
                    object element = Convert(list[i], elementType);
                    if (element != null)
                    {
                        array.SetValue(element, i);
                    }
                }
                return array;
            }

            Literal literal = value as Literal;
            Number number = value as Number;
            if (target == typeof(bool))
            {
                return literal == null || literal.Name == "U" ? null : (object)(literal.Name == "T");
            }
            if (target.IsEnum)
            {
                return literal != null && Enum.IsDefined(target, literal.Name) ? Enum.Parse(target, literal.Name) : null;
            }
            if (target == typeof(double))
            {
                return number == null ? null : (object)double.Parse(number.Text, NumberStyles.Float, CultureInfo.InvariantCulture);
            }
            if (target == typeof(int))
            {
                return number == null ? null : (object)(int)double.Parse(number.Text, NumberStyles.Float, CultureInfo.InvariantCulture);
            }
            if (target == typeof(string))
            {
                return value as string;
            }

            // A defined type: a struct whose one member Value holds the underlying type, itself perhaps a defined type.
            FieldInfo field = target.IsValueType ? target.GetField("Value") : null;
            if (field != null)
            {
                object inner = Convert(value, field.FieldType);
                if (inner == null)
                {
                    return null;
                }
                object result = Activator.CreateInstance(target);
                field.SetValue(result, inner);
                return result;
            }
            return null;
        }

        int FindKeyword(string keyword, int from)
        {
            mPos = from;
            while (mPos < mText.Length)
            {
                SkipSpace();
                if (mPos >= mText.Length)
                {
                    break;
                }
                char c = mText[mPos];
                if (char.IsLetter(c))
                {
                    int start = mPos;
                    if (Word() == keyword)
                    {
                        return start;
                    }
                }
                else if (c == '\'')
                {
                    Value();
                }
                else
                {
                    ++mPos;
                }
            }
            return -1;
        }

        void SkipSpace()
        {
            while (mPos < mText.Length)
            {
                if (char.IsWhiteSpace(mText[mPos]))
                {
                    ++mPos;
                }
                else if (string.CompareOrdinal(mText, mPos, "/*", 0, 2) == 0)
                {
                    int end = mText.IndexOf("*/", mPos + 2, StringComparison.Ordinal);
                    mPos = end < 0 ? mText.Length : end + 2;
                }
                else
                {
                    break;
                }
            }
        }

        char Peek()
        {
            return mPos < mText.Length ? mText[mPos] : '\0';
        }

        void Expect(char c)
        {
            SkipSpace();
            if (Peek() != c)
            {
                throw new FormatException(string.Format("'{0}' expected at line {1}", c, Line()));
            }
            ++mPos;
        }

        int Line()
        {
            return mText.Take(Math.Min(mPos, mText.Length)).Count(x => x == '\n') + 1;
        }

        /// <summary>
        /// A keyword, entity name or number (upper-cased).
        /// </summary>
        string Word()
        {
            SkipSpace();
            int start = mPos;
            while (mPos < mText.Length && (char.IsLetterOrDigit(mText[mPos]) || "_.+-".IndexOf(mText[mPos]) >= 0))
            {
                ++mPos;
            }
            if (start == mPos)
            {
                throw new FormatException("name expected at line " + Line());
            }
            return mText.Substring(start, mPos - start).ToUpperInvariant();
        }

        /// <summary>
        /// A parenthesised, comma-separated parameter list.
        /// </summary>
        List<object> Parameters()
        {
            Expect('(');
            List<object> values = new List<object>();
            SkipSpace();
            if (Peek() == ')')
            {
                ++mPos;
                return values;
            }
            while (true)
            {
                values.Add(Value());
                SkipSpace();
                char c = Peek();
                ++mPos;
                if (c == ')')
                {
                    return values;
                }
                if (c != ',')
                {
                    throw new FormatException("',' or ')' expected at line " + Line());
                }
            }
        }

        object Value()
        {
            SkipSpace();
            char c = Peek();
            switch (c)
            {
                case '$':
                case '*':
                    ++mPos;
                    return null;
                case '#':
                    ++mPos;
                    return new Reference { Number = int.Parse(Word(), CultureInfo.InvariantCulture) };
                case '\'':
                    return Text();
                case '"':
                    int end = mText.IndexOf('"', mPos + 1);
                    string binary = mText.Substring(mPos + 1, end - mPos - 1);
                    mPos = end + 1;
                    return binary;
                case '(':
                    return Parameters();
                case '.':
                    ++mPos;
                    int dot = mText.IndexOf('.', mPos);
                    string name = mText.Substring(mPos, dot - mPos).Trim().ToUpperInvariant();
                    mPos = dot + 1;
                    return new Literal { Name = name };
            }
            if (char.IsLetter(c))
            {
                string typeName = Word();
                List<object> inner = Parameters();
                return new Typed { Name = typeName, Value = inner.Count == 1 ? inner[0] : inner };
            }
            return new Number { Text = Word() };
        }

        /// <summary>
        /// A quoted string with its '' and \X\, \X2\, \X4\, \S\ and \P\ encodings decoded.
        /// </summary>
        string Text()
        {
            StringBuilder text = new StringBuilder();
            ++mPos;
            while (true)
            {
                if (mPos >= mText.Length)
                {
                    throw new FormatException("unterminated string");
                }
                char c = mText[mPos++];
                if (c == '\'')
                {
                    if (Peek() != '\'')
                    {
                        return text.ToString();
                    }
                    ++mPos;
                    text.Append('\'');
                }
                else if (c == '\\' && Peek() == '\\')
                {
                    ++mPos;
                    text.Append('\\');
                }
                else if (c == '\\' && string.CompareOrdinal(mText, mPos, "X\\", 0, 2) == 0)
                {
                    text.Append((char)System.Convert.ToInt32(mText.Substring(mPos + 2, 2), 16));
                    mPos += 4;
                }
                else if (c == '\\' && (string.CompareOrdinal(mText, mPos, "X2\\", 0, 3) == 0 || string.CompareOrdinal(mText, mPos, "X4\\", 0, 3) == 0))
                {
                    int digits = mText[mPos + 1] == '2' ? 4 : 8;
                    int end = mText.IndexOf("\\X0\\", mPos, StringComparison.Ordinal);
                    for (int i = mPos + 3; i + digits <= end; i += digits)
                    {
                        text.Append(char.ConvertFromUtf32(System.Convert.ToInt32(mText.Substring(i, digits), 16)));
                    }
                    mPos = end + 4;
                }
                else if (c == '\\' && string.CompareOrdinal(mText, mPos, "S\\", 0, 2) == 0)
                {
                    text.Append((char)(mText[mPos + 2] + 128));
                    mPos += 3;
                }
                else if (c == '\\' && Peek() == 'P' && mPos + 2 < mText.Length && mText[mPos + 2] == '\\')
                {
                    mPos += 3;
                }
                else
                {
                    text.Append(c);
                }
            }
        }
    }
}
