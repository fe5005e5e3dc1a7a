/*
 * Splits a Lua script file into tokens and records which token ranges are top-level code, named
 * functions and table methods, returning them as a Lua object. Parse runs a StreamScaner over the
 * file with the grammar built once in the constructor. The grammar's callbacks share this object's
 * fields, merge each string and comment into fewer tokens, and mark block bounds on the token
 * list. Each recorded block moves _stackIndex past the token that closes it, so a named function's
 * header and its end lie in no block. A depth count lets only the matching end close a body.
 */
using System;
using System.Collections.Generic;

namespace Stalkers_mod_glue {
	class LuaParser {
		/// <summary>
		/// Characters the scanner splits at; the grammar matches each of them as a token of its
		/// own, such as " " or "(".
		/// </summary>
		internal const string READ_SEPARATORS = " \t\r\n\"'\\,()[]-:.;="; 
		readonly static string[] KEY_WORDS = {
			"and", "break", "do", "else", "elseif", 
			"end", "false", "for", "function", "if", 
			"in", "local", "nill", "not", "or", 
			"class", "repeat", "return", "then", "true", 
			"until", "while" };
		
		readonly Node grammar;
		
		/// <summary>
		/// First token of the run not yet put in a block.
		/// </summary>
		int _stackIndex;
		int _beginStackJoin;
		int _endStackJoin;
		/// <summary>
		/// Number of "=" seen in the opening and in the closing long bracket.
		/// </summary>
		int _countBeginEquals;
		int _countEndEquals;
		string _lastName;
		/// <summary>
		/// Depth of if, do and function inside the current body; an inner end lowers it.
		/// </summary>
		int _functionBodyEntrys;
		string _cur_class_name;
		string _cur_function_name;

		StreamScaner scaner;
		Lua lua;

		public LuaParser() {
			grammar = GenerateGrammar();	
		}

		public Lua Parse(string path) {
			_stackIndex = 0;
			_beginStackJoin = 0;
			_lastName = null;
			_functionBodyEntrys = 0;
			_cur_class_name = null;
			_cur_function_name = null;
			_countBeginEquals = 0;
			_countEndEquals = 0;

			lua = new Lua();
			scaner = new StreamScaner(path, READ_SEPARATORS);
			try {
				scaner.Scan(grammar);
			} catch {
				scaner.Close();
				throw;
			}
			// Picks up trailing top-level code after the last function or class; a script with
			// neither is one top-level block.
			LuaBlock lb = lua.Main.Count > 0 ? lua.Main[lua.Main.Count - 1] : new LuaBlock();
			// E.g. a last function whose end is token 30 leaves _stackIndex at 31, past the last
			// Main block, so tokens 31 to the end become one more block.
			if (lua.Main.Count == 0 || lb.index + lb.length < _stackIndex) {
				lb = new LuaBlock();
				lb.index = _stackIndex;
				lb.length = scaner.stack.Count - _stackIndex;
				lua.Main.Add(lb);
			}
			lua.File = scaner.stack;
			scaner.Close();

			return lua;
		}

		/// <summary>
		/// The root offers three rules: strings and comments, function definitions, and class
		/// lines. After "function", whitespace and comments are passed over. A name, then ":" or
		/// ".", then a second name make a table method; a name then "(" makes a named function; and
		/// "(" alone makes an anonymous one.
		/// </summary>
		Node GenerateGrammar() {
			//Вертикальный слой обработки кода
			Node grammar_layer_ROOT = new Node();
			
			//Слой обработки текста и комментариев
			Nodes grammar_layer_RC = generateGrammarCollapseTextAndComment();

			//Слой обработки конструкций function name.()...function first.()...|function ()...
			Node grammar_layer_FUN = new Node()
				.If("function")
				.Call(fnMainAdd)
				.Down(
					generateGrammarCollapseComment()
					+ new Node()
						.If(" ", "\t", "\r", "\n")
						.Up(1)
					
					//function name.()...
					+ new Node()
						.Call(fnIsFunctionName)
						.Down(
							generateGrammarCollapseComment()
							+ new Node()
								.If(":", ".")
								.Down(
									generateGrammarCollapseComment()
									+ new Node()
										.Call(fnIsMethodName)
										.Down(
											generateGrammarCollapseComment()
											+ new Node()
												.If("(")
												.Down(
													generateGrammarCollapseComment()
													+ generateGrammarFunctionBody(fnMethodFunctionBodyBlockOut, 3))))
							+ new Node()
								.Down(
									generateGrammarCollapseComment()
									+ new Node()
										.If("(")
										.Call(fnFunctionNameAdd)
										.Down(
											generateGrammarCollapseComment()
											+ generateGrammarFunctionBody(fnFunctionBodyBlockOut, 2))))

					//function ()...
					+ new Node()
						.If("(")
						.Down(
							generateGrammarCollapseComment()
							+ generateGrammarFunctionBody(fnPassFunctionBodyBlockOut, 0)));
			
			//class
			Node grammar_layer_CLASS = new Node()
				.If("class")
				.Call(fnMainAdd)
				.Down(
					generateGrammarCollapseComment()
					+ generateGrammarCollapseText(fnClassAdd, 1));
			
			return grammar_layer_ROOT
				.Down(grammar_layer_RC + grammar_layer_FUN + grammar_layer_CLASS);
		}

