/*
 * Activity whose argument string comes in already formed. getArgumentsStr ignores the list it is
 * given and returns the stored text unchanged, so no base formatting or escaping applies.
 * arguments() is always empty and the timeout is 60. sendWorkItem builds an instance and calls run
 * on it at once.
 */
using System.Collections.Generic;

namespace EvnoTec.ZaldeLix.Windows
{
	public partial class Activity_Generic : Activity
	{
		private string mArgumentJsonStr;
		private string mActivityId;
		public Activity_Generic(string activity_id,
								string requestId,
								string argumentsJsonStr,
								int maxParallelcount)
		{
			this.mActivityId = activity_id;
			this.mArgumentJsonStr = argumentsJsonStr;
		}
		public override int timeout()
		{
			return 60;
		}
		public override List<ActivityArgument> arguments()
		{
			return new List<ActivityArgument>();
		}
		public override string getArgumentsStr(List<ActivityArgument> args)
		{
			return mArgumentJsonStr;
		}
		public override string conversationId()
		{
			return "Activity_Generic";
		}
		public override string activityId()
		{
			return this.mActivityId;
		}
		public static void sendWorkItem(string activityId,
										string requestId,
										string parametersJson,
									int maxParallelcount)
		{
			Activity_Generic activity = new Activity_Generic(activityId, requestId,
															parametersJson,
															maxParallelcount);
			activity.run();
		}
	}
}
