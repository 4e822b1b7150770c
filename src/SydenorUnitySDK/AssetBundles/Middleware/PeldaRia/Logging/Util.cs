/*
 * Combines the hashes of several objects into one nullable value. It recurses into nested arrays
 * and hashes stack traces by the text of their frames; null input, empty input, or a zero result
 * gives null.
 */
using System.Diagnostics;
using AiUnity.Common.Extensions;
using System.Linq;

namespace PeldaRia.Logging
{
	public static class Util
	{
		public static int? CountHash(params object[] objects)
		{
			objects = objects?.Where(o => o != null).ToArray();

			if (objects.IsNullOrEmpty())
			{
				return null;
			}

			var currentHash = 0;

			foreach (var o in objects)
			{
				var innerHash = CountObjectHash(o);

				if (innerHash != null)
				{
					// Null inner hashes are skipped, and overflow wraps. Example: hashes 5 then 7
					// give 5, then 5*377 = 1885, and 1885 ^ 7 = 1882.
					currentHash = (currentHash * 377) ^ innerHash.Value;
				}
			}

			return currentHash == 0 ? null : (int?) currentHash;
		}

		private static int? CountObjectHash(object o)
		{
			switch (o)
			{
				case StackTrace trace:
					return CountStackTraceHash(trace);
				case object[] array:
					return CountHash(array);
				default:
					return o.GetHashCode();
			}
		}

		private static int? CountStackTraceHash(StackTrace stackTrace)
		{
			var stackFrames = stackTrace?.GetFrames();

			if (stackFrames is null)
			{
				return null;
			}

			// Traces with the same frame text hash alike.
			return CountObjectHash(stackFrames.Select(frame => frame.ToString()).ToArray());
		}
	}
}
