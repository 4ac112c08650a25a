/*
 * Sends log and error messages to optional static callbacks, formatting them only when arguments
 * are given, and Assert reports a false condition through the error callback.
 */
using System;

namespace Match3Engine {

	public class GameDebugger {
		public static Action<string> onLog;
		public static Action<string> onLogError;

		public static void Log(string message, params object[] data) {
			
			if (onLog != null) {
				
				// Without arguments the message is passed through untouched, so braces in it never
				// reach String.Format.
				if (data.Length > 0) {
					onLog(String.Format(message, data));
				} else {
					onLog(message);
				}			
			}
		}

		public static void LogError(string message, params object[] data) {

			if (onLogError != null) {
				
				if (data.Length > 0) {
					onLogError(String.Format(message, data));
				} else {
					onLogError(message);
				}
			}
		}

		public static void Assert(bool condition, string message, params object[] data) { 
		
			// A failed assertion only logs, and execution continues.
			if (!condition) {
				LogError(message, data);
			}
		}
	}
}
