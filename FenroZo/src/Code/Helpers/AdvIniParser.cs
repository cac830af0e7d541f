/*
 * Keeps typed settings in static dictionaries that are loaded from, and written back to, one
 * name=value text file. Each name's type, and optionally its default, must be registered with
 * DefineExpectedType before Parse, because ParseParam converts only registered names and drops
 * lines it cannot convert. Get prefers a parsed or Set value over the default. Save writes only
 * those values, through MakeParam, to the file that Parse last read.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using FenroZo.Code.DataTypes;

namespace FenroZo.Code.Helpers
{
    public static class AdvIniParser
    {
        // Internal memory
        private static Dictionary<string, object> Data = new Dictionary<string, object>();
        /// <summary>
        /// Registered type for each setting name; both ParseParam and MakeParam choose their
        /// conversion from it.
        /// </summary>
        private static Dictionary<string, Type> TypeData = new Dictionary<string, Type>();
        private static Dictionary<string, object> Defaults = new Dictionary<string, object>();
        private static string SaveFile;

        /// <summary>
        /// Registering the same name twice throws, because Dictionary.Add rejects duplicate keys.
        /// </summary>
        public static void DefineExpectedType<T>(string Name)
        {
            TypeData.Add(Name, typeof(T));
        }
        public static void DefineExpectedType<T>(string Name, T Default)
        {
            TypeData.Add(Name, typeof(T));
            Defaults.Add(Name, Default);
        }

        public static void Parse(string FileLoc)
        {
            SaveFile = FileLoc;

            // The key is word characters and the value is the rest of the line: "Port=1194" gives
            // Port and "1194". Section headers and comment lines do not match and are skipped.
            System.Text.RegularExpressions.Regex ConfigPattern = new System.Text.RegularExpressions.Regex(@"^(\w+)=(.*)$");
            string[] Lines = System.IO.File.ReadAllLines(SaveFile);
            foreach (string line in Lines)
                if (!String.IsNullOrEmpty(line) && ConfigPattern.IsMatch(line))
                {
                    var m = ConfigPattern.Match(line);
                    var val = ParseParam(m.Groups[1].Value, m.Groups[2].Value);
                    // Data.Add throws on a name seen twice, whether it repeats in the file or was
                    // already loaded by an earlier Parse.
                    if (val != null)
                        Data.Add(m.Groups[1].Value, val);
                }
        }
        /// <summary>
        /// The cast must match the stored type exactly, for example Get&lt;int&gt; for an Int32
        /// setting. A name with neither a value nor a default throws.
        /// </summary>
        public static T Get<T>(string Name)
        {
            if (Data.ContainsKey(Name))
                return (T)Data[Name];
            else if (Defaults.ContainsKey(Name))
                return (T)Defaults[Name];
            throw new Exception(String.Format(Configuration.Locale, "Undefined default for variable: {0}", Name));
        }
        public static void Set(string Name, object Value)
        {
            if (Data.ContainsKey(Name))
                Data[Name] = Value;
            else
                Data.Add(Name, Value);
        }
        /// <summary>
        /// Settings that still have only their default are not written. Calling Set on an
        /// unregistered name makes Save throw in MakeParam.
        /// </summary>
        public static void Save()
        {
            List<string> Lines = new List<string>();
            foreach(var p in Data)
                Lines.Add(String.Format(Configuration.Locale, "{0}={1}", p.Key, MakeParam(p.Key, p.Value)));
            System.IO.File.WriteAllLines(SaveFile, Lines.ToArray());
        }
        private static string MakeParam(string Name, object Value)
        {
            if (TypeData.ContainsKey(Name))
            {
                Type t = TypeData[Name];
                if (Value == null)
                    return "";
                else if (t == typeof(ProtocolSupport))
                    return ((ProtocolSupport)Value).ToString();
                else if (t == typeof(Proc))
                    return ((Proc)Value).ToString();
                else if (t == typeof(Proc[]))
                    return String.Join(";", ((Proc[])Value).Select(proc => proc.Location).ToArray());
                else if (t == typeof(string[]))
                    return String.Join(";", (string[])Value);
                else if (t == typeof(byte[]))
                    return ((byte[])Value).ToHex();
                else
                    return Value.ToString();
            }
            throw new Exception(String.Format(Configuration.Locale, "Undefined expected type for `{0}`", Name));
        }
        /// <summary>
        /// Returns null for an unregistered name, an unsupported type or an empty string value,
        /// which leaves Get falling back to the default. bool.Parse and int.Parse throw on bad
        /// text, which ends Parse at that line.
        /// </summary>
        private static object ParseParam(string Name, string Value)
        {
            if (TypeData.ContainsKey(Name))
            {
                Type t = TypeData[Name];
                if (t == typeof(ProtocolSupport))
                    return Enum.Parse(t, Value);
                else if (t == typeof(Proc))
                    return new Proc(Value);
                else if (t == typeof(Proc[]))
                    return ((String.IsNullOrEmpty(Value)) ? (new Proc[0]) : (Value.Split(';').Select(s => new Proc(s)).ToArray()));
                else if (t == typeof(string[]))
                    return ((String.IsNullOrEmpty(Value)) ? (new string[0]) : (Value.Split(';')));
                else if (t == typeof(byte[]))
                    return Value.ToBytes();
                else
                {
                    switch(Type.GetTypeCode(t))
                    {
                        case TypeCode.Boolean:
                            return bool.Parse(Value);
                        case TypeCode.Int32:
                            return int.Parse(Value);
                        case TypeCode.String:
                            return (!String.IsNullOrEmpty(Value) ? Value : null);
                    }
                }
            }
            return null;
        }
    }
};
