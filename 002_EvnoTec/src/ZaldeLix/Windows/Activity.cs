/*
 * Abstract base for a unit of work. It records when it was created and reports itself expired once
 * the elapsed time passes TimeOut. It stores a status and calls StatusChangedNotification each
 * time the status is set. It also turns a list of ActivityArgument into a JSON-like argument
 * string. Subclasses supply the ids, the arguments and the handlers for normal and error results.
 * They may override the timeout, the action name, order dependence and validity.
 */
using System;
using System.Collections.Generic;

namespace EvnoTec.ZaldeLix.Windows
{
	public abstract partial class Activity
	{
		private ActivityStatus mStatus;
		/// <summary>
		/// Set once, when the instance is built, from the local clock; TimeSinceCreate and
		/// IsExpired both measure from this value.
		/// </summary>
		private DateTime mCreateTime = DateTime.Now;
		public string WorkItemId { get; set; } = "";
		public abstract void onResultReceived(string resultJsonStr);
		public abstract void onErrorResultReceived(string resultJsonStr);
		public abstract string activityId();
		public abstract string conversationId();
		public abstract List<ActivityArgument> arguments();
		public DateTime CreateTime { get { return mCreateTime; } }
		public TimeSpan TimeSinceCreate { get { return DateTime.Now - CreateTime; } }
		public virtual TimeSpan TimeOut
		{
			get { return TimeSpan.FromMinutes(10); }
		}
		public bool IsExpired
		{
			get
			{
				// With the default TimeOut of 10 minutes, an activity created 11 minutes ago gives
				// 11 > 10 and is expired, while one created exactly 10 minutes ago is not.
				return TimeSinceCreate > TimeOut;
			}
		}
		public ActivityStatus Status
		{
			get
			{
				return mStatus;
			}
			set
			{
				this.mStatus = value;
				// The hook runs on every assignment, even when the new status equals the old one.
				StatusChangedNotification();
			}
		}

		public virtual bool IsOrderDependent
		{
			get { return false; }
		}

		public virtual int timeout()
		{
			return 600;
		}
		public virtual string action()
		{
			return "PostWorkItem";
		}
		/// <summary>
		/// Builds a JSON-like object from the arguments, e.g. Name "w", ValueType "url", Value "x",
		/// no verb gives {"w" : { "url": 'x'}}. Values are wrapped in single quotes; backslashes and
		/// quotes in values and verbs are backslash-escaped; an empty list gives {}.
		/// </summary>
		public virtual string getArgumentsStr(List<ActivityArgument> args)
		{
			string argName = "";
			bool first = true;
			foreach (var arg in args)
			{
				if (!first)
				{
					argName += ",";
				}
				first = false;
				string optionalVerb = "";
				if (arg.Verb != "")
				{
					optionalVerb = ", \"verb\":\"" + EscapeArgumentText(arg.Verb) + "\"";
				}
				string argPair = "\"" + arg.Name + "\" : { \"" + arg.ValueType + "\": '" + EscapeArgumentText(arg.Value) + "'" + optionalVerb + "}";
				argName += argPair;
			}
			return "{" + argName + "}";
		}
		private static string EscapeArgumentText(object value)
		{
			string text = Convert.ToString(value);
			// Backslashes are doubled first so that the backslashes added for quotes in the next
			// two steps are not doubled again; a null value becomes an empty string through
			// Convert.ToString.
			return text.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("'", "\\'");
		}
		public virtual bool isInvalid()
		{
			return false;
		}

		public virtual void StatusChangedNotification()
		{
		}
	}
}
