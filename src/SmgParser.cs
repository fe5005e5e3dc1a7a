/*
 * Reads an smg rules file into an Smg object by running a StreamScaner over a Node grammar tree
 * that is built once per parser. The grammar accepts bracketed sections: an info section with
 * quoted strings such as name and version, a default section with join, replace and function-state
 * words, and sections headed by a quoted script name that hold default, main and function rules.
 * Grammar nodes call the fn callbacks, which read the scanner's word stack and fill smg,
 * cur_script and cur_script_function. A script section callback must run before the rule callbacks
 * that use cur_script. Quoted text is merged into one stack entry by fnBeginStackJoin and
 * fnEndStackJoin before the exit callback reads it at Count-2.
 */
using System;


using System.Collections.Generic;
using System.IO;

namespace Stalkers_mod_glue
{
    class SmgParser
    {
        /// <summary>
        /// Each of these characters becomes a word by itself, so spaces, quotes, '=', ',', brackets
        /// and the backslash reach the grammar as one-character words; space words between tokens
        /// match no node and are skipped.
        /// </summary>
        private const string separators = " \t\r\n=\"'\\,[]";

        /// <summary>
        /// Words that isName rejects as function names, compared exactly and case-sensitively.
        /// </summary>
        static readonly string[] KEY_WORDS =
            {
                "and","break","do","else","elseif","end","false","for","function","if",
                "in","local","nill","not","or","class","repeat","return","then","true",
                "until","while"
            };

        /// <summary>
        /// Built once in the constructor and reused by each Parse call; its callbacks are bound to
        /// this instance, so they act on whichever smg and scaner the current Parse set.
        /// </summary>
        private readonly Node grammar;
        private readonly LuaStringParser lua_parser = new LuaStringParser();

        /// <summary>
        /// Set by fnSectionScript and used by every later script rule callback until the next
        /// script section; Parse does not reset it.
        /// </summary>
        private SmgLuaScript cur_script;
        /// <summary>
        /// Made by fnSectionScriptMain or fnSectionScriptFunctionName, then given its state, line
        /// and body by the callbacks below it in the grammar.
        /// </summary>
        private SmgScriptFunction cur_script_function;

        /// <summary>
        /// Stack index of the first word after an opening quote, saved by fnBeginStackJoin;
        /// fnEndStackJoin joins from here, and one value is enough because no quote opens inside
        /// another in the grammar.
        /// </summary>
        private int _beginStackJoin;

        private Smg smg;
        private StreamScaner scaner;

        public SmgParser()
        {
            grammar = GenerateGrammar();
        }

        /// <summary>
        /// Each call makes a fresh Smg and scanner, so the word stack starts empty; the file is
        /// closed on both the normal and the failing path, and the exception is rethrown unchanged.
        /// </summary>
        public Smg Parse(string path)
        {
            _beginStackJoin = 0;
            smg = new Smg();
            scaner = new StreamScaner(path, separators);
            try
            {
                scaner.Scan(grammar);
            }
            catch
            {
                scaner.Close();
                throw;
            }
            scaner.Close();
            return smg;
        }

