/*
 * Holds one parsed option: its name without the leading switch character and the values that
 * followed it. GetSingleStringValue throws unless there is exactly one value, so "/u" alone fails.
 */
namespace CommandLineParse {

using System;

public class CommandLineOption
	{
		string optionString;
		public string OptionString { get { return optionString; } }

		string[] valueStrings;
		public string[] ValueStrings { get { return valueStrings; } }

		public string GetSingleStringValue()
		{
			if (valueStrings.Length != 1)
			{
				throw new CommandLineParserException("Single value expected for option \"" + optionString + "\": " + valueStrings.Length + " values supplied");
			}
			return valueStrings[0];
		}

		public CommandLineOption(string optionString, string[] valueStrings)
		{
			this.optionString = optionString;
			this.valueStrings = valueStrings;
		}
	}
}
