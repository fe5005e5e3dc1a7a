using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Stalkers_mod_glue
{
    struct LuaBlock
    {
        public int index;
        public int length;
    }

    struct LuaMeaningResult
    {
        public string text;
        public List<int> positions;
    }

    // -------------------------------------------------------------------------
    class Lua
    {
        #region vars
        public List<string> File = new List<string>();

        public List<LuaBlock> Main = new List<LuaBlock>();

        public Dictionary<string, LuaBlock> Functions = new Dictionary<string, LuaBlock>();

        public Dictionary<string, Dictionary<string, LuaBlock>> Classes = new Dictionary<string, Dictionary<string, LuaBlock>>();
        #endregion

        /// <summary>
        /// Merges src into dst, following the smg rules: functions and class methods that both
        /// have are glued by their rules or the script's default, main rules act on dst's top-level
        /// code, and the functions, methods and classes that only src has are added after what dst
        /// has. Matched entries are removed from src.Functions. result shares dst's File list.
        /// </summary>
        public static Lua Join(SmgLuaScript smg, Lua src, Lua dst)
        {
            Lua result = new Lua();
            
            result.File = dst.File;

            // Each part that both have: its dst block, its src block, and its rules, or null where
            // the script's default applies.
            var parts = new List<Tuple<LuaBlock, LuaBlock, List<SmgScriptFunction>>>();
            var added = new List<string>();

            foreach (KeyValuePair<string, LuaBlock> oblock in dst.Functions)
            {
                if (src.Functions.ContainsKey(oblock.Key))
                {
                    List<SmgScriptFunction> sfuncs;
                    smg.Functions.TryGetValue(oblock.Key, out sfuncs);
                    parts.Add(Tuple.Create(oblock.Value, src.Functions[oblock.Key], sfuncs));
                    src.Functions.Remove(oblock.Key);
                }
            }

            foreach (KeyValuePair<string, LuaBlock> oblock in src.Functions)
            {
                added.AddRange(src.whole(oblock.Value));
            }

            // Methods are merged by name as functions without a rule are; a class that only src
            // has comes with its class line.
            foreach (KeyValuePair<string, Dictionary<string, LuaBlock>> oclass in src.Classes)
            {
                Dictionary<string, LuaBlock> methods;
                if (!dst.Classes.TryGetValue(oclass.Key, out methods))
                {
                    methods = new Dictionary<string, LuaBlock>();
                    added.AddRange(src.classLine(oclass.Key));
                }
                foreach (KeyValuePair<string, LuaBlock> oblock in oclass.Value)
                {
                    if (methods.ContainsKey(oblock.Key))
                        parts.Add(Tuple.Create(methods[oblock.Key], oblock.Value, (List<SmgScriptFunction>)null));
                    else
                        added.AddRange(src.whole(oblock.Value));
                }
            }

            // A main rule with a line acts on the first top-level block that holds the line, one
            // without on the leading block; src's leading top-level code is what it brings.
            var mains = new Dictionary<int, List<SmgScriptFunction>>();
            foreach (SmgScriptFunction sfunc in smg.Main)
            {
                int m = sfunc.line == null ? 0 : dst.Main.FindIndex(b =>
                    getMeaningData(dst.File.GetRange(b.index, b.length)).Contains(getMeaningData(sfunc.line)));
                if (m == -1) continue;
                if (!mains.ContainsKey(m)) mains.Add(m, new List<SmgScriptFunction>());
                mains[m].Add(sfunc);
            }
            foreach (KeyValuePair<int, List<SmgScriptFunction>> omain in mains)
            {
                parts.Add(Tuple.Create(dst.Main[omain.Key], src.Main[0], omain.Value));
            }

            // Parts are glued from the end of the file up, so an edit never moves a part still to
            // be glued.
            parts.Sort((x, y) => y.Item1.index.CompareTo(x.Item1.index));
            foreach (Tuple<LuaBlock, LuaBlock, List<SmgScriptFunction>> part in parts)
            {
                LuaBlock dst_block = part.Item1;
                LuaBlock src_block = part.Item2;
                if (part.Item3 != null)
                {
                    // Each rule sees the block as the rules before it left it.
                    foreach (SmgScriptFunction sfunc in part.Item3)
                    {
                        if (sfunc.line == null)
                        {
                            // A rule without a line argument applies to the whole function
                            // block.
                            dst_block.length += dst.glue(sfunc.state, dst_block, src.File.GetRange(src_block.index, src_block.length));
                        }
                        else if (sfunc.body == null)
                        {
                            dst_block.length += dst.glue(sfunc.state, sfunc.line, dst_block, src.File.GetRange(src_block.index, src_block.length));
                        }
                        else
                        {
                            dst_block.length += dst.glue(sfunc.state, sfunc.line, dst_block, sfunc.body);
                        }
                    }
                }
                else
                {
                    // Functions without their own rule use the script's default state.
                    dst.glue(smg.Default, dst_block, src.File.GetRange(src_block.index, src_block.length));
                }
            }

            dst.File.AddRange(added);

            return result;
        }

        /// <summary>
        /// A whole function of this script, from its "function" keyword to its "end", on a line of
        /// its own.
        /// </summary>
        private List<string> whole(LuaBlock block)
        {
            int begin = File.LastIndexOf("function", block.index);
            List<string> res = new List<string> { "\n" };
            res.AddRange(File.GetRange(begin, block.index + block.length + 1 - begin));
            return res;
        }

        /// <summary>
        /// The line of this script that declares a class, on a line of its own. The name is the
        /// token after the quote that follows "class".
        /// </summary>
        private List<string> classLine(string name)
        {
            int begin = 0;
            for (; begin < File.Count; begin++)
            {
                if (File[begin] != "class") continue;
                int q = begin + 1;
                while (File[q].Trim().Length == 0) q++;
                if (File[q + 1] == name) break;
            }
            int end = File.IndexOf("\n", begin);
            if (end == -1) end = File.Count;
            List<string> res = new List<string> { "\n" };
            res.AddRange(File.GetRange(begin, end - begin));
            return res;
        }

        /// <summary>
        /// Finds the tokens of line inside the destination block, ignoring whitespace and comments,
        /// and inserts or replaces relative to that spot. If the line is not found, nothing is
        /// changed. Returns how many tokens the block grew by.
        /// </summary>
        private int glue(
            ScriptFunctionState sfs,
            ICollection<string> line,
            LuaBlock dst_block, 
            List<string> src_list)
        {
            LuaMeaningResult dst_block_list = getMeaningDataPositions(File.GetRange(dst_block.index, dst_block.length));
            LuaMeaningResult src_list_case = getMeaningDataPositions(src_list);
            string meaning_line = getMeaningData(line);

            int f = dst_block_list.text.IndexOf(meaning_line);

            if (f == -1) return 0;

            // Maps a character offset in the joined text back to a token index inside the block.
            int p = dst_block_list.positions[f];
            // The game's line may be spaced or commented otherwise than the rule's, so its own tokens
            // are counted, up to the one that ends the match.
            int n = dst_block_list.positions[f + meaning_line.Length - 1] + 1 - p;
            
            switch (sfs)
            {
                case ScriptFunctionState.replace:
                    {
                        File.RemoveRange(dst_block.index + p, n);
                        File.InsertRange(dst_block.index + p, src_list);
                    }
                    return src_list.Count - n;
                case ScriptFunctionState.before:
                    {
                        // Skips the insert when the same code already sits right before the line,
                        // so running the merge twice does not duplicate it.
                        if(f >= src_list_case.text.Length) {
                            string prev = dst_block_list.text.Substring(f - src_list_case.text.Length, src_list_case.text.Length);
                            if (prev == src_list_case.text) return 0;
                        }
                        File.InsertRange(dst_block.index + p, src_list);
                    }
                    return src_list.Count;
                case ScriptFunctionState.after:
                    {
                        // The same check on the text after the line, with a bounds check so
                        // Substring stays in range.
                        if (f + meaning_line.Length+src_list_case.text.Length <= dst_block_list.text.Length)
                        {
                            string nxt = dst_block_list.text.Substring(f + meaning_line.Length, src_list_case.text.Length);
                            if (nxt == src_list_case.text) return 0;
                        }
                        File.InsertRange(dst_block.index + p + n, src_list);
                    }
                    return src_list.Count;
                case ScriptFunctionState.none:
                    throw new System.Exception();
                case ScriptFunctionState.keep:
                    return 0;
            }
            return 0;
        }

        private int glue(ScriptFunctionState sfs, LuaBlock dst_block, List<string> src_list)
        {
            string dst_block_list = getMeaningData(File.GetRange(dst_block.index, dst_block.length));
            string src_list_case = getMeaningData(src_list);

            switch (sfs)
            {
                case ScriptFunctionState.replace:
                    if (dst_block_list != src_list_case)
                    {
                        File.RemoveRange(dst_block.index, dst_block.length);
                        File.InsertRange(dst_block.index, src_list);
                        return src_list.Count - dst_block.length;
                    }
                    break;
                case ScriptFunctionState.before:
                    {
                        if(!dst_block_list.StartsWith(src_list_case))
                        {
                            File.InsertRange(dst_block.index, src_list);
                            return src_list.Count;
                        }
                    }
                    break;
                case ScriptFunctionState.after:
                    {
                        if (!dst_block_list.EndsWith(src_list_case))
                        {
                            File.InsertRange(dst_block.index + dst_block.length, src_list);
                            return src_list.Count;
                        }
                    }
                    break;
                case ScriptFunctionState.none:
                    throw new System.Exception();
                case ScriptFunctionState.keep:
                    return 0;
            }
            return 0;
        }

        /// <summary>
        /// Joins the tokens after dropping whitespace, newline and comment tokens, so comparisons
        /// ignore formatting. A token that starts with "--" counts as a comment.
        /// </summary>
        private static string getMeaningData(IEnumerable<string> list)
        {
            StringBuilder res = new StringBuilder();
            foreach (string word in list)
            {
                if (word.Length == 1)
                {
                    if (word == " " || word == "\t" || word == "\r")
                        continue;
                    if (word == "\n")
                        continue;
                }
                else
                if (word[0] == '-' && word[1] == '-')
                    continue;
                res.Append(word);
            }
            return res.ToString();
        }

        /// <summary>
        /// Like getMeaningData, but it also records, for each character of the text, the index of
        /// the token it came from. For example, tokens ["a"," ","bc"] give text "abc" and positions
        /// [0,2,2].
        /// </summary>
        private static LuaMeaningResult getMeaningDataPositions(IEnumerable<string> list)
        {
            LuaMeaningResult result;
            result.positions = new List<int>();

            StringBuilder res = new StringBuilder();
            int i = -1;
            foreach (string word in list)
            {
                i++;
                if (word.Length == 1)
                {
                    if (word == " " || word == "\t" || word == "\r")
                        continue;
                    if (word == "\n")
                        continue;
                }
                else
                    if (word[0] == '-' && word[1] == '-')
                    continue;

                foreach (char c in word)
                    result.positions.Add(i);

                res.Append(word);
            }
            result.text = res.ToString();
            return result;
        }

        /// <summary>
        /// File holds the tokens with their original whitespace, so writing them back in order
        /// rebuilds the script text.
        /// </summary>
        public void Save(string path)
        {
            StreamWriter sw = new StreamWriter(path, false, Encoding.Default);
            foreach(string s in File)
            {
                sw.Write(s);
            }
            sw.Close();
        }
    }
    // -------------------------------------------------------------------------
}