        // -------------------------------------------------------------------------
        private Node GenerateGrammar()
        {
            // стартовая нода
            Node n_start = new Node();

            // Every section opens with '['; the next word chooses between info, default and a
            // quoted script name.
            Node n_info_go = new Node().If("[");

            // Each value's closing quote climbs Up(4) to its section's ']' node, so keys may come
            // in any order and repeat, the last one winning. Example: in configs = join, Up(3)
            // climbs from join through '=' and configs back to ']'. A '[' climbs four levels to
            // the start node and Repeat re-tests it there to open the next section.
            Nodes n_info = 
                new Node().If("info").Down(
                    new Node().If("]").Down(
                        new Node().If("name").Down(new Node().If("=").Down(generateGrammarPassText(fnInfoName, 2))) +
                        new Node().If("version").Down(new Node().If("=").Down(generateGrammarPassText(fnInfoVersion, 2))) +
                        new Node().If("description").Down(new Node().If("=").Down(generateGrammarPassText(fnInfoDescription, 2))) +
                        new Node().If("author").Down(new Node().If("=").Down(generateGrammarPassText(fnInfoAuthor, 2))) +
                        new Node().If("author_email").Down(new Node().If("=").Down(generateGrammarPassText(fnInfoAuthorEmail, 2))) +
                        new Node().If("url").Down(new Node().If("=").Down(generateGrammarPassText(fnInfoUrl, 2))) +
                        new Node().If("[").Up(4).Repeat()
                        )) + 
                     new Node().If("default").Down(
                        new Node().If("]").Down(
                            new Node().If("configs").Down(new Node().If("=").Down(
                                new Node().If("join").Call(fnConfigsJoin).Up(3) + 
                                new Node().If("replace").Call(fnConfigsReplace).Up(3)
                            )) + 
                            new Node().If("scripts").Down(new Node().If("=").Down(
                                new Node().If("join").Call(fnScriptsJoin).Up(3) + 
                                new Node().If("replace").Call(fnScriptsReplace).Up(3)
                            )) +
                            new Node().If("script_functions").Down(new Node().If("=").Down(
                                    new Node().If("after").Call(fnScriptsFunctionsAfter).Up(3) +
                                    new Node().If("before").Call(fnScriptsFunctionsBefore).Up(3)+
                                    new Node().If("keep").Call(fnScriptsFunctionsKeep).Up(3)+
                                    new Node().If("replace").Call(fnScriptsFunctionsReplace).Up(3)
                                )) + 
                            new Node().If("[").Up(4).Repeat()
                        ));

            // This opening quote has only the closing quote as a child, so the words of the script
            // name are pushed unmatched until it, with no escape handling.
            Node n_script_begin = new Node().If("\"").Call(fnBeginStackJoin);
            Node n_script_end = new Node().If("\"");
            // After the closing quote the name is checked and registered, and default, main and
            // function rules attach to that node; words such as ']' and spaces match nothing there
            // and are skipped.
            Node n_script =
                n_script_begin.Down(
                    n_script_end.Call(fnEndStackJoin, fnSectionScript).Down(
                        new Node().If("default").Down(
                            new Node().If("=").Down(
                                    new Node().If("after").Call(fnSectionScriptDefaultAfter).Up(3) +
                                    new Node().If("before").Call(fnSectionScriptDefaultBefore).Up(3) +
                                    new Node().If("keep").Call(fnSectionScriptDefaultKeep).Up(3) +
                                    new Node().If("replace").Call(fnSectionScriptDefaultReplace).Up(3)
                                )
                        ) +
                        // The node with no tag stands where a function rule has its name, so
                        // both kinds of rule climb back by the same counts.
                        new Node().If("main").Down(new Node().Down(
                            new Node().If("=").Call(fnSectionScriptMain).Down(
                                new Node().If("after").Call(fnSectionScriptFunctionStateAfter).Down(generateGrammarFunctionBody()) +
                                new Node().If("before").Call(fnSectionScriptFunctionStateBefore).Down(generateGrammarFunctionBody()) +
                                new Node().If("keep").Call(fnSectionScriptFunctionStateKeep).Down(generateGrammarFunctionBody()) +
                                new Node().If("replace").Call(fnSectionScriptFunctionStateReplace).Down(generateGrammarFunctionBody())
                            )
                        )) + 
                        new Node().If("function").Down(
                            new Node().Call(fnSectionScriptFunctionName).Down(
                                new Node().If("=").Down(
                                    new Node().If("after").Call(fnSectionScriptFunctionStateAfter).Down(generateGrammarFunctionBody()) +
                                    new Node().If("before").Call(fnSectionScriptFunctionStateBefore).Down(generateGrammarFunctionBody()) +
                                    new Node().If("keep").Call(fnSectionScriptFunctionStateKeep).Down(generateGrammarFunctionBody()) +
                                    new Node().If("replace").Call(fnSectionScriptFunctionStateReplace).Down(generateGrammarFunctionBody())
                                )
                            )
                        ) +
                        new Node().If("[").Up(4).Repeat()
                    )
                );

            // n_start holds no tag; it is the node that every '[' climbs to before Repeat re-tests
            // the bracket.
            return n_start.Down(n_info_go.Down(n_info + n_script));
        }

        /// <summary>
        /// Matchers for a double- or single-quoted string: the opening quote marks the stack, and a
        /// backslash is popped while the word after it is accepted whatever it is, so an escaped
        /// quote does not close the string. The closing quote joins the words, runs ifExit and
        /// climbs 2+up levels; 2 alone returns to the node the opening quote hangs from.
        /// </summary>
        private Nodes generateGrammarPassText(Node.function ifExit, int up)
        {
            return 
                (
                    new Node().If("\"").Call(fnBeginStackJoin).Down(
                        new Node().If("\\").Call(fnDelWord).Down(new Node().Up(2).Next())+
                        new Node().If("\"").Call(fnEndStackJoin, ifExit).Up(2+up)) +
                    new Node().If("'").Call(fnBeginStackJoin).Down(
                        new Node().If("\\").Call(fnDelWord).Down(new Node().Up(2).Next())+
                        new Node().If("'").Call(fnEndStackJoin, ifExit).Up(2+up))
                );
        }

