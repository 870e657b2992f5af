/*
 * Tests CommandLineParser.SplitCommandLine directly, then runs the whole DataUploadCS program to
 * check its exit code and printed messages. Run replaces the console writers with string writers
 * and restores them in its finally block, so the out parameters are filled even when the entry
 * point throws. UploadTests also calls Run.
 */
using System;
using System.IO;
using CommandLineParse;
using Xunit;

// Console output and the working folder are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class DataUploadTests {

	/// <summary>
	/// Starts DataUploadCS through its entry point, as mono does, and returns its exit code with
	/// what it wrote to standard output and standard error.
	/// </summary>
	public static int Run(string[] args, out string output, out string error){
		TextWriter oldOut = Console.Out;
		TextWriter oldError = Console.Error;
		StringWriter outWriter = new StringWriter();
		StringWriter errorWriter = new StringWriter();
		Console.SetOut(outWriter);
		Console.SetError(errorWriter);
		try{
			// The entry point takes the argument array as its only parameter, so the array is
			// wrapped in an object array. An exception from it reaches the caller wrapped in a
			// TargetInvocationException.
			return (int)typeof(CommandLineParser).Assembly.EntryPoint.Invoke(null, new object[] {args});
		}
		finally{
			Console.SetOut(oldOut);
			Console.SetError(oldError);
			output = outWriter.ToString();
			error = errorWriter.ToString();
		}
	}

	[Fact]
	public void SplitCommandLineGroupsValuesUnderTheirOption(){
		// "/" and "-" both start an option, and the strings after it become its values. The quotes
		// around "a b.txt" are removed, and "/x" gets two values, "" and "y".
		CommandLineOption[] options = CommandLineParser.SplitCommandLine(new string[] {"/f", "\"a b.txt\"", "-w", "/x", "", "y"});
		Assert.Equal(3, options.Length);
		Assert.Equal("f", options[0].OptionString);
		Assert.Equal("a b.txt", options[0].GetSingleStringValue());
		Assert.Empty(options[1].ValueStrings);
		Assert.Equal(new string[] {"", "y"}, options[2].ValueStrings);
		// GetSingleStringValue throws for zero values and for two values.
		Assert.ThrowsAny<ApplicationException>(delegate { options[1].GetSingleStringValue(); });
		Assert.ThrowsAny<ApplicationException>(delegate { options[2].GetSingleStringValue(); });
		// A value that comes before any option is rejected.
		Assert.ThrowsAny<ApplicationException>(delegate { CommandLineParser.SplitCommandLine(new string[] {"a.txt", "/w"}); });
	}

	[Fact]
	public void HelpIsPrintedAndNoUploadIsTried(){
		// Both an empty command line and an unknown option print the usage text and exit with 0.
		string[][] commandLines = new string[][] {new string[0], new string[] {"/nosuchoption", "/u", "alice"}};
		foreach (string[] args in commandLines){
			string output, error;
			Assert.Equal(0, Run(args, out output, out error));
			Assert.Contains("Usage:", output);
			Assert.DoesNotContain("Upload job", output);
			Assert.Equal("", error);
		}
	}

	[Theory]
	[InlineData("/environment", "nowhere")]
	[InlineData("/geocodelevel", "planet")]
	public void BadValueFailsTheJob(string option, string value){
		string output, error;
		// A bad value gives exit code 1 and puts the quoted value in the error text, yet the
		// failure line still goes to standard output.
		Assert.Equal(1, Run(new string[] {option, value}, out output, out error));
		Assert.Contains("\"" + value + "\"", error);
		Assert.Contains("Upload job has failed", output);
	}
}
