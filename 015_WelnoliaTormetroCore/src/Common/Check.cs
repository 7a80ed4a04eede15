/*
 * Static guard helpers: NotNull throws NullReferenceException carrying the given message when its
 * argument is null, and ExpectType throws ArgumentException naming the actual and expected types
 * when the argument is not an Expect.
 */
using System;

namespace Welnolia.Tormetro.Core.Common
{
    internal class Check
    {
        public static void NotNull(object obj, string message = "")
        {
            if (obj is null)
            {
                throw new NullReferenceException(message);
            }
        }

        public static void Assert(bool condition)
        {
        }

        public static void ExpectType<Expect>(object obj)
        {
            if (!(obj is Expect))
            {
                throw new ArgumentException(string.Format("Wrong type of obj which is {0} and expected is {1}.",
                                            obj.GetType(), typeof(Expect)));
            }
        }
    }
}
