/*
 * Adds an NLog layout renderer named unityapp that writes a Unity application value into log
 * output. The only accepted variable is persistentDataPath, and it is read once at initialization.
 */
using System;
using System.Text;
using AiUnity.Common.Attributes;
using AiUnity.NLog.Core;
using AiUnity.NLog.Core.Config;
using AiUnity.NLog.Core.LayoutRenderers;
using AiUnity.NLog.Core.Layouts;
using UnityEngine;
using UnityEngine.Scripting;

namespace PeldaRia.Logging
{
	[LayoutRenderer("unityapp")]
	[Preserve]
	public class UnityApplicationLayoutRenderer : LayoutRenderer
	{
		private SimpleLayout simpleLayout;
		
		[DefaultParameter]
		[RequiredParameter]
		public string Variable { get; set; }
		
		protected override void InitializeLayoutRenderer()
		{
			base.InitializeLayoutRenderer();

			string defaultValue;
			switch (Variable)
			{
				case "persistentDataPath":
					defaultValue = Application.persistentDataPath;
					break;
				default:
					// Unknown names fail when the layout initializes, not on each log call.
					throw new InvalidOperationException($"Unknown variable name: {Variable}");
			}

			simpleLayout = new SimpleLayout(defaultValue);
		}
		
		protected override void Append(StringBuilder builder, LogEventInfo logEvent)
		{
			// Before initialization, nothing is appended.
			if (!(simpleLayout is null))
			{
				builder.Append(simpleLayout.Render(logEvent));
			}
		}
	}
}
