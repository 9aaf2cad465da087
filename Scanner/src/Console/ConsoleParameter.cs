/*
 * Named, typed slot for a console argument; the name and type are fixed at construction, while
 * Value starts null and is assigned later.
 */
using System;


namespace Scanner.Console
{
    public class ConsoleParameter
    {
        private Type _type;
        private string _name;
        private object _value;

        public object Value { get { return _value; } set { _value = value; } }
        public string Name { get { return _name; } }
        public Type Type { get { return _type; } }

        public ConsoleParameter(string name, Type type) { _name = name; _type = type; _value = null; }
    }
}
