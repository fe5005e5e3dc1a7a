/*
 * Builds the grammar tree that Scaner walks. A Node may require one of its tags and run callbacks,
 * then either lets the scan go into its own children or climbs countUp parents. Builder methods
 * return the node itself so rules chain, and the + operators collect siblings into a Nodes list
 * that Down attaches, setting each child's parent link that GetParentUp later follows.
 */
using System;
using System.Collections.Generic;

namespace Stalkers_mod_glue
{
    internal enum NodeType
    {
        Next,
        Repeat
    }

    class Node
    {
        public delegate bool function();

        public List<string> Tags;
        public List<function> Functions;
        public Nodes Nodes;
        /// <summary>
        /// Stays Repeat for a node with neither tags nor callbacks, so accepting it does not
        /// consume the word and the scanner re-tests that word at the new position; If and Call
        /// switch it to Next.
        /// </summary>
        public NodeType Type = NodeType.Repeat;

        /// <summary>
        /// Only one parent is kept; attaching a node under a second parent replaces the first.
        /// </summary>
        private Node parent;

        /// <summary>
        /// Zero means the scan stays on or enters this node; a positive count climbs that many
        /// parents instead.
        /// </summary>
        private int countUp = 0;
        public int CountUp { get { return countUp; } }

        private static void setParent(Node parent)
        {
            if(parent.Nodes == null) throw new Exception();
            foreach(Node n in parent.Nodes)
                n.parent = parent;
        }

        public Node GetParentUp()
        {
            // Climbs through the links set by Down, so the count must match the depth at which the
            // node was attached.
            if(countUp <= 0) throw new Exception();
            Node n = this;
            for(int i = 0; i < countUp; i++)
            {
                if (n.parent == null) throw new Exception();
                n = n.parent;
            }
            return n;
        }

        public Node If(string tag)
        {
            if (Tags == null)
            {
                Type = NodeType.Next;
                Tags = new List<string>();
            }
            Tags.Add(tag);
            return this;
        }

        public Node If(params string[] tags)
        {
            if (Tags == null)
            {
                Type = NodeType.Next;
                Tags = new List<string>();
            }
            Tags.AddRange(tags);
            return this;
        }

        public Node Call(function function)
        {
            if (Functions == null)
            {
                Type = NodeType.Next;
                Functions = new List<function>();
            }
            Functions.Add(function);
            return this;
        }

        public Node Call(params function[] functions)
        {
            if (Functions == null)
            {
                Type = NodeType.Next;
                Functions = new List<function>();
            }
            Functions.AddRange(functions);
            return this;
        }

        public Node Up(int count)
        {
            countUp = count;
            return this;
        }

        /// <summary>
        /// Replaces any earlier children and points each child's parent here.
        /// </summary>
        public Node Down(Nodes nodes)
        {
            this.Nodes = nodes;
            setParent(this);
            return this;
        }

        public Node Down(Node node)
        {
            this.Nodes = new Nodes();
            this.Nodes.Add(node);
            setParent(this);
            return this;
        }

        public Node Next()
        {
            Type = NodeType.Next;
            return this;
        }

        public Node Repeat()
        {
            Type = NodeType.Repeat;
            return this;
        }

        /// <summary>
        /// In a + b + c, Node+Node gives Nodes, then Nodes+Node uses the IEnumerable overload; each
        /// step builds a new list.
        /// </summary>
        public static Nodes operator +(Node x, Node y)
        {
            Nodes res = new Nodes();
            res.Add(x);
            res.Add(y);
            return res;
        }

        public static Nodes operator +(IEnumerable<Node> x, Node y)
        {
            Nodes res = new Nodes();
            res.AddRange(x);
            res.Add(y);
            return res;
        }

        public static Nodes operator +(Node x, IEnumerable<Node> y)
        {
            Nodes res = new Nodes();
            res.Add(x);
            res.AddRange(y);
            return res;
        }
    }

    class Nodes : List<Node>
    {
        public static Nodes operator +(Nodes x, Nodes y)
        {
            Nodes res = new Nodes();
            res.AddRange(x);
            res.AddRange(y);
            return res;
        }
    }
}
