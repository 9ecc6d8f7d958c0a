/*
 * End-to-end tests that run the built WsnMakeMisC program as a child process on temporary input
 * files and check its exit code, its C output and its usage text, plus direct tests of the
 * optparse option parser. Each test writes its own input, so the tests share no state and can run
 * in any order.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace WsnBuild.Tests
{
	public class WsnMakeMisCTests
	{
		// Runs the built program as a user does and gives back its exit code, stdout and stderr.
		static (int code, string stdout, string stderr) Run(params string[] args)
		{
			ProcessStartInfo info = new ProcessStartInfo("dotnet");
			info.ArgumentList.Add(typeof(optparse.optparse).Assembly.Location);
			foreach ( string arg in args )
			{
				info.ArgumentList.Add(arg);
			}
			info.RedirectStandardOutput = true;
			info.RedirectStandardError = true;
			using ( Process process = Process.Start(info) )
			{
				// Stdout is read asynchronously while stderr is read to the end, so a child that
				// fills one pipe cannot block while the test waits on the other.
				var stdout = process.StandardOutput.ReadToEndAsync();
				string stderr = process.StandardError.ReadToEnd();
				process.WaitForExit();
				return (process.ExitCode, stdout.Result, stderr);
			}
		}

		static string WriteImage(string content)
		{
			string path = Path.GetTempFileName();
			File.WriteAllText(path, content);
			return path;
		}

		[Fact]
		public void FullImageHasSizeCrcAndEveryByte()
		{
			string text = "The quick brown fox jumps over the lazy dog";
			var result = Run(WriteImage(text));

			Assert.Equal(0, result.code);
			Assert.Contains("lvwsn_misImageSize = 43;", result.stdout);
			// For "123456789", 0xcbf43926 below is the standard CRC-32 check value; 0x414fa339 is
			// the CRC-32 of this 43-byte text.
			Assert.Contains("lvwsn_misImageCRC32 = 0x414fa339;", result.stdout);
			// Builds the expected array body: 16 bytes per line as lowercase two-digit hex, so 43
			// bytes give lines of 16, 16 and 11, joined by ",\n" and closed by "};" and a blank
			// line.
			IEnumerable<string> lines = Encoding.ASCII.GetBytes(text).Chunk(16)
				.Select(line => string.Join(",", line.Select(b => "0x" + b.ToString("x2"))));
			Assert.EndsWith("lvwsn_misImage[] = {\n" + string.Join(",\n", lines) + "};\n\n", result.stdout);
		}

		[Theory]
		[InlineData("-n")]
		[InlineData("--niwsn")]
		public void NiwsnWritesOnlyTheCrc(string flag)
		{
			var result = Run(flag, WriteImage("123456789"));

			Assert.Equal(0, result.code);
			Assert.Contains("niwsn_misImageCRC32 = 0xcbf43926;", result.stdout);
			Assert.DoesNotContain("misImageSize", result.stdout);
			Assert.DoesNotContain("misImage[]", result.stdout);
		}

		[Fact]
		public void UsageErrorsExitWithHelp()
		{
			var noFile = Run();
			Assert.Equal(1, noFile.code);
			Assert.Contains("Usage: WsnMakeMisC mis-raw", noFile.stderr);
			Assert.Contains("--niwsn", noFile.stderr);

			// A fresh GUID name gives a path that does not exist, to force the read error.
			string missing = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".raw");
			var unreadable = Run(missing);
			Assert.Equal(1, unreadable.code);
			Assert.Contains("Error: Could not read " + missing, unreadable.stderr);
			Assert.Contains("Usage: WsnMakeMisC mis-raw", unreadable.stderr);
		}

		[Fact]
		public void ParserRules()
		{
			optparse.optparse parser = new optparse.optparse();
			parser.add_option("-s", "--size", optparse.optparse.optionType.integerType);
			parser.add_option("-o", "--out", optparse.optparse.optionType.stringType);

			List<string> trueArgs = new List<string>();
			Dictionary<string,string> options = parser.parse_args(
				new string[] { "-s", "0x10", "--out=a.c", "-x", "image.raw" }, ref trueArgs);
			// The hex value "0x10" comes back as decimal text, and options are keyed by long name
			// without dashes.
			Assert.Equal("16", options["size"]);
			Assert.Equal("a.c", options["out"]);
			// The unknown flag "-x" and the positional file pass through unchanged, in order.
			Assert.Equal(new string[] { "-x", "image.raw" }, trueArgs);

			// Repeating an option or leaving its value off makes parse_args return an empty
			// dictionary.
			Assert.Empty(parser.parse_args(new string[] { "-o", "a.c", "-o", "b.c" }, ref trueArgs));
			Assert.Empty(parser.parse_args(new string[] { "-o" }, ref trueArgs));
		}
	}
}
