/*
 * Signals a malformed command line, such as a missing option.
 */
namespace CommandLineParse {

using System;

internal class CommandLineParserException : ApplicationException
	{
		public CommandLineParserException(string message) : base(message) {}
	}
}
