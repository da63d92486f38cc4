/*
 * Wraps one JSON scalar as text: numbers and booleans are kept as strings, ToJSON writes them out
 * as JSON text, and Serialize writes them as a tag byte followed by a binary payload. JSON.Parse
 * is a shortcut that hands a string to JSONNode.Parse.
 */
using System;
using System.IO;


namespace SimpleJSON
{
    public class JSONData : JSONNode
    {
        /// <summary>
        /// Text form of the value; the Value accessor, the ToString overloads, ToJSON and Serialize
        /// all work from this one string.
        /// </summary>
        private string m_Data;
        public JSONData (string aData)
        {
            m_Data = aData;
            Tag = JSONBinaryTag.Value;
        }

        public JSONData (float aData)
        {
            AsFloat = aData;
        }
        public JSONData (double aData)
        {
            AsDouble = aData;
        }
        public JSONData (bool aData)
        {
            AsBool = aData;
        }
        public JSONData (int aData)
        {
            AsInt = aData;
        }

        public override string Value {
            get { return m_Data; }
            set
            {
                m_Data = value;
                Tag = JSONBinaryTag.Value;
            }
        }

        /// <summary>
        /// Returns the escaped text without quotes, while the overload that takes a prefix adds
        /// quotes and does not use the prefix.
        /// </summary>
        public override string ToString ()
        {
            return Escape(m_Data);
        }
        public override string ToString (string aPrefix)
        {
            return "\"" + Escape(m_Data) + "\"";
        }
        /// <summary>
        /// Strings are quoted and escaped, numeric and boolean tags are written as their raw text,
        /// and any other tag throws NotSupportedException.
        /// </summary>
        public override string ToJSON (int prefix)
        {
            switch(Tag)
            {
                case JSONBinaryTag.Value:
                    return string.Format("\"{0}\"", Escape(m_Data));
                case JSONBinaryTag.IntValue:
                case JSONBinaryTag.DoubleValue:
                case JSONBinaryTag.FloatValue:
                case JSONBinaryTag.BoolValue:
                    return m_Data;
                default:
                    throw new NotSupportedException("This shouldn't be here: " + Tag.ToString());
            }
        }

        /// <summary>
        /// Picks the binary type by round trip. For int, then float, then double, then bool, it
        /// reads the value through that typed accessor, writes it into a scratch node and compares
        /// the scratch text with m_Data. The first exact match writes that tag byte and the typed
        /// value; if none matches, the Value tag and the raw string are written.
        /// </summary>
        public override void Serialize (System.IO.BinaryWriter aWriter)
        {
            // Scratch node used only for the text comparisons below; nothing is written from it.
            var tmp = new JSONData(string.Empty);

            tmp.AsInt = AsInt;
            if (tmp.m_Data == m_Data)
            {
                aWriter.Write((byte)JSONBinaryTag.IntValue);
                aWriter.Write(AsInt);
                return;
            }
            tmp.AsFloat = AsFloat;
            if (tmp.m_Data == m_Data)
            {
                aWriter.Write((byte)JSONBinaryTag.FloatValue);
                aWriter.Write(AsFloat);
                return;
            }
            tmp.AsDouble = AsDouble;
            if (tmp.m_Data == m_Data)
            {
                aWriter.Write((byte)JSONBinaryTag.DoubleValue);
                aWriter.Write(AsDouble);
                return;
            }

            tmp.AsBool = AsBool;
            if (tmp.m_Data == m_Data)
            {
                aWriter.Write((byte)JSONBinaryTag.BoolValue);
                aWriter.Write(AsBool);
                return;
            }
            // Fallback when no typed round trip reproduces the stored text exactly.
            aWriter.Write((byte)JSONBinaryTag.Value);
            aWriter.Write(m_Data);
        }
    }


    public static class JSON
    {
        public static JSONNode Parse(string aJSON)
        {
            return JSONNode.Parse(aJSON);
        }
    }
}
