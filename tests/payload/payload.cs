// Test data: the program that a "run" item downloads and starts. It appends its arguments
// as one line to the file named by PAYLOAD_LOG and exits with the code in PAYLOAD_EXIT (0 if unset).
using System;
using System.IO;

public static class Payload
{
	public static int Main(String[] args)
	{
		String log = Environment.GetEnvironmentVariable("PAYLOAD_LOG");
		if (log!=null) File.AppendAllText(log, "run "+String.Join(" ", args)+Environment.NewLine);
		String code = Environment.GetEnvironmentVariable("PAYLOAD_EXIT");
		return code==null ? 0 : Int32.Parse(code);
	}
}