		/// <summary>
		/// Body rule from ")" to its matching end, merging strings and comments and raising the
		/// depth at if, do and function. up counts the extra levels the caller puts between
		/// "function" and "(" beyond the anonymous form, and is added to the final Up: 0 for that
		/// form, 2 for a plain name, 3 for a table method.
		/// </summary>
		Node generateGrammarFunctionBody(Node.function bodyBlockOut, int up) {
			return new Node()
				.If(")")
				.Call(fnFunctionBodyInit)
				.Down(
					generateGrammarCollapseTextAndComment()
					
					+ new Node()
						.If("if", "do", "function")
						.Call(fnFunctionBodyBlockIn)
						.Up(1)
					
					+ new Node()
						.If("end")
						.Call(bodyBlockOut)
						.Up(4 + up));
		}

		Nodes generateGrammarCollapseTextAndComment() {
			return generateGrammarCollapseText() + generateGrammarCollapseComment();
		}

		/// <summary>
		/// A comment becomes one token, either "--" through the newline or "--[[ ... ]]" with equal
		/// "=" counts in both brackets. A "--[" without a second bracket runs to the line end, and
		/// a lone "-" stays a minus.
		/// </summary>
		Node generateGrammarCollapseComment() {
			return new Node()
				.If("-")
				.Down(
					new Node()
						.If("-")
						.Call(fnBeginStackJoin)
						.Down(
							new Node()
								.If("[")
								.Down(
									new Node()
										.If("=")
										.Call(fnEqualBegin)
										.Up(1)
									+ new Node()
										.If("[")
										.Down(
											new Node()
												.If("]")
												.Down(
													new Node()
														.If("=")
														.Call(fnEqualEnd)
														.Up(1)
													+ new Node()
														.If("]")
														.Call(fnCountEquals, fnCollapseComment)
														.Up(6)
													+ new Node()
														.Call(fnEqualNull)
														.Up(2)))
									+ new Node()
										.Down(
											new Node()
												.If("\n")
												.Call(fnCollapseComment)
												.Up(5)))
						
							+ new Node()
								.Down(
									new Node()
										.If("\n")
										.Call(fnCollapseComment)
										.Up(4)))
					
					+ new Node()
						.Up(2));
		}

		/// <summary>
		/// Quoted text becomes one token between the two quote tokens, and a long string such as
		/// "[==[ ... ]==]" ends as opener, text and closer. A "[" followed by neither "[" nor "="
		/// is indexing and is left alone. After a backslash token the next token is passed over, so
		/// an escaped quote does not close the string.
		/// </summary>
		Nodes generateGrammarCollapseText() {
			return
				//Простые строки
				new Node()
					.If("\"")
					.Call(fnBeginStackJoin)
					.Down(
						new Node()
							.If("\\")
							.Down(
								new Node()
									.Up(2)
									.Next())
					+ new Node()
						.If("\"")
						.Call(fnCollapseSimpleText)
						.Up(2))
				
				+ new Node()
					.If("'")
					.Call(fnBeginStackJoin)
					.Down(
						new Node()
							.If("\\")
							.Down(
								new Node()
									.Up(2)
									.Next())
						+ new Node()
							.If("'")
							.Call(fnCollapseSimpleText)
							.Up(2))

			//Cложные строки
			+ new Node()
				.If("[")
				.Call(fnBeginStackJoin)
				.Down(
					new Node()
						.If("=")
						.Call(fnEqualBegin)
						.Up(1)
					+ new Node()
						.If("[")
						.Call(fnCollapseComplexTextBegin, fnBeginStackJoin)
						.Down(
							new Node()
								.If("]")
								.Call(fnEndStackJoin)
								.Down(
									new Node()
										.If("=")
										.Call(fnEqualEnd)
										.Up(1)
									+ new Node()
										.If("]")
										.Call(fnCountEquals, fnCollapseComplexTextEnd)
										.Up(4)
									+ new Node()
										.Call(fnEqualNull)
										.Up(2)))
					+ new Node()
						.Up(2));
		}

