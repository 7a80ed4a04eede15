/*
 * Error types for migration, built on ZwException with the description and fault level set.
 */
using System;
using System.Text;
using ZwBase;

namespace WelroVex
{
    public class MigrateExceptions : ZwException
    {
        /// <summary>
        /// The first two base arguments are passed as empty strings. Only the description and level
        /// are set.
        /// </summary>
        public MigrateExceptions(string desc, FaultLevel fl) : base("", "", desc, fl) { }
    }
    public class ZwCADMustHaveBeenRunAtLeastOnce : MigrateExceptions
    {
        /// <summary>
        /// The message comes from the RunProductAtLeastOnce resource with ver filled in, and the
        /// level is always Error.
        /// </summary>
        public ZwCADMustHaveBeenRunAtLeastOnce(string ver) : base(String.Format(MigResourceUtil.GetString("RunProductAtLeastOnce"), ver), FaultLevel.Error) { }
    }
}
