/*
 * Plain holder for one argument's name, value, verb and value type, which getArgumentsStr turns
 * into one entry.
 */
using System;

namespace EvnoTec.ZaldeLix.Windows
{
	public class ActivityArgument
	{
		public String Name { get; set; }
		public String Value { get; set; }
		public String Verb { get; set; }
		public String ValueType { get; set; }
		public ActivityArgument(String name, String value, String verb, String valueType)
		{
			this.Name = name;
			this.Value = value;
			this.Verb = verb;
			this.ValueType = valueType;
		}
	}
}
