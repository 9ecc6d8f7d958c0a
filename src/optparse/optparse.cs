/*
 * Command-line options are parsed in two steps: callers register each option with add_option, then
 * parse_args walks the argument list, matching each entry against the registered short and long
 * names and storing values under the option's dest key. Boolean options start as "false" and
 * become "true" when present. Other types take their value from the next argument in short form,
 * or from the text after '=' in long form. Entries that match no option go to trueArgs. Help
 * requests and bad input print usage to stderr through display_help and return early.
 */
using System;
using System.Collections.Generic;

namespace optparse
{
	class optparse
	{
		public enum optionType : int { boolType, floatType, integerType, stringType };
		private struct option
		{
			public string optionName;
			public string longOptionName;
			public optionType type;
			public string dest;
			public string help;
			public string metavar;
		};
		List<option> options = new List<option>();
		private string _usage = "";
		public optparse(string usage = "")
		{
			_usage = usage;
		}
		public void add_option( string option, string longOption, optionType type, 
			string help="", string dest="", string metavar="")
		{
			option opt = new option();
			opt.optionName = option;
			opt.longOptionName = longOption;
			opt.type = type;
			opt.dest = dest;
			opt.help = help;
			opt.metavar = metavar;

			char[] trimchrs = {'-'};
			//dest will default to the option name without '-'s
			
			if ( metavar == "" )
			{
				// With the defaults, "--niwsn" gives the metavar "NIWSN" here and the dest "niwsn"
				// below.
				opt.metavar = longOption.TrimStart(trimchrs).ToUpper();
			}
			if ( dest == "" )
			{	
				opt.dest = longOption.TrimStart(trimchrs);
			}
			options.Add(opt);
		}
		public void display_help()
		{
			Console.Error.WriteLine(_usage);
			Console.Error.WriteLine();
			foreach ( option opt in options )
			{
				string helpoption;
				if ( opt.type == optionType.boolType )
				{
					helpoption = string.Format("  {0}, {1}",opt.optionName,opt.longOptionName);
				}
				else
				{
					helpoption = string.Format("  {0} {1}, {2}={1}",
						opt.optionName,opt.metavar,opt.longOptionName);
				}
				// Short entries are padded to 30 columns with the help text beside them; longer
				// ones put the help on the next line, indented by 31 spaces.
				if ( helpoption.Length < 30 )
				{
					Console.Error.WriteLine("{0,-30} {1}",helpoption,opt.help);
				}
				else
				{
					Console.Error.WriteLine("{0}",helpoption);
					Console.Error.WriteLine("                               {0}",opt.help);
				}
			}
		}
		public Dictionary<string,string> parse_args(string[] args, ref List<string> trueArgs)
		{
			Dictionary<string,string> foundOptions = new Dictionary<string,string>();
			Dictionary<string,string> retFoundOptions = new Dictionary<string,string>();
			foreach ( string arg in args )
			{
				if ( arg.ToLower() == "-h" || arg.ToLower() == "--help" )
				{
					display_help();
					// This returns before any boolean defaults are added, so the dictionary is
					// empty.
					return foundOptions;
				}
			}
			//Default bool types to false
			foreach ( option opt in options )
			{
				if ( opt.type == optionType.boolType )
				{
					// Every boolean option gets a key even when it is absent, so callers can index
					// it by dest.
					foundOptions.Add(opt.dest, "false");
				}
			}
			
			List<string> argStrs = new List<string>(args);
			
			while ( argStrs.Count > 0 )
			{
				bool optionFound = false;
				foreach ( option opt in options )
				{
					// The argument must begin with the short name. Options are tried in the order
					// they were registered, and the first match wins.
					if ( argStrs[0].Contains(opt.optionName) && argStrs[0].Substring(0,opt.optionName.Length).Contains(opt.optionName) )
					{//found an option
						if ( opt.type == optionType.boolType )
						{
							foundOptions[opt.dest] = "true";
							optionFound = true;
							break;
						}
						else
						{
							if ( argStrs.Count >= 2 )
							{
								// A non-boolean option given twice stops parsing and returns an
								// empty dictionary.
								if ( foundOptions.ContainsKey(opt.dest) )
								{	
									display_help();
									return retFoundOptions;
								}
								else
								{
									if ( opt.type == optionType.integerType )
									{
										// A hex value is stored as decimal text, so "0x1F" becomes
										// "31".
										if ( argStrs[1].Length >= 2 && argStrs[1].Substring(0,2).ToLower() == "0x" )
										{
											UInt32 val;
											try
											{
												val = System.Convert.ToUInt32(argStrs[1].Substring(2),16);
											}
											catch
											{
												display_help();
												return retFoundOptions;
											}
											foundOptions.Add(opt.dest,val.ToString());
										}
										else
										{
											try
											{
												// The decimal value is only checked here; the
												// original text is what gets stored.
												System.Convert.ToInt64(argStrs[1]);
											}
											catch
											{
												display_help();
												return retFoundOptions;
											}
											foundOptions.Add(opt.dest,argStrs[1]);
										}
									}
									else 
									{
										foundOptions.Add(opt.dest,argStrs[1]);
									}
									// This removes the option name. The removal after the loop
									// then drops its value, so the pair takes up two entries.
									argStrs.RemoveAt(0);
									optionFound = true;
									break;
								}
							}
							else
							{
								display_help();
								return retFoundOptions;
							}
						}
					}
					else if ( argStrs[0].Contains(opt.longOptionName) && argStrs[0].Substring(0,opt.longOptionName.Length).Contains(opt.longOptionName) )
					{
						if ( opt.type == optionType.boolType )
						{
							foundOptions[opt.dest] = "true";
							optionFound = true;
							break;
						}
						else if ( argStrs[0].Length < opt.longOptionName.Length+1 || 
							argStrs[0][opt.longOptionName.Length] != '=' )
						{
							display_help();
							return retFoundOptions;
						}
						else
						{
							if ( foundOptions.ContainsKey(opt.dest) )
							{	
								display_help();
								return retFoundOptions;
							}
							else
							{
								// In long form, "--count=5" stores "5", taking everything after
								// the '='.
								foundOptions.Add(opt.dest,argStrs[0].Substring(opt.longOptionName.Length+1));
								optionFound = true;
								break;
							}						
						}
					}
				}
				if ( optionFound == false )
				{//Not an option, pass along
					trueArgs.Add(argStrs[0]);
				}
				argStrs.RemoveAt(0);
			}
			return foundOptions;
		}
	}
}
