/*
 * XAML holder for tab-selector rules, with an ordering number and a list of assembly references.
 * Both lists exist from construction, so XAML fills them instead of replacing them.
 */
namespace EvnoTec.ZaldeLix.Ribbon
{
    using System.Collections.Generic;
    using System.Windows.Markup;

    /// <summary>
    /// TabSelectorRules rule holder.
    /// used in UIFaces.xaml
    /// </summary>
    [ContentProperty("Rules")]
    public class TabSelectorRules
    {
        /// <summary>
        /// Exposed only through References, which has no setter, so XAML adds to this list.
        /// </summary>
        private List<AssemblyReference> m_refs;

        public TabSelectorRules()
        {
            this.Rules = new List<Rule>();
            this.m_refs = new List<AssemblyReference>();
        }

        public List<AssemblyReference> References
        {
            get
            {
                return this.m_refs;
            }
        }

        public List<Rule> Rules { get; private set; }

        public int Ordering { get; set; }
    }
}
