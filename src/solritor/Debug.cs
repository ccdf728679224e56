/*
 * Provides assertion and logging helpers that act only in development builds, where
 * UnityEngine.Debug.isDebugBuild is true. There, a failed assertion throws a plain Exception, and
 * messages go to the Unity console with a null message printed as "Null". Error logs and then
 * fails an assertion, so it throws in development builds. In other builds every method returns
 * without effect.
 */
using UnityEngine;

namespace solritor {
	using System;

	public class Debug {
		public static void Assert(bool expression) {
			if (IsAssertEnable()) {
				if (!expression) {
					throw new Exception();
				}
			}
		}

		/// <summary>
		/// Any nonzero value counts as true.
		/// </summary>
		public static void Assert(int expression) {
			Assert(expression != 0);
		}

		public static void AssertMsg(bool expression, object message) {
			if (IsAssertEnable()) {
				if (!expression) {
					if (IsPrintEnable()) {
						string assertMessage = message != null ? message.ToString()
							.Substring(0, Math.Min(message.ToString().Length, int.MaxValue - 1))
							: "Null";
						UnityEngine.Debug.LogError(assertMessage);
					}
					throw new Exception();
				}
			}
		}

		public static void Assert(int expression, object message) {
			// The message string is built before AssertMsg checks the build type, so ToString runs
			// even when assertions are off.
			string assertMessage = message != null ? message.ToString()
				.Substring(0, Math.Min(message.ToString().Length, int.MaxValue - 1))
				: "Null";

			AssertMsg(expression != 0, assertMessage);
		}

		public static void Print(object message) {
			if (IsPrintEnable()) {
				string printMessage = message != null ? message.ToString()
					.Substring(0, Math.Min(message.ToString().Length, int.MaxValue - 1))
					: "Null";
				UnityEngine.Debug.Log(printMessage);
			}
		}

		public static void Warning(object message) {
			if (IsPrintEnable()) {
				string printMessage = message != null ? message.ToString()
					.Substring(0, Math.Min(message.ToString().Length, int.MaxValue - 1))
					: "Null";
				UnityEngine.Debug.LogWarning(printMessage);
			}
		}

		public static void Error(object message) {
			if (IsPrintEnable()) {
				string printMessage = message != null ? message.ToString()
					.Substring(0, Math.Min(message.ToString().Length, int.MaxValue - 1))
					: "Null";
				UnityEngine.Debug.LogError(printMessage);
			}
			// Always a failing assertion, so Error throws after logging in development builds.
			Assert(false);
		}

		private static bool IsAssertEnable()
		{
			return UnityEngine.Debug.isDebugBuild;
		}

		private static bool IsPrintEnable()
		{
			return UnityEngine.Debug.isDebugBuild;
		}
	}
}
