/*
 * Stand-in for the LLRP toolkit (not the real library): turns messages and parameters into XML
 * with one element per field and back. A parameter field is an element named after the field; a
 * UNION_ field holds one element per parameter, named after its type without PARAM_.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Org.LLRP.LTK.LLRPV1.DataType;

namespace Org.LLRP.LTK.LLRPV1
{
    internal static class LLRPXmlCodec
    {
        private static readonly Dictionary<string, Type> Types = typeof(Message).Assembly.GetTypes()
            .Where(t => t.Name.StartsWith("MSG_") || t.Name.StartsWith("PARAM_"))
            .ToDictionary(t => t.Name);

        public static XElement Encode(object value, string name)
        {
            var element = new XElement(name);
            foreach (FieldInfo field in value.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                object fieldValue = field.GetValue(value);
                if (fieldValue == null)
                    continue;
                if (fieldValue is ParameterList list)
                    element.Add(new XElement(field.Name, list.Select(p => Encode(p, p.GetType().Name.Replace("PARAM_", "")))));
                else if (fieldValue is Array array)
                    element.Add(array.Cast<object>().Where(p => p != null).Select(p => Encode(p, field.Name)));
                else if (fieldValue is IParameter)
                    element.Add(Encode(fieldValue, field.Name));
                else
                    element.Add(new XElement(field.Name, Text(fieldValue)));
            }
            return element;
        }

        private static string Text(object value)
        {
            switch (value)
            {
                case LLRPBitArray bits: return bits.ToHexString();
                case UInt16Array words: return words.ToHexString();
                case bool flag: return flag ? "true" : "false";
                case IFormattable number when !(value is Enum): return number.ToString(null, CultureInfo.InvariantCulture);
                default: return value.ToString();
            }
        }

        public static Message DecodeMessage(string xml)
        {
            XElement root = XElement.Parse(xml);
            return (Message)Decode(root, Types["MSG_" + root.Name.LocalName]);
        }

        private static object Decode(XElement element, Type type)
        {
            object value = Activator.CreateInstance(type);
            foreach (var group in element.Elements().GroupBy(e => e.Name.LocalName))
            {
                FieldInfo field = type.GetField(group.Key);
                if (field == null)
                    continue;
                Type fieldType = field.FieldType;
                if (typeof(ParameterList).IsAssignableFrom(fieldType))
                {
                    var list = (IList)Activator.CreateInstance(fieldType);
                    foreach (XElement item in group.First().Elements())
                        list.Add(Decode(item, Types["PARAM_" + item.Name.LocalName]));
                    field.SetValue(value, list);
                }
                else if (fieldType.IsArray)
                {
                    Array array = Array.CreateInstance(fieldType.GetElementType(), group.Count());
                    int i = 0;
                    foreach (XElement item in group)
                        array.SetValue(Decode(item, fieldType.GetElementType()), i++);
                    field.SetValue(value, array);
                }
                else if (typeof(IParameter).IsAssignableFrom(fieldType))
                    field.SetValue(value, Decode(group.First(), fieldType));
                else
                    field.SetValue(value, Parse(group.First().Value, fieldType));
            }
            return value;
        }

        private static object Parse(string text, Type type)
        {
            if (type == typeof(string)) return text;
            if (type == typeof(LLRPBitArray)) return LLRPBitArray.FromHexString(text);
            if (type == typeof(UInt16Array)) return UInt16Array.FromHexString(text);
            if (type == typeof(TwoBits)) return new TwoBits(ushort.Parse(text, CultureInfo.InvariantCulture));
            if (type == typeof(bool)) return text == "true";
            if (type.IsEnum) return Enum.Parse(type, text);
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }
}
