#define NLOG_ALL

using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using AiUnity.Common.Patterns;
using AiUnity.NLog.Core;

namespace PeldaRia.Logging
{
	/// <summary>
	/// Hands out NLog loggers named after types, with generic types written as Name&lt;Arg&gt;.
	/// </summary>
	public static class SydenorLogger
	{
        
        public static NLogger GetLogger(string name)
        {
            return Singleton<NLogManager>.Instance.GetLogger(name);
        }
        
        /*
         * Get Logger for the type
         */
		public static NLogger GetLogger(Type type)
		{
			return GetLogger(GetNiceTypeName(type, true));
		}

        /*
         * Get Logger for the method of type
         */
        public static NLogger GetLogger(MethodBase method)
        {
	        return GetLogger(method.DeclaringType);
        }
        
        /*
         * Get Logger for the object
         */
        public static NLogger GetLogger(object obj)
        {
	        return GetLogger(obj.GetType());
        }
		
		/*
         * Automatically get Logger for the class of the method, where it is called
         * Example:
         * void someMethodOfAnotherClass() {
         *           var logger = GetLogger();
         *           logger.Info("Test");
         * }
         * logger will be created with the full name of "AnotherClass" (including its namespace)
         * If use GetLogger() within static method will use declaring class name as a logger name
         */
		[MethodImpl(MethodImplOptions.NoInlining)]
        public static NLogger GetLogger()
        {
        	try
        	{
				// Frame 1 is the caller. NoInlining keeps this method's own frame, so the index
				// holds. Called through a wrapper, the wrapper's type would name the logger.
				var method = new StackFrame(1).GetMethod();
				return GetLogger(method.DeclaringType);
        	}
        	catch(Exception e)
        	{
				// Init logger is more important than extra information about it's crash
				var logger = GetLogger(typeof(SydenorLogger));
				logger.Error(e, $"Unable to init logger properly, using default {typeof(SydenorLogger)}");
				return logger;
        	}
        }

		/// <summary>
		/// Generic names lose the backtick suffix and list their arguments by short name. For
		/// example, List&lt;int&gt; with full gives "System.Collections.Generic.List&lt;Int32&gt;".
		/// </summary>
		private static string GetNiceTypeName(Type type, bool full = false)
		{
			var prettyName = full ? type.FullName : type.Name;
			
			if (!type.IsGenericType) 
			{
				return prettyName;
			}
			
			prettyName = prettyName.Substring(0, prettyName.IndexOf('`'));
			prettyName += "<" + String.Join(",", type.GetGenericArguments().Select(arg => GetNiceTypeName(arg, false))) + ">";

			return prettyName;
		}
    }
}
