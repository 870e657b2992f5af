/*
 * Splits an argument array into options: each argument starting with '/' or '-' begins an option,
 * and the arguments after it that do not become its values, with surrounding quotes trimmed.
 */
namespace CommandLineParse {

using System;
using System.Collections;
using System.Collections.Specialized;

public class CommandLineParser {

	public CommandLineParser() {
	}

	/// <summary>
	/// Arguments {"/u", "bob", "-v"} give ("u", ["bob"]) and ("v", []); a first argument that is
	/// not an option throws.
	/// </summary>
	static public CommandLineOption[] SplitCommandLine(string[] args){
		ArrayList options = new ArrayList();
		int i = 0;
		while(i < args.Length){
			if (!isAnOptionString(args[i])){
				throw new CommandLineParserException("Option expected: \"" + args[i] + "\"");
			}
			string optionString = args[i++].Substring(1);
			StringCollection valueStrings = new StringCollection();
			while(i < args.Length){
				if (!isAnOptionString(args[i])){
					// trim the additional " if specified
					valueStrings.Add(args[i++].Trim(new char[] {'"'}));
				}
				else{
					break;
				}
			}
			string[] valueArray = new string[valueStrings.Count];
			valueStrings.CopyTo(valueArray, 0);
			options.Add(new CommandLineOption(optionString, valueArray));
		}
		CommandLineOption[] optionArray = new CommandLineOption[options.Count];
		options.CopyTo(optionArray);
		return optionArray;
	}

	static private bool isAnOptionString(string text){
		// An empty argument counts as a value, while a value starting with '-', such as -5, starts
		// a new option.
		if (text.Length > 0 && (text[0]=='/' || text[0]=='-')){
			return true;
		}
		return false;
	}
}
}
