/*
 * Splits a character source into words and walks a Node grammar with them. Each separator
 * character becomes a one-character word of its own, and every word read is appended to the public
 * stack, which grammar callbacks read and rewrite. For each word the current node's children are
 * tried in order until one accepts it. The accepting node's Type decides whether the next round
 * reads a new word or re-tests the same one.
 */
using System;
using System.Collections.Generic;

namespace Stalkers_mod_glue
{
    abstract class Scaner
    {
        private int cur_line = 1;

        private const char CHAR_ZERO = '\0';

        private string word;

        protected string read_separators;

        /// <summary>
        /// Holds the separator that ended the last word, to be returned as the next word; CHAR_ZERO
        /// means none is held.
        /// </summary>
        private char rs = CHAR_ZERO;

        public int CurLine { get { return cur_line; } }

        public string LastWord { get { return word; } }

        /// <summary>
        /// Every word read is appended here, matched or not, so callbacks find the most recent
        /// words at the end.
        /// </summary>
        public List<string> stack = new List<string>();

        private Node cur_node;
        private NodeType prev_nt;

        public void Scan(Node scan_node)
        {
            cur_node = scan_node;
            prev_nt = NodeType.Next;
            while (true)
            {
                // After a Repeat node the word is neither read nor pushed again; it is tested
                // against the new node's children.
                if (prev_nt == NodeType.Next)
                {
                    if (!ReadWord()) return;
                    stack.Add(word);
                }
                else
                    prev_nt = NodeType.Next;

                // The first child that accepts the word stops the loop; if none does, the word
                // stays on the stack and the position is unchanged.
                foreach(Node n in cur_node.Nodes)
                    if (!scanIsContinue(n)) break;
            }
        }

        private bool scanIsContinue(Node node)
        {
            // Обработка обязательных 
            bool safe = false;
            if (node.Tags != null)
            {
                foreach (string s in node.Tags)
                {
                    if (s == word) { safe = true; break; }
                }
                // A node with no tags goes on to its callbacks with any word.
                if (!safe) return true;
            }


            // выполнить все функци  если они имеются
            if (node.Functions != null)
            {
                foreach (Node.function fn in node.Functions)
                    if (!fn())
                    {
                        // Callbacks that ran before the failing one keep their effects; the next
                        // sibling is tried.
                        return true;
                    }
            }

            // A leaf with no Up count accepts the word, so later siblings do not see it, but
            // leaves the position unchanged.
            if (node.CountUp == 0)
            {
                if (node.Nodes == null) return false;
                cur_node = node;
            }
            else cur_node = node.GetParentUp();

            prev_nt = node.Type;

            return false;
        }

        /// <summary>
        /// Example: input ab=c yields 'ab', then the held '=', then 'c'. Returns false only when
        /// the source ends with no characters gathered.
        /// </summary>
        public bool ReadWord()
        {
            if (rs != CHAR_ZERO)
            {
                word = "" + rs;
                rs = CHAR_ZERO;
                return true;
            }

            word = "";
            while (!EndOfStream())
            {
                char rc = ReadChar();
                if (rc == '\n') cur_line++;
                foreach (char c in read_separators)
                {
                    if (rc == c)
                    {
                        if (word.Length > 0)
                        {
                            rs = c;
                        }
                        else
                            word = "" + c;
                        return true;
                    }
                }

                word += rc;
            }
            if (word.Length > 0) return true;
            return false;
        }

        protected abstract char ReadChar();

        protected abstract bool EndOfStream();

    }

    class StringScaner : Scaner
    {
        private readonly string text;

        private int index;

        public StringScaner(string t, string rs)
        {
            text = t;
            index = 0;
            read_separators = rs;
        }

        protected override char ReadChar()
        {
            return text[index++];
        }

        protected override bool EndOfStream()
        {
            return index >= text.Length;
        }


        
    }
}
