/*
 * Exception type with no message or data of its own, only a parameterless constructor.
 */
using System;

namespace NorsaLix.BaseKit.Views.OnBoarding
{
	public class ScannerException : Exception
	{
		public ScannerException()
		{
		}
	}
}
