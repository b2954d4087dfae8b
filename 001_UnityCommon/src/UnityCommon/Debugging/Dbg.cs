using System;
using UnityEngine;

namespace UnityCommon.Debugging {
	/// <summary>
	/// Wrapper class for the debugging class.
	/// </summary>
	public class Dbg {
		/// <summary>
		/// Printf the specified format and args.
		/// </summary>
		public static void Printf(string format, params object[] args) {
			// The format and arguments are passed through unchanged, so the placeholders must
			// match args.
			SOLVEDEXDebug.LogFormat(format, args);
		}

		private static void breakPoint() {
		}

		/// <summary>
		/// Assert the specified condition cond and message with the format tags/values for the message.
		/// </summary>
		/// <param name="cond">If set to <c>true</c> cond.</param>
		/// <param name="message">Message.</param>
		/// <param name="args">Arguments.</param>
		public static void Assert(bool cond, string message, params object[] args) {
			if (!cond) {
				// The message becomes part of the format string, so every brace in it must
				// correspond to an entry in args.
				SOLVEDEXDebug.LogErrorFormat(" assert: " + message, args);
				breakPoint();
			}
		}
		
		/// <summary>
		/// Assert the specified condition cond and message.
		/// </summary>
		/// <param name="cond">If set to <c>true</c> cond.</param>
		/// <param name="message">Message.</param>
		public static void Assert(bool cond, string message) {
			if (!cond) {
				// The message is concatenated rather than formatted, so any braces in it print
				// literally.
				SOLVEDEXDebug.LogError(" assert: " + message);
				breakPoint();
			}
		}
		
		/// <summary>
		/// Assert the specified condition cond.
		/// </summary>
		/// <param name="cond">If set to <c>true</c> cond.</param>
		public static void Assert(bool cond) {
			// This overload logs nothing on failure. A false condition only reaches breakPoint.
			if (!cond) {
				breakPoint();
			}
		}
		
		/// <summary>
		/// Assert failed.
		/// Convenient way to explicitly indicate that an assert has failed.
		/// </summary>
		public class AssertFailed : Exception {
		}
	}
}
