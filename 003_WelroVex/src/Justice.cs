/*
 * Combines a list of policies into one result by taking the lowest eLCCResult in enum order. It
 * stops early once that result falls below DrawGame.
 */
using System;
using System.Collections.Generic;

namespace WelroVex
{
    /// <summary>
    /// Is itself an ILCCPolicy, so one Justice can be placed inside another's list.
    /// </summary>
    public class Justice : ILCCPolicy
    {
        protected IList<ILCCPolicy> m_policies;
        public Justice(IList<ILCCPolicy> policies)
        {
            m_policies = policies;
        }
        /// <summary>
        /// A null or empty list, or a list of null policies, gives NotSure.
        /// </summary>
        public eLCCResult Adjudge()
        {
            eLCCResult final = eLCCResult.NotSure;
            // Check whether there are any policies set.
            if (m_policies != null && m_policies.Count > 0)
            {
                for (int i = 0; i < m_policies.Count; i++)
                {
                    // A policy that throws is skipped and the next one is checked, so one failing
                    // policy does not decide the result.
                    try
                    {
                        ILCCPolicy policy = m_policies[i];
                        if (policy != null)
                        {
                            eLCCResult ret = policy.Adjudge();
                            // The result can only go down, so a policy can make the outcome lower
                            // than NotSure but never higher.
                            if (ret < final)
                                final = ret;
                            // Any result below DrawGame ends the loop, and later policies are not
                            // asked.
                            if (final < eLCCResult.DrawGame)
                                return final;
                        }
                    }
                    catch (Exception) { }
                }
            }
            return final;
        }
    }
}
