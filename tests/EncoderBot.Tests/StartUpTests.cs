/*
 * Calls StartUp's private UnhandledExceptionHandler through reflection with EncodingLog.Log set to
 * null, and expects a message box carrying the exception's text even though no log exists yet.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Xunit;

namespace Norvovio.EncoderBot.Tests
{
	public class StartUpTests
	{
		[Fact]
		public void UnhandledExceptionIsShownAlsoBeforeAnyLogExists()
		{
			EncodingLog.Log = null;
			MethodInfo handler = typeof(StartUp).GetMethod("UnhandledExceptionHandler", BindingFlags.Static | BindingFlags.NonPublic);
			List<string> messages = new List<string>();
			User.Answering(delegate {
				handler.Invoke(null, new object[] { AppDomain.CurrentDomain, new UnhandledExceptionEventArgs(new InvalidOperationException("broken"), false) });
			}, User.ReadMessage(messages));

			Assert.Equal(new[] { "EncoderBot: An unhandled exception has occurred.\n\nbroken" }, messages);
		}
	}
}
