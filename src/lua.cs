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
        /// Merges the functions that appear in both src and dst into dst, following the smg rules.
        /// Matched entries are removed from smg.Functions and src.Functions, so all three inputs
        /// are changed. result shares dst's File list.
        /// </summary>
        public static Lua Join(SmgLuaScript smg, Lua src, Lua dst)
        {
            Lua result = new Lua();
            
            result.File = dst.File;

            foreach (KeyValuePair<string, LuaBlock> oblock in dst.Functions)
            {
                if (src.Functions.ContainsKey(oblock.Key))
                {
                    LuaBlock src_block = src.Functions[oblock.Key];
                    LuaBlock dst_block = oblock.Value;
                    if (smg.Functions.ContainsKey(oblock.Key))
                    {
                        List<SmgScriptFunction> sfuncs = smg.Functions[oblock.Key];
                        foreach (SmgScriptFunction sfunc in sfuncs)
                        {
                            if (sfunc.line == null)
                            {
                                // A rule without a line argument applies to the whole function
                                // block.
                                dst.glue(sfunc.state, dst_block, src.File.GetRange(src_block.index, src_block.length));
                            }
                            else if (sfunc.body == null)
                            {
                                dst.glue(sfunc.state, sfunc.line, dst_block, src.File.GetRange(src_block.index, src_block.length));
                            }
                            else
                            {
                                dst.glue(sfunc.state, sfunc.line, dst_block, sfunc.body);
                            }
                        }
                        smg.Functions.Remove(oblock.Key);
                    }
                    else
                    {
                        // Functions without their own rule use the script's default state.
                        dst.glue(smg.Default, dst_block, src.File.GetRange(src_block.index, src_block.length));
                    }
                    src.Functions.Remove(oblock.Key);
                }
            }

            foreach (KeyValuePair<string, LuaBlock> oblock in src.Functions)
            {
                dst.Functions.Add(oblock.Key, oblock.Value);
            }

            return result;
        }

        /// <summary>
        /// Finds the tokens of line inside the destination block, ignoring whitespace and comments,
        /// and inserts or replaces relative to that spot. If the line is not found, nothing is
        /// changed.
        /// </summary>
        private void glue(
            ScriptFunctionState sfs,
            ICollection<string> line,
            LuaBlock dst_block, 
            IEnumerable<string> src_list)
        {
            LuaMeaningResult dst_block_list = getMeaningDataPositions(File.GetRange(dst_block.index, dst_block.length));
            LuaMeaningResult src_list_case = getMeaningDataPositions(src_list);
            string meaning_line = getMeaningData(line);

            int f = dst_block_list.text.IndexOf(meaning_line);

            if (f == -1) return;

            // Maps a character offset in the joined text back to a token index inside the block.
            int p = dst_block_list.positions[f];
            
            switch (sfs)
            {
                case ScriptFunctionState.replace:
                    {
                        File.RemoveRange(dst_block.index + p, line.Count);
                        File.InsertRange(dst_block.index + p, src_list);
                    }
                    break;
                case ScriptFunctionState.before:
                    {
                        // Skips the insert when the same code already sits right before the line,
                        // so running the merge twice does not duplicate it.
                        if(f >= src_list_case.text.Length) {
                            string prev = dst_block_list.text.Substring(f - src_list_case.text.Length, src_list_case.text.Length);
                            if (prev == src_list_case.text) return;
                        }
                        File.InsertRange(dst_block.index + p, src_list);
                    }
                    break;
                case ScriptFunctionState.after:
                    {
                        // The same check on the text after the line, with a bounds check so
                        // Substring stays in range.
                        if (f + meaning_line.Length+src_list_case.text.Length <= dst_block_list.text.Length)
                        {
                            string nxt = dst_block_list.text.Substring(f + meaning_line.Length, src_list_case.text.Length);
                            if (nxt == src_list_case.text) return;
                        }
                        File.InsertRange(dst_block.index + p + line.Count, src_list);
                    }
                    break;
                case ScriptFunctionState.none:
                    throw new System.Exception();
                case ScriptFunctionState.keep:
                    return;
            }

        }

        private void glue(ScriptFunctionState sfs, LuaBlock dst_block, IEnumerable<string> src_list)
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
                    }
                    break;
                case ScriptFunctionState.before:
                    {
                        if(!dst_block_list.StartsWith(src_list_case))
                            File.InsertRange(dst_block.index, src_list);
                    }
                    break;
                case ScriptFunctionState.after:
                    {
                        if (!dst_block_list.EndsWith(src_list_case))
                            File.InsertRange(dst_block.index + dst_block.length, src_list);
                    }
                    break;
                case ScriptFunctionState.none:
                    throw new System.Exception();
                case ScriptFunctionState.keep:
                    return;
            }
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
                    if (word == " " || word == "	" | word == "\r")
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
                    if (word == " " || word == "	" | word == "\r")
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
