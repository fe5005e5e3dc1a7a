/*
 * Merge writes one a.script into both folders, installs with scripts = join and script_functions =
 * replace plus any per-file rules, and returns the merged game script. The rules name a function,
 * or main for the top-level code, and put text before or after a line found in the game's code,
 * replace that line, or keep the game's version; the tests trace where each insert lands, what new
 * code comes along and that a second install changes nothing.
 */
using System.IO;
using Xunit;

namespace Stalkers_mod_glue.Tests
{
    /// <summary>
    /// Script merges through the install button, with scripts = join.
    /// </summary>
    public class LuaJoinTests
    {
        readonly string game = Window.Temp();
        readonly string addon = Window.Temp();

        string Merge(string gameScript, string addonScript, string rules)
        {
            Window.Write(game, "gamedata/scripts/a.script", gameScript);
            Window.Write(addon, "gamedata/scripts/a.script", addonScript);
            // The rules follow the [default] section, so they add sections for single files such
            // as ["scripts/a.script"].
            Window.Install(game, Window.Write(addon, "addon.smg", "[default]\nscripts = join\nscript_functions = replace\n" + rules));
            return File.ReadAllText(Path.Combine(game, "gamedata/scripts/a.script"));
        }

        [Fact]
        public void Script_merge_glues_every_function_by_its_rule_and_adds_the_new_ones_once()
        {
            const string gameScript =
                "local x = 1\n\nfunction foo()\n\tprint(\"foo\")\nend\n\nfunction bar(a)\n\tif a then\n\t\tprint(\"bar\")\n\tend\nend\n\n" +
                "function baz()\n\tprint(\"baz\")\nend\n\nclass \"my_class\"\n\nfunction my_class:__init()\n\tself.v = 1\nend\n\nx = 2\n";
            const string addonScript =
                "function foo()\n\tprint(\"foo mod\")\n\tprint(\"foo mod 2\")\nend\n\nfunction bar(a)\n\tprint(\"bar mod\")\nend\n\n" +
                "function baz()\n\tprint(\"baz mod\")\nend\n\nfunction newfn()\n\treturn 1\nend\n";
            const string rules = "[\"scripts/a.script\"]\nfunction bar = before, \"if a then\", \"local b = 1 \"\nfunction bar = after, \"print(\\\"bar\\\")\", \"print(\\\"added\\\")\"\n";
            const string expected =
                "local x = 1\n\nfunction foo()\n\tprint(\"foo mod\")\n\tprint(\"foo mod 2\")\nend\n\n" +
                "function bar(a)\n\tlocal b = 1 if a then\n\t\tprint(\"bar\")print(\"added\")\n\tend\nend\n\n" +
                "function baz()\n\tprint(\"baz mod\")\nend\n\nclass \"my_class\"\n\nfunction my_class:__init()\n\tself.v = 1\nend\n\nx = 2\n" +
                "\nfunction newfn()\n\treturn 1\nend";
            // foo and baz take the add-on's bodies; bar keeps the game's body because its rules
            // edit it: "local b = 1 " goes right before "if a then" on the same line and
            // print("added") right after print("bar") with no space; the class, its method and
            // both top-level lines stay, and newfn is added at the end after a blank line.
            Assert.Equal(expected, Merge(gameScript, addonScript, rules));
            // Installing again onto the merged file gives the same text, so neither newfn nor the
            // rules' inserts are added a second time.
            Assert.Equal(expected, Merge(File.ReadAllText(Path.Combine(game, "gamedata/scripts/a.script")), addonScript, rules));
        }

        [Fact]
        public void A_script_the_smg_does_not_name_merges_by_the_defaults_and_later_files_still_come()
        {
            Window.Write(addon, "gamedata/new.txt", "new");
            // An empty rules string leaves the smg with no file section, and foo still takes the
            // add-on's body.
            Assert.Equal("function foo()\n\treturn 2\nend\n", Merge("function foo()\n\treturn 1\nend\n", "function foo()\n\treturn 2\nend\n", ""));
            // The install goes on to copy other add-on files after the merge.
            Assert.True(File.Exists(Path.Combine(game, "gamedata/new.txt")));
        }

