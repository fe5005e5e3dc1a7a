/*
 * Splits a string of Lua code into tokens, merging each string literal and comment as LuaParser
 * does but without looking for functions or classes, and returns the token list. Parse builds a
 * StringScaner over the text and runs the grammar made once in the constructor. The callbacks
 * share the join indices and "=" counters kept in the fields.
 */
using System.Collections.Generic;

namespace Stalkers_mod_glue {
	class LuaStringParser {
		readonly Node grammar;

		int _beginStackJoin;
		int _endStackJoin;
		int _countBeginEquals;
		int _countEndEquals;

		StringScaner scaner;

		public LuaStringParser() {
			grammar = GenerateGrammar();	
		}

		public List<string> Parse(string text) {
			// The "=" counters are reset too, so a text that ended inside a long bracket cannot skew
			// the next parse.
			_beginStackJoin = 0;
			_countBeginEquals = 0;
			_countEndEquals = 0;

			// Uses LuaParser's separators, so the text is split at the same characters as a script
			// file.
			scaner = new StringScaner(text, LuaParser.READ_SEPARATORS);
			scaner.Scan(grammar);

			// The scanner's own list: quotes stay as tokens around the merged string text, and
			// each comment is one token.
			return scaner.stack;
		}

		Node GenerateGrammar() {
			//Вертикальный слой обработки кода
			Node grammar_layer_ROOT = new Node();
			
			//Слой обработки текста и комментариев
			Nodes grammar_layer_RC = generateGrammarCollapseText() + generateGrammarCollapseComment();

			return grammar_layer_ROOT
				.Down(grammar_layer_RC);
		}

		/// <summary>
		/// A comment becomes one token from the first "-" through the ending newline, or through
		/// the closing bracket of a long comment whose "=" counts match. A "-" followed by anything
		/// else stays a minus.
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
		/// Quoted text becomes one token between the quote tokens, and a long string "[==[ ...
		/// ]==]" ends as three tokens: opener, text and closer. A "[" followed by neither "[" nor
		/// "=" is left as it is.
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

			//Сложные строки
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
		/// E.g. after "[=[", a "]]" has zero "=" against one, so the closing count is cleared and
		/// the string goes on; "]=]" then matches, and both counts return to zero.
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
		/// An empty string, "" or '', has no text token between its quotes, so nothing is joined.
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
		/// Moves back from the second "-" to the first, so both dashes are part of the joined
		/// token.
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
		/// count is the number of text tokens before the first "]"; with "[[" followed at once by
		/// "]]" it is zero, and only the closer is joined.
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
	}
}
