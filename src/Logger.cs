/*
 * GetLogger makes a new named logger on each call, and Error writes the name, message and
 * exception text as one line to Console.Error.
 */
using System;

namespace Logger
{
	public class Logger
	{
		private readonly string name;

		private Logger(string name)
		{
			this.name = name;
		}

		public static Logger GetLogger(string name)
		{
			return new Logger(name);
		}

		public void Error(string message, Exception exception)
		{
			Console.Error.WriteLine(name + ": " + message + " " + exception);
		}
	}
}
