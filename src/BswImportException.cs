/*
 * Exception subclass that adds no members of its own and passes each of its three constructors
 * straight to the base Exception.
 */
using System;
using System.Windows.Forms;

namespace TALLENEX.Applications.StruWalker.Controls
{
	public class BswImportException : Exception
	{
		public BswImportException() : base()
		{
		}

		public BswImportException(string message) : base(message)
		{
		}

		public BswImportException(string message, Exception inner) : base(message, inner)
		{
		}
	}
}
