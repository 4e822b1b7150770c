/*
 * Formats a Guid in the hyphenated "D" form, which ToString produces in lowercase, so only the OSX
 * variant needs ToUpper.
 */
using System;
using JetBrains.Annotations;

namespace Sydenor.Backend.Device.Ble {
	public static class GuidExtension {
		[NotNull]
		public static string OsxString(this Guid guid) {
			return guid.ToString("D").ToUpper();
		}

		[NotNull]
		public static string AndroidString(this Guid guid) {
			return guid.ToString("D");
		}
	}
}
