/*
 * Reads and writes a line-based text format of bracketed sections holding key lines, plus
 * "#include" lines, and merges two parsed files. Parse turns a file into a list of top-level
 * blocks. It attaches each run of ';' comment lines to the block that follows, and each trailing
 * ';' comment to its own line, then drops earlier duplicates through RetryDelete. Join merges a
 * second block list into a first, combining matching blocks with LtxBlock's + operator. Save
 * writes a list back out from the stored raw lines. Blocks match by type and name only, through
 * LtxBlock's == operator.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Stalkers_mod_glue
{
    class Ltx
    {
        private const char TAG_COMMENT = ';';
        private const string TAG_INCLUDE = "#include";

        /// <summary>
        /// Set by each Parse call and also read by RetryDelete for its messages, so it names the
        /// file most recently parsed.
        /// </summary>
        private static string file_name;

        public static List<LtxBlock> Parse(string path)
        {
            file_name = Path.GetFileName(path);

            // Read with Encoding.Default, the same encoding Save writes with.
            var sr = new StreamReader(path, Encoding.Default);

            var blocks = new List<LtxBlock>();
            // Value lines before the first section header are skipped and reported, as after an
            // include.
            List<LtxBlock> sections = null;

            // Collects whole-line ';' comments until the next block claims them through
            // AddUpComment; AppendLine keeps each on its own line so WriteLnBlock can write them
            // back as they were.
            var upcomment = new StringBuilder();
            int numline = 0;
            while (!sr.EndOfStream)
            {
                numline++;
                // Trimming both ends drops indentation, and the stored line is written back
                // without it.
                string line = sr.ReadLine().Trim();

                if (line.Length == 0) continue;

                if (line[0] == TAG_COMMENT)
                {
                    upcomment.AppendLine(line);
                    continue;
                }

                var block = new LtxBlock();
                // An inline comment keeps its ';' and is stored only if something follows it, so a
                // lone trailing ';' is just cut off. The line stays nonempty after the cut because
                // its first character is not ';'.
                int index = line.IndexOf(TAG_COMMENT);
                if (index != -1)
                {
                    if (index + 1 < line.Length)
                        block.comment = line.Substring(index);
                    line = line.Substring(0, index).TrimEnd();
                }

                if (line[0] == '[')
                {
                    block.type = LtxBlockType.section;

                    int j = line.LastIndexOf(']');
                    // j <= 1 catches both a missing ']' (-1) and an empty name such as "[]" (1).
                    if (j <= 1)
                    {
                        sr.Close();
                        throw new LtxSyntaxException("Ошибка объявления секции", file_name, numline);
                    }
                    block.name = line.Substring(1, j - 1).Trim();

                    // Each section gets a fresh list, and later value lines append to it until
                    // another section or an include appears.
                    sections = new List<LtxBlock>();
                    block.values = sections;

                    upcomment = block.AddUpComment(upcomment);
                    block.line = line;
                    blocks.Add(block);
                }
                else if (line.Length > TAG_INCLUDE.Length && line.Substring(0, TAG_INCLUDE.Length) == TAG_INCLUDE)
                {
                    block.type = LtxBlockType.include;
                    block.name = line.Substring(TAG_INCLUDE.Length, line.Length - TAG_INCLUDE.Length).Trim();
                    if (block.name.Length == 0)
                    {
                        sr.Close();
                        throw new LtxSyntaxException("Ошибка объявления include", file_name, numline);
                    }

                    // Clearing the current section makes value lines after an include fall through
                    // to the skip branch.
                    if (sections != null)
                        sections = null;

                    upcomment = block.AddUpComment(upcomment);
                    block.line = line;
                    blocks.Add(block);
                }
                else if (sections != null)
                {// parse secion
                    block.type = LtxBlockType.value;
                    // The key ends at the first '=', since a value may hold more of them.
                    int j = line.IndexOf('=');
                    if (j != -1)
                        block.name = line.Substring(0, j).TrimEnd();
                    else
                        block.name = line;

                    upcomment = block.AddUpComment(upcomment);
                    block.line = line;
                    sections.Add(block);
                }
                else
                {
                    // A skipped line also discards the comments gathered above it, so they are not
                    // attached to the next block.
                    MainForm.PrintLn("Пропущена строка(" + numline + ") " + line + ", в файле " + file_name + ".");
                    if (upcomment.Length > 0)
                        upcomment = new StringBuilder();
                }
            }
            sr.Close();

            // Comment lines after the last block would otherwise be lost. They are appended, after
            // a line break, to the last top-level block's inline comment, which WriteLnBlock
            // writes right after that block's own line.
            if (upcomment.Length > 0 && blocks.Count > 0)
            {
                var last_block = blocks[blocks.Count - 1];
                if (last_block.comment == null)
                    last_block.comment = "\r\n";
                else
                    last_block.comment += "\r\n";

                last_block.comment += upcomment.ToString();
            }

            return RetryDelete(blocks);
        }

        /// <summary>
        /// Removes the earlier of any two blocks with the same type and name, so the last
        /// definition wins, and recurses into section values. Example: [a, b, a] gives i=0, which
        /// finds a at j=2, removes index 0 and steps back to -1; then b and a are checked, leaving
        /// [b, a]. The list is changed in place and returned.
        /// </summary>
        private static List<LtxBlock> RetryDelete(List<LtxBlock> blocks)
        {
            for (int i = 0; i < blocks.Count; i++)
            {
                for (int j = i + 1; j < blocks.Count; j++)
                {
                    if (blocks[i] == blocks[j])
                    {
                        MainForm.PrintLn("Найдено повторное определение " + blocks[i].name + ", в файле " + file_name + ".");
                        blocks.RemoveAt(i--);
                        break;
                    }
                }
                // The i >= 0 guard covers a removal at index 0. Otherwise the block now at i, the
                // one before the removed block, has its values deduplicated again.
                if (i >= 0 && blocks[i].values != null)
                    blocks[i].values = RetryDelete(blocks[i].values);
            }
            return blocks;
        }

        public static void Save(string path, List<LtxBlock> blocks)
        {
            var sw = new StreamWriter(path, false, Encoding.Default);
            Ltx.Save(sw, blocks);
            sw.Close();
        }

        /// <summary>
        /// A blank line goes before every section except the first block of the list. Value lists
        /// from Parse hold no sections, so they are written without blank lines.
        /// </summary>
        public static void Save(StreamWriter writer, List<LtxBlock> blocks)
        {
            if (blocks.Count == 0)
            {
                return;
            }
            WriteLnBlock(writer, blocks[0]);
            for (int i = 1; i < blocks.Count; i++)
            {
                if (blocks[i].type == LtxBlockType.section)
                    writer.WriteLine();
                WriteLnBlock(writer, blocks[i]);
            }
        }

        /// <summary>
        /// Writes the leading comments, the line, the inline comment and a newline, then, for a
        /// section, its values through Save. The upcomment already ends in a line break from
        /// AppendLine.
        /// </summary>
        private static void WriteLnBlock(StreamWriter writer, LtxBlock block)
        {
            if (block.upcomment != null)
                writer.Write(block.upcomment);

            writer.Write(block.line);
            if (block.comment != null)
                writer.WriteLine(block.comment);
            else
                writer.WriteLine();

            if (block.type == LtxBlockType.section)
                Save(writer, block.values);
        }

        /// <summary>
        /// Merges m into a copy of s. Each block of s takes the first equal block of m through the
        /// + operator, and blocks of m found nowhere in s are appended at the end. m is consumed:
        /// matched and spliced entries are removed from it, and + also edits m's value lists.
        /// </summary>
        public static List<LtxBlock> Join(List<LtxBlock> s, List<LtxBlock> m)
        {
            var a = new List<LtxBlock>(s);
            // How many blocks of m stand in a ahead of s[i].
            int spliced = 0;
            for (int i = 0; i < s.Count; i++)
            {
                for (int j = 0; j < m.Count; j++)
                {
                    if (s[i] == m[j])
                    {
                        if (s[i].type == LtxBlockType.section)
                        {
                            // Blocks of m before the match are spliced into the result just ahead
                            // of the merged section, and then dropped from m; one that s holds
                            // further on stays in m to be merged there.
                            if (j > 0)
                            {
                                int at = i + spliced;
                                // Walking backwards and inserting each block at the same index
                                // keeps m's order. For m = [x, y, sec] matching s[i], y goes in at
                                // 'at', then x goes in at 'at' and pushes y right, giving x, y,
                                // sec. Each insert shifts s[i]'s slot, so spliced grows and j
                                // drops to keep pointing at the match.
                                for (int c = j - 1; c >= 0; c--)
                                {
                                    // A block that s holds later is left in m, so it merges in
                                    // place there rather than being inserted here.
                                    if (s.FindIndex(i + 1, x => x == m[c]) != -1) continue;
                                    a.Insert(at, m[c]);
                                    m.RemoveAt(c);
                                    spliced++;
                                    j--;
                                }
                            }

                            // m loses its consumed entries, so it ends up holding only blocks
                            // absent from s.
                            a[i + spliced] = s[i] + m[j];
                            m.RemoveAt(j);
                        }
                        else
                        {
                            // Non-section matches, such as includes, are merged in place with no
                            // splicing.
                            a[i + spliced] = s[i] + m[j];
                            m.RemoveAt(j);
                        }
                        break;
                    }
                }
            }
            a.AddRange(m);

            return a;
        }
    }

    /// <summary>
    /// Builds the whole message at construction, adding the file name and line number to the given
    /// text, and returns it from Message in place of the base message.
    /// </summary>
    class LtxSyntaxException : Exception
    {
        private readonly string _message;

        public LtxSyntaxException(string msg, string file_name, int numline)
        {
            _message = msg + " в файле " + file_name + ", строке " + numline + ".";
        }

        public override string Message
        {
            get { return _message; }
        }
    }

    /// <summary>
    /// One parsed item: a section with its value blocks, an include, or a key line inside a
    /// section. upcomment holds the ';' lines above it with their line breaks, comment holds the
    /// inline ';' comment, line holds the source text with the comment cut off, and values holds a
    /// section's children.
    /// </summary>
    class LtxBlock
    {
        public string upcomment;
        public string comment;
        public LtxBlockType type;
        public string name;
        public string line;
        public List<LtxBlock> values;

        /// <summary>
        /// Hands a nonempty comment buffer to this block and returns a new empty one, or returns an
        /// empty buffer unchanged. Callers reassign their buffer to the result, so each comment run
        /// is used once.
        /// </summary>
        public StringBuilder AddUpComment(StringBuilder c)
        {
            if (c.Length > 0)
            {
                upcomment = c.ToString();
                return new StringBuilder();
            }
            else
                return c;
        }

        /// <summary>
        /// Equality is by type and name only, so blocks with different values or lines still
        /// compare equal; Join and RetryDelete both rely on this.
        /// </summary>
        public static bool operator ==(LtxBlock x, LtxBlock y)
        {
            return x.type == y.type && x.name == y.name;
        }

        public static bool operator !=(LtxBlock x, LtxBlock y)
        {
            return x.type != y.type || x.name != y.name;
        }

        /// <summary>
        /// The merged block takes m's line, and takes each comment from m unless m's is null. For
        /// sections the values start as s's, in order. Each is replaced by its equal value from m,
        /// which borrows s's comments where it has none, and m's leftovers are appended. Example: s
        /// [a=1, b=2] with m [b=3, c=4] gives [a=1, b=3, c=4].
        /// </summary>
        public static LtxBlock operator +(LtxBlock s, LtxBlock m)
        {
            var a = new LtxBlock();
            a.line = m.line;

            if (m.upcomment != null)
                a.upcomment = m.upcomment;
            else
                a.upcomment = s.upcomment;

            if (m.comment != null)
                a.comment = m.comment;
            else
                a.comment = s.comment;

            if (s.type == LtxBlockType.section)
            {
                a.values = new List<LtxBlock>(s.values);
                a.type = LtxBlockType.section;
                for (int i = 0; i < s.values.Count; i++)
                {
                    for (int j = 0; j < m.values.Count; j++)
                    {
                        if (s.values[i] == m.values[j])
                        {
                            var c = m.values[j];
                            if (c.upcomment == null) c.upcomment = s.values[i].upcomment;
                            if (c.comment == null) c.comment = s.values[i].comment;

                            a.values[i] = c;
                            m.values.RemoveAt(j);
                            break;
                        }
                    }
                }
                a.values.AddRange(m.values);
            }

            return a;
        }
    }
}