		Nodes generateGrammarCollapseText(Node.function ifExit, int up) {
			return	
				//Простые строки
				new Node()
					.If("\"")
					.Call(fnBeginStackJoin)
					.Down(
						new Node()
							.If("\\")
							.Down(
								new Node()
									.Up(2)
									.Next())
					+ new Node()
						.If("\"")
						.Call(fnCollapseSimpleText, ifExit)
						.Up(2 + up))
				
				+ new Node()
					.If("'")
					.Call(fnBeginStackJoin)
					.Down(
						new Node()
							.If("\\")
							.Down(
								new Node()
									.Up(2)
									.Next())
						+ new Node()
							.If("'")
							.Call(fnCollapseSimpleText, ifExit)
							.Up(2 + up))

			//Cложные строки
			+ new Node()
				.If("[")
				.Call(fnBeginStackJoin)
				.Down(
					new Node()
						.If("=")
						.Call(fnEqualBegin)
						.Up(1)
					+ new Node()
						.If("[")
						.Call(fnCollapseComplexTextBegin, fnBeginStackJoin)
						.Down(
							new Node()
								.If("]")
								.Call(fnEndStackJoin)
								.Down(
									new Node()
										.If("=")
										.Call(fnEqualEnd)
										.Up(1)
									+ new Node()
										.If("]")
										.Call(fnCountEquals, fnCollapseComplexTextEnd, ifExit)
										.Up(4 + up)
									+ new Node()
										.Call(fnEqualNull)
										.Up(2)))
					+ new Node()
						.Up(2 + up));
		}

		/// <summary>
		/// For class "name" the stack ends with the opening quote, the merged name and the closing
		/// quote, so the name is the second to last token. A class seen twice keeps its first
		/// entry.
		/// </summary>
		bool fnClassAdd() {
			string key;
			if (scaner.stack[scaner.stack.Count - 1] == "]") {
				key = scaner.stack[scaner.stack.Count - 3];
			} else {
				key = scaner.stack[scaner.stack.Count - 2];
			}
			if (!lua.Classes.ContainsKey(key)) {
				lua.Classes.Add(key, new Dictionary<string, LuaBlock>());
			}
			return true;
		}

		/// <summary>
		/// Any token after ":" or "." that is not a name throws, which fails the whole parse; the
		/// table name is the one seen after "function".
		/// </summary>
		bool fnIsMethodName() {
			if (isName(scaner.LastWord)) {
				_cur_function_name = scaner.LastWord;
				_cur_class_name = _lastName;
				return true;
			}
			throw new Exception();
		}

		/// <summary>
		/// At depth zero the body is stored as method _cur_function_name of table _cur_class_name;
		/// a second method with the same table and name makes the dictionary Add throw. An inner
		/// end only lowers the depth and returns false.
		/// </summary>
		bool fnMethodFunctionBodyBlockOut() {
			if (_functionBodyEntrys == 0) {
				LuaBlock lb = new LuaBlock();
				lb.index = _stackIndex;
				lb.length = scaner.stack.Count - _stackIndex - 1;
				// A plain table that no class line declares holds its functions as a class does.
				if (!lua.Classes.ContainsKey(_cur_class_name)) {
					lua.Classes.Add(_cur_class_name, new Dictionary<string, LuaBlock>());
				}
				lua.Classes[_cur_class_name].Add(_cur_function_name, lb);
				_stackIndex = scaner.stack.Count;
				return true;
			}
			_functionBodyEntrys--;
			return false;
		}

		/// <summary>
		/// Closes the top-level run at the "function" or "class" token just pushed, leaving that
		/// token out. E.g. with _stackIndex 0 and "function" at token 10, the block is tokens 0 to
		/// 9 and _stackIndex becomes 11.
		/// </summary>
		bool fnMainAdd() {
			LuaBlock lb = new LuaBlock();
			lb.index = _stackIndex;
			lb.length = scaner.stack.Count - _stackIndex - 1;
			lua.Main.Add(lb);
			_stackIndex = scaner.stack.Count;
			return true;
		}

		bool fnFunctionNameAdd() {
			_cur_function_name = _lastName;
			return true;
		}

		bool fnFunctionBodyInit() {
			_functionBodyEntrys = 0;
			_stackIndex = scaner.stack.Count;
			return true;
		}

		bool fnFunctionBodyBlockIn() {
			_functionBodyEntrys++;
			return true;
		}

		/// <summary>
		/// E.g. ")" at token 15 has set _stackIndex to 16; an end at token 30 at depth zero gives
		/// the 14 tokens 16 to 29, and _stackIndex becomes 31.
		/// </summary>
		bool fnFunctionBodyBlockOut() {
			if (_functionBodyEntrys == 0) {
				LuaBlock lb = new LuaBlock();
				lb.index = _stackIndex;
				lb.length = scaner.stack.Count - _stackIndex - 1;
				lua.Functions.Add(_cur_function_name, lb);
				_stackIndex = scaner.stack.Count;
				return true;
			}
			_functionBodyEntrys--;
			return false;
		}