        [Fact]
        public void New_methods_and_classes_come_with_what_they_need()
        {
            string merged = Merge(
                "class \"a\"\nfunction a:__init()\n\tself.v = 1\nend\n",
                "class \"a\"\nfunction a:__init()\n\tself.v = 2\nend\nfunction a:more()\nend\nclass \"b\" (a)\nfunction b:go()\nend\n",
                "");
            // __init takes the add-on's body; the new method a:more and the new class b with its
            // declaration line and method are appended together after one blank line, in the
            // add-on's order.
            Assert.Equal("class \"a\"\nfunction a:__init()\n\tself.v = 2\nend\n\nfunction a:more()\nend\nclass \"b\" (a)\nfunction b:go()\nend", merged);
            // A plain table's functions merge as a class's methods do.
            Assert.Equal("local t = {}\nfunction t.go()\n\treturn 2\nend\n",
                Merge("local t = {}\nfunction t.go()\n\treturn 1\nend\n", "local t = {}\nfunction t.go()\n\treturn 2\nend\n", ""));
        }

        [Fact]
        public void A_main_rule_with_a_line_acts_on_the_top_level_code_that_holds_it()
        {
            string merged = Merge(
                "local x = 1\nfunction foo()\nend\nx = 2\n",
                "function foo()\nend\n",
                "[\"scripts/a.script\"]\nmain = before, \"x = 2\", \"x = 3 \"\n");
            // The game's top-level code is the lines outside functions; "x = 3 " is put before "x
            // = 2" on the same line and "local x = 1" is kept.
            Assert.Equal("local x = 1\nfunction foo()\nend\nx = 3 x = 2\n", merged);
            // An anonymous function stays inside the top-level code around it.
            Assert.Equal("register(function(a) print(a) end) x = 2\nfunction foo()\nend\n", Merge(
                "register(function(a) print(a) end)\nfunction foo()\nend\n",
                "function foo()\nend\n",
                "[\"scripts/a.script\"]\nmain = after, \"register(function(a) print(a) end)\", \" x = 2\"\n"));
        }

        [Fact]
        public void A_rule_finds_its_line_however_the_game_spaces_it()
        {
            string merged = Merge(
                "function foo()\n\tprint( \"bar\" )\n\tprint( \"x\" ) -- x\nend\n",
                "function foo()\nend\n",
                "[\"scripts/a.script\"]\nfunction foo = replace, \"print(\\\"bar\\\")\", \"print(\\\"baz\\\")\"\nfunction foo = after, \"print(\\\"x\\\")\", \" y()\"\n");
            // print("bar") matches the game's print( "bar" ) despite the spaces and is replaced by
            // print("baz"); " y()" goes right after print( "x" ), before the line's comment.
            Assert.Equal("function foo()\n\tprint(\"baz\")\n\tprint( \"x\" ) y() -- x\nend\n", merged);
        }

        [Fact]
        public void Each_script_section_of_the_smg_keeps_its_own_rules()
        {
            Window.Write(game, "gamedata/scripts/b.script", "function foo()\n\treturn 1\nend\n");
            Window.Write(addon, "gamedata/scripts/b.script", "function foo()\n\treturn 2\nend\n");
            string merged = Merge("x = 1\nfunction foo()\n\tprint(1)\nend\n", "y = 1\nfunction foo()\nend\n",
                "[\"scripts/a.script\"]\nmain = before, \"x = 1\"\nfunction foo = after, \"print(1)\", \" print(2)\"\n[\"scripts/b.script\"]\ndefault = keep\n");
            // A main rule given only a line puts the add-on's top-level "y = 1" before that game
            // line; foo's rule appends " print(2)" after print(1).
            Assert.Equal("y = 1\nx = 1\nfunction foo()\n\tprint(1) print(2)\nend\n", merged);
            // default = keep in the b.script section keeps the game's foo there, although
            // script_functions = replace holds everywhere else.
            Assert.Equal("function foo()\n\treturn 1\nend\n", File.ReadAllText(Path.Combine(game, "gamedata/scripts/b.script")));
        }

        [Fact]
        public void A_script_with_no_function_is_top_level_code_alone()
        {
            // main = replace leaves only the add-on's top-level code.
            Assert.Equal("x = 2\n", Merge("x = 1\n", "x = 2\n", "[\"scripts/a.script\"]\nmain = replace\n"));
        }
    }
}
