/*
 * A string-keyed dictionary of WorkspaceQuickAccessToolbar values with two upkeep operations:
 * merging in another dictionary whose entries replace same-key entries here, and removing entries
 * whose value is null.
 */
using System.Collections.Specialized;
using System.Collections.Generic;

using EvnoTec.ZaldeLix.Customization;

namespace EvnoTec.ZaldeLix.Internal.Windows
{
    internal class WorkspaceQATDictonary : Dictionary<string, WorkspaceQuickAccessToolbar>
    {
        public void OverwriteMergeQAT(WorkspaceQATDictonary dict)
        {
            foreach (KeyValuePair<string, WorkspaceQuickAccessToolbar> ite in dict)
            {
                // The indexer adds new keys and overwrites existing ones, null values included,
                // and CleanUpQAT can drop those later.
                this[ite.Key] = ite.Value;
            }
        }

        public void CleanUpQAT()
        {
            // Keys are gathered first and removed in a second pass, so the dictionary is not
            // changed while it is being enumerated.
            StringCollection removelist = new StringCollection();
            foreach (KeyValuePair<string, WorkspaceQuickAccessToolbar> data in this)
            {
                if (data.Value == null)
                {
                    removelist.Add(data.Key);
                }
            }
            foreach (string remKey in removelist)
            {
                this.Remove(remKey);
            }
        }
    }
}