        /// <summary>
        /// Same matchers, but after the closing quote the scan descends into nodesExit instead of
        /// climbing, so more grammar can follow the string.
        /// </summary>
        private Nodes generateGrammarPassText(Node.function ifExit, Nodes nodesExit)
        {
            return
                (
                    new Node().If("\"").Call(fnBeginStackJoin).Down(
                        new Node().If("\\").Call(fnDelWord).Down(new Node().Up(2).Next()) +
                        new Node().If("\"").Call(fnEndStackJoin, ifExit).Down(nodesExit)) +
                    new Node().If("'").Call(fnBeginStackJoin).Down(
                        new Node().If("\\").Call(fnDelWord).Down(new Node().Up(2).Next()) +
                        new Node().If("'").Call(fnEndStackJoin, ifExit).Down(nodesExit))
                );
        }

        /// <summary>
        /// Function body grammar, after the state word: ", "line"" and optionally ", "body"". A '['
        /// or another rule keyword climbs back to the matching level and Repeat re-scans that same
        /// word there. The Up counts (5, 8, 8, 11) must match the nesting depth built in
        /// GenerateGrammar.
        /// </summary>
        private Nodes generateGrammarFunctionBody()
        {
            // Built afresh for each state word, since a node keeps only the last parent given by
            // Down and the Up counts climb through that parent; one shared subtree would climb
            // from the wrong rule.
            return 
                (
                    new Node().If(",").Call(fnBeginStackJoin).Down(
                        generateGrammarPassText(
                            fnSectionScriptFunctionLine, 
                            new Node().If(",").Call(fnBeginStackJoin).Down(
                            generateGrammarPassText(
                                fnSectionScriptFunctionBody,
                                8
                                )) +
                            new Node().If("[").Up(11).Repeat() +
                            new Node().If("default").Up(8).Repeat() +
                            new Node().If("main").Up(8).Repeat()+
                            new Node().If("function").Up(8).Repeat()))+
                    new Node().If("[").Up(8).Repeat()+
                    new Node().If("default").Up(5).Repeat() +
                    new Node().If("main").Up(5).Repeat()+
                    new Node().If("function").Up(5).Repeat()
                );
        }

        /// <summary>
        /// Pops the backslash word just pushed, so it is not part of the joined string.
        /// </summary>
        private bool fnDelWord()
        {
            scaner.stack.RemoveAt(scaner.stack.Count-1);
            return true;
        }

        /// <summary>
        /// fnEndStackJoin runs first on the same closing-quote node, so Count-2 is the joined text
        /// just below the quote; the other fnInfo callbacks read the same way.
        /// </summary>
        private bool fnInfoName()
        {
            smg.Info.name = scaner.stack[scaner.stack.Count - 2];
            return true;
        }

        private bool fnInfoVersion()
        {
            smg.Info.version = scaner.stack[scaner.stack.Count - 2];
            return true;
        }

        private bool fnInfoDescription()
        {
            smg.Info.description = scaner.stack[scaner.stack.Count - 2];
            return true;
        }

        private bool fnInfoAuthor()
        {
            smg.Info.author = scaner.stack[scaner.stack.Count - 2];
            return true;
        }

        private bool fnInfoAuthorEmail()
        {
            smg.Info.author_email = scaner.stack[scaner.stack.Count - 2];
            return true;
        }

        private bool fnInfoUrl()
        {
            smg.Info.url = scaner.stack[scaner.stack.Count - 2];
            return true;
        }

        /// <summary>
        /// The default-section callbacks only set a value and return true, so a later occurrence of
        /// the same key overwrites an earlier one.
        /// </summary>
        private bool fnConfigsJoin()
        {
            smg.Default.configs = FileState.join;
            return true;
        }

        private bool fnConfigsReplace()
        {
            smg.Default.configs = FileState.replace;
            return true;
        }

        private bool fnScriptsJoin()
        {
            smg.Default.scripts = FileState.join;
            return true;
        }

        private bool fnScriptsReplace()
        {
            smg.Default.scripts = FileState.replace;
            return true;
        }

        private bool fnScriptsFunctionsBefore()
        {
            smg.Default.script_functions = ScriptFunctionState.before;
            return true;
        }

        private bool fnScriptsFunctionsAfter()
        {
            smg.Default.script_functions = ScriptFunctionState.after;
            return true;
        }

        private bool fnScriptsFunctionsReplace()
        {
            smg.Default.script_functions = ScriptFunctionState.replace;
            return true;
        }

        private bool fnScriptsFunctionsKeep()
        {
            smg.Default.script_functions = ScriptFunctionState.keep;
            return true;
        }

