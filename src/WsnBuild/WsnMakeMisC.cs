using System;
using System.Collections.Generic;
using System.IO;

namespace WsnBuild
{
	class WsnMakeMisC
	{
		static string helpstring = "Create MisImage.c file from a product source file.\r\n" +
			"The source file should be a raw file compiled from the original XML file.\r\n" +
			"\r\n" +
			"Usage: WsnMakeMisC mis-raw";
		
		static UInt32 crc32(byte[] buffer)
		{
			UInt32 crc = 0xFFFFFFFF;
			foreach ( byte b in buffer )
			{
				crc ^= b;
				for ( int j = 0 ; j < 8 ; j++ )
				{
					if ((crc & 1) != 0)
					{
						crc = (crc >> 1) ^ 0xEDB88320;
					}
					else
					{
						crc >>= 1;
					}
				}
			}
			return crc ^ 0xFFFFFFFF;
		}

		static void Main(string[] args)
		{
			System.Threading.Thread.CurrentThread.CurrentCulture = 
				System.Globalization.CultureInfo.InvariantCulture;
			
			//Parse options
			optparse.optparse parser = new optparse.optparse(helpstring);
			parser.add_option("-n", "--niwsn", optparse.optparse.optionType.boolType,
				"Generate NiwsnChannels.c only");
			List<string> trueArgs = new List<string>();
			Dictionary<string,string> options = parser.parse_args(args,ref trueArgs);

			if ( trueArgs.Count != 1 )
			{
				parser.display_help();
				System.Environment.Exit(1);
				return;
			}
			
			bool fullImage = true;

			string imageBase = "lvwsn";
			if ( options["niwsn"] == "true" )
			{
				fullImage = false;
				imageBase = "niwsn";
			}

			byte[] buffer = null;
			try
			{
				buffer = System.IO.File.ReadAllBytes(trueArgs[0]);
			}
			catch
			{
				System.Console.Error.WriteLine("Error: Could not read "+trueArgs[0]+"\n");
				System.Console.Error.WriteLine(helpstring);
				System.Environment.Exit(1);
			}
			
			System.Console.Write("\r\n" +
				"//////////////////////////////////////////////////////////////////////////////\r\n" +
				"//\r\n" +
				"//  THIS FILE IS GENERATED!!!  DO NOT EDIT IT DIRECTLY!!!\r\n" +
				"//\r\n" +
				"//  Title     : MisImage.c\r\n" +
				"//  Project   : WSN\r\n" +
				"//  Copyright : Example Corp 2011.  All Rights Reserved.\r\n" +
				"//  Access    : Company Confidential\r\n" +
				"//  Purpose   : Raw MIS image\r\n" +
				"//\r\n" +
				"//////////////////////////////////////////////////////////////////////////////\r\n" +
				"\r\n" +
				"\r\n" +
				"//============================================================================\r\n" +
				"//  Constants\r\n" +
				"//============================================================================\r\n");
			
			if ( fullImage )
			{
				System.Console.WriteLine("extern const unsigned short  lvwsn_misImageSize = "+buffer.Length+";");
			}
			
			UInt32 crc = crc32(buffer);
			System.Console.WriteLine("extern const unsigned long   "+imageBase+"_misImageCRC32 = 0x"+crc.ToString("x4")+";");
			
			if ( fullImage )
			{
				System.Console.WriteLine("extern const unsigned char   lvwsn_misImage[] = {");
				int i = 1;
				foreach ( byte b in buffer )
				{
					if ( i == buffer.Length )
					{
						System.Console.Write("0x"+b.ToString("x2"));
					}
					else if ( i % 16 == 0 )
					{
						System.Console.Write("0x"+b.ToString("x2")+",\n");
					}
					else
					{
						System.Console.Write("0x"+b.ToString("x2")+",");
					}
					i++;
				}
				
				System.Console.Write("};\n\n");
			}
		}
	}
}
