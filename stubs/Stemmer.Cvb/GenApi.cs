// Stand-in for the camera SDK "Stemmer.Cvb" (CVB .NET), which is not served: the GenICam feature
// nodes of the simulated camera, each holding the value last written.
namespace Stemmer.Cvb.GenApi
{
    public class NodeMap : IDisposable
    {
        private readonly Dictionary<string, Node> _nodes;

        internal NodeMap(params Node[] nodes)
        {
            _nodes = nodes.ToDictionary(node => node.Name);
        }

        public Node this[string name] => _nodes[name];

        internal TNode Get<TNode>(string name) where TNode : Node => (TNode)_nodes[name];

        public void Dispose()
        {
        }
    }

    public abstract class Node
    {
        protected Node(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public class EnumerationNode(string name, string value) : Node(name)
    {
        public string Value { get; set; } = value;
    }

    public class BooleanNode(string name) : Node(name)
    {
        public bool Value { get; set; }
    }

    public class IntegerNode(string name, long value) : Node(name)
    {
        public long Value { get; set; } = value;
    }

    public class FloatNode(string name, double value) : Node(name)
    {
        public double Value { get; set; } = value;
    }

    public class CommandNode(string name, Action execute) : Node(name)
    {
        public void Execute() => execute();
    }
}