        private bool fnSectionScript()
        {
            // Runs after fnEndStackJoin on the closing quote, so Count-2 is the whole quoted name.
            string script_name = scaner.stack[scaner.stack.Count - 2];
            // A wrong extension ends the whole parse; Parse closes the file and passes the
            // exception on.
            if (Path.GetExtension(script_name) != Smg.EXT_SCRIPT) throw new Exception("Ошибка синтаксиса");
            cur_script = new SmgLuaScript();
            // Rules for one function name collect in one list in file order.
            cur_script.Functions = new Dictionary<string, List<SmgScriptFunction>>();
            smg.LuaScripts.Add(script_name, cur_script);
            return true;
        }

        private bool fnSectionScriptDefaultBefore()
        {
            cur_script.Default = ScriptFunctionState.before;
            return true;
        }

        private bool fnSectionScriptDefaultAfter()
        {
            cur_script.Default = ScriptFunctionState.after;
            return true;
        }

        private bool fnSectionScriptDefaultReplace()
        {
            cur_script.Default = ScriptFunctionState.replace;
            return true;
        }

        private bool fnSectionScriptDefaultKeep()
        {
            cur_script.Default = ScriptFunctionState.keep;
            return true;
        }

        /// <summary>
        /// Runs on the '=' after main, so each main rule adds one entry to cur_script.Main, whose
        /// state, line and body are then set as a function rule's are.
        /// </summary>
        private bool fnSectionScriptMain()
        {
            cur_script_function = new SmgScriptFunction();
            cur_script.Main.Add(cur_script_function);
            return true;
        }

        /// <summary>
        /// Called on any word after function, spaces included; returning false rejects the word, so
        /// spaces are skipped until a word passes isName. Example: function foo sees ' ', which is
        /// rejected, then 'foo', which is accepted.
        /// </summary>
        private bool fnSectionScriptFunctionName()
        {
            if(!isName(scaner.LastWord)) return false;
            cur_script_function = new SmgScriptFunction();
            // Several rules may name the same function; each adds a new entry to that name's list.
            if (!cur_script.Functions.ContainsKey(scaner.LastWord))
            {
                cur_script.Functions.Add(scaner.LastWord, new List<SmgScriptFunction>());
            }
            cur_script.Functions[scaner.LastWord].Add(cur_script_function);
            return true;
        }

        private bool fnSectionScriptFunctionStateBefore()
        {
            cur_script_function.state = ScriptFunctionState.before;
            return true;
        }

        private bool fnSectionScriptFunctionStateAfter()
        {
            cur_script_function.state = ScriptFunctionState.after;
            return true;
        }

        private bool fnSectionScriptFunctionStateReplace()
        {
            cur_script_function.state = ScriptFunctionState.replace;
            return true;
        }

        private bool fnSectionScriptFunctionStateKeep()
        {
            cur_script_function.state = ScriptFunctionState.keep;
            return true;
        }

        private bool fnSectionScriptFunctionLine()
        {
            // The quoted Lua text at Count-2 is handed to lua_parser and its result becomes the
            // rule's line; the body callback below does the same for body.
            cur_script_function.line = lua_parser.Parse(scaner.stack[scaner.stack.Count - 2]);
            return true;
        }

        private bool fnSectionScriptFunctionBody()
        {
            cur_script_function.body = lua_parser.Parse(scaner.stack[scaner.stack.Count - 2]);
            return true;
        }

        private bool fnBeginStackJoin()
        {
            // Count already includes the opening quote, which was pushed before the node ran, so
            // this is the index of the first word inside the quotes.
            _beginStackJoin = scaner.stack.Count;
            return true;
        }

        /// <summary>
        /// The stack runs from _beginStackJoin up to the closing quote at Count-1. When the quotes
        /// are adjacent, nothing lies between them and nothing is joined. Example: begin=5, Count=9
        /// gives count=3; entries 5..7 are merged into stack[5] and entries 6..7 are removed,
        /// leaving the closing quote at index 6.
        /// </summary>
        private bool fnEndStackJoin()
        {
            if (scaner.stack.Count - 1 == _beginStackJoin) return true;
            int count = (scaner.stack.Count - _beginStackJoin)-1;

            scaner.stack[_beginStackJoin] = String.Join("",scaner.stack.GetRange(_beginStackJoin, count).ToArray());
            scaner.stack.RemoveRange(_beginStackJoin+1, count-1);
            return true;
        }

        /// <summary>
        /// Words from ReadWord are never empty, so word[0] exists. Example: 'on_init' passes; '2x',
        /// 'a.b' and 'end' fail.
        /// </summary>
        private static bool isName(string word)
        {
            if (char.IsDigit(word[0])) return false;
            foreach (char c in word)
                if (!(char.IsLetterOrDigit(c) || c == '_')) return false;
            foreach (string s in KEY_WORDS)
                if (word == s) return false;
            return true;
        }
    }

    // -------------------------------------------------------------------------
}