		/// <summary>
		/// Anonymous functions are only walked past so their "end" is not miscounted; they get no
		/// block, and the top-level run that their "function" closed goes on through them.
		/// </summary>
		bool fnPassFunctionBodyBlockOut() {
			if (_functionBodyEntrys == 0) {
				_stackIndex = lua.Main[lua.Main.Count - 1].index;
				lua.Main.RemoveAt(lua.Main.Count - 1);
				return true;
			}
			_functionBodyEntrys--;
			return false;
		}

		bool fnIsFunctionName() {
			if (isName(scaner.LastWord)) {
				_lastName = scaner.LastWord;
				return true;
			}
			return false;
		}

		bool fnEqualBegin() {
			_countBeginEquals += 1;
			return true;
		}

		bool fnEqualEnd() {
			_countEndEquals += 1;
			return true;
		}

		bool fnEqualNull() {
			_countEndEquals = 0;
			return true;
		}

		/// <summary>
		/// A long bracket closes only when the closing "=" count equals the opening one, so "]]"
		/// does not end "[==[". On a mismatch only the closing count is cleared, and the opening
		/// count is kept for the next try.
		/// </summary>
		bool fnCountEquals() {
			//Количество начальных скобок и конечных не совпадает - значит это функция
			if (_countBeginEquals != _countEndEquals) {
				_countEndEquals = 0;
				return false;
			}
			_countBeginEquals = 0;
			_countEndEquals = 0;
			return true;
		}

		bool fnBeginStackJoin() {
			_beginStackJoin = scaner.stack.Count - 1;
			return true;
		}

		bool fnEndStackJoin() {
			_endStackJoin = scaner.stack.Count - 1;
			return true;
		}

		/// <summary>
		/// Joins the tokens between the opening quote and the closing quote into one, keeping both
		/// quotes. E.g. a quote at 5, then "a", " ", "b" at 6 to 8 and a quote at 9: count is 3,
		/// token 6 becomes "a b", and tokens 7 and 8 are removed.
		/// </summary>
		bool fnCollapseSimpleText() {
			_beginStackJoin += 1;
			if ((scaner.stack.Count - 1) == _beginStackJoin) { // "" или ''
				return true;
			}
			int count = scaner.stack.Count - _beginStackJoin - 1;
			scaner.stack[_beginStackJoin] = string.Join("", scaner.stack.GetRange(_beginStackJoin, count).ToArray());
			scaner.stack.RemoveRange(_beginStackJoin + 1, count - 1);
			return true;
		}

		/// <summary>
		/// Steps back from the second "-" to the first, then joins everything through the last
		/// token into one.
		/// </summary>
		bool fnCollapseComment() {
			_beginStackJoin -= 1;
			int count = scaner.stack.Count - _beginStackJoin;
			scaner.stack[_beginStackJoin] = string.Join("", scaner.stack.GetRange(_beginStackJoin, count).ToArray());
			scaner.stack.RemoveRange(_beginStackJoin + 1, count - 1);
			return true;
		}

		bool fnCollapseComplexTextBegin() {
			int count = scaner.stack.Count - _beginStackJoin;
			scaner.stack[_beginStackJoin] = string.Join("", scaner.stack.GetRange(_beginStackJoin, count).ToArray());
			scaner.stack.RemoveRange(_beginStackJoin + 1, count - 1);
			return true;
		}

		/// <summary>
		/// Joins any text before the first closing "]" into one token, then joins the closing
		/// bracket tokens, leaving opener, text and closer.
		/// </summary>
		bool fnCollapseComplexTextEnd() {
			_beginStackJoin += 1;
			int count = _endStackJoin - _beginStackJoin;
			if (count != 0) { // Пользовательское сообщение, пустое оно или нет
				scaner.stack[_beginStackJoin] = string.Join("", scaner.stack.GetRange(_beginStackJoin, count).ToArray());
				scaner.stack.RemoveRange(_beginStackJoin + 1, count - 1);
				_beginStackJoin += 1;
			}
			count = scaner.stack.Count - _beginStackJoin;
			scaner.stack[_beginStackJoin] = string.Join("", scaner.stack.GetRange(_beginStackJoin, count).ToArray());
			scaner.stack.RemoveRange(_beginStackJoin + 1, count - 1);
			return true;
		}

		static bool isName(string word) {
			if (Char.IsDigit(word[0])) { //number exeption
				return false;
			}
			foreach (char ch in word) {//symbols exeption
				if (!(Char.IsLetterOrDigit(ch) || (ch == '_'))) {
					return false;
				}
			}
			foreach (string keyword in KEY_WORDS) {//keyword exeption
				if (word == keyword) {
					return false;
				}
			}
			return true;
		}
	}
}
