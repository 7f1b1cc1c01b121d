// Stand-in for the camera SDK's node maps (namespace BGAPI2), not the real SDK.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace BGAPI2.Exceptions
{
    /// Raised for a missing node, a wrong write or a call that the stand-in cannot serve.
    public class IException : Exception
    {
        private readonly string functionName;

        public IException(string description, string functionName) : base(description)
        {
            this.functionName = functionName;
        }

        public string GetErrorDescription() { return Message; }

        public string GetFunctionName() { return functionName; }
    }
}

namespace BGAPI2
{
    /// A node's value: a long, double, bool or string that converts to any of the four.
    public struct NodeValue
    {
        private readonly object value;

        private NodeValue(object value) { this.value = value; }

        internal object Raw { get { return value; } }

        public static implicit operator NodeValue(long value) { return new NodeValue(value); }
        public static implicit operator NodeValue(double value) { return new NodeValue(value); }
        public static implicit operator NodeValue(bool value) { return new NodeValue(value); }
        public static implicit operator NodeValue(string value) { return new NodeValue(value); }
        public static explicit operator long(NodeValue v) { return (long)Math.Round(Convert.ToDouble(v.value, CultureInfo.InvariantCulture)); }
        public static explicit operator double(NodeValue v) { return Convert.ToDouble(v.value, CultureInfo.InvariantCulture); }
        public static explicit operator bool(NodeValue v) { return Convert.ToBoolean(v.value, CultureInfo.InvariantCulture); }
        public static explicit operator string(NodeValue v) { return v.ToString(); }

        public override string ToString() { return Convert.ToString(value, CultureInfo.InvariantCulture); }
    }

    public class Node
    {
        internal enum Kind { Integer, Float, Boolean, Enumeration, String, Command }

        private readonly string name;
        private readonly Kind kind;
        private readonly bool writeable;
        private readonly double min, max;
        private object value;
        /// Called after every write and every Execute.
        internal Action Changed;

        internal Node(string name, Kind kind, object value, double min = 0, double max = 0, bool writeable = true, params string[] entries)
        {
            this.name = name;
            this.kind = kind;
            this.value = value;
            this.min = min;
            this.max = max;
            this.writeable = writeable;
            EnumNodeList = new NodeMap();
            foreach (string entry in entries) EnumNodeList.Add(new Node(entry, Kind.String, entry, writeable: false));
        }

        public NodeMap EnumNodeList { get; }
        public bool IsReadable { get { return kind != Kind.Command; } }
        public bool IsWriteable { get { return writeable && kind != Kind.Command; } }
        /// <summary>
        /// Every node reports itself available in this stub; in the real SDK, which follows
        /// GenICam, a node can be unavailable depending on the camera model and on the values of
        /// other nodes.
        /// </summary>
        public bool IsAvailable { get { return true; } }
        public NodeValue Min { get { return Number(min); } }
        public NodeValue Max { get { return Number(max); } }

        public NodeValue Value
        {
            get
            {
                if (kind == Kind.Command) throw new Exceptions.IException(name + " is a command", "Node.Value");
                lock (this) return Wrap(value);
            }
            set
            {
                if (!IsWriteable) throw new Exceptions.IException(name + " is not writeable", "Node.Value");
                Set(value);
                Changed?.Invoke();
            }
        }

        public void Execute()
        {
            if (kind != Kind.Command) throw new Exceptions.IException(name + " is not a command", "Node.Execute");
            Changed?.Invoke();
        }

        /// Writes without the writeable check; numbers are clamped to Min and Max.
        internal void Set(NodeValue newValue)
        {
            try
            {
                object converted;
                switch (kind)
                {
                    // A number outside Min and Max is clamped here without complaint, whereas a
                    // GenICam node such as the real SDK's rejects that write with an out-of-range
                    // exception.
                    case Kind.Integer: converted = (long)Math.Max(min, Math.Min(max, (long)newValue)); break;
                    case Kind.Float: converted = Math.Max(min, Math.Min(max, (double)newValue)); break;
                    case Kind.Boolean: converted = (bool)newValue; break;
                    default: converted = newValue.ToString(); break;
                }
                if (kind == Kind.Enumeration && !EnumNodeList.GetNodePresent((string)converted))
                    throw new Exceptions.IException(converted + " is not an entry of " + name, "Node.Value");
                lock (this) value = converted;
            }
            catch (Exception e) when (!(e is Exceptions.IException))
            {
                throw new Exceptions.IException(name + ": " + e.Message, "Node.Value");
            }
        }

        private NodeValue Number(double number)
        {
            if (kind == Kind.Integer) return (long)number;
            return number;
        }

        private static NodeValue Wrap(object raw)
        {
            switch (raw)
            {
                case long l: return l;
                case double d: return d;
                case bool b: return b;
                default: return (string)raw;
            }
        }

        internal string Name { get { return name; } }
    }

    /// Nodes by name (NodeList, RemoteNodeList, EnumNodeList).
    public class NodeMap
    {
        private readonly List<Node> nodes = new List<Node>();

        public ulong Count { get { return (ulong)nodes.Count; } }

        public bool GetNodePresent(string name) { return nodes.Any(n => n.Name == name); }

        public Node this[string name]
        {
            get
            {
                Node node = nodes.FirstOrDefault(n => n.Name == name);
                if (node == null) throw new Exceptions.IException("no node " + name, "NodeMap[]");
                return node;
            }
        }

        public Node this[ulong index] { get { return nodes[(int)index]; } }

        internal Node Add(Node node)
        {
            nodes.Add(node);
            return node;
        }

        internal Node Integer(string name, long value, long min = 0, long max = uint.MaxValue, bool writeable = true)
        {
            return Add(new Node(name, Node.Kind.Integer, value, min, max, writeable));
        }

        internal Node Float(string name, double value, double min, double max)
        {
            return Add(new Node(name, Node.Kind.Float, value, min, max));
        }

        internal Node Boolean(string name, bool value) { return Add(new Node(name, Node.Kind.Boolean, value)); }

        internal Node Enumeration(string name, string value, params string[] entries)
        {
            return Add(new Node(name, Node.Kind.Enumeration, value, entries: entries));
        }

        internal Node Text(string name, string value) { return Add(new Node(name, Node.Kind.String, value)); }

        internal Node Command(string name, Action action)
        {
            return Add(new Node(name, Node.Kind.Command, null) { Changed = action });
        }
    }
}
