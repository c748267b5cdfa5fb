/*
 * Shows one configuration as a list row whose check columns mark which of the Mini, Standard, Adv
 * and Full editions it supports.
 */
using Alnotor.ZalvaVik.Desktop;
using System.Windows.Forms;

namespace InstallWizard.SampleWizard
{
    public class ListViewConfigurationItem : ListViewItem
    {
        private OneCConfigurationElement element;
        public OneCConfigurationElement Element { get { return element; } }

        /// <summary>
        /// Flags and template names come from the element's SupportTypes, matched by exact name.
        /// Other names are ignored, and a repeated name keeps the last template. The Full column is
        /// added only when fullPresent is true, so the list's columns must match.
        /// </summary>
        public ListViewConfigurationItem(OneCConfigurationElement element, bool fullPresent = false)
        {
            this.element = element;
            this.Text = element.Name;
            foreach (SupportedTypes sType in element.SupportTypes)
                switch (sType.Name)
                {
                    case "Mini":
                        this.Shop15Mini = true;
                        this.Shop15MiniTemplate = sType.TemplateName;
                        break;
                    case "Standard":
                        this.Shop15Standard = true;
                        this.Shop15StandardTemplate = sType.TemplateName;
                        break;
                    case "Adv":
                        this.Shop15Adv = true;
                        this.Shop15AdvTemplate = sType.TemplateName;
                        break;
                    case "Full":
                        this.Shop15Full = true;
                        this.Shop15FullTemplate = sType.TemplateName;
                        break;
                }

            // The sub-items copy the flags at construction; setting a Shop15 property later does
            // not change them.
            SubItems.Add(new ListViewSubItemBool(this.Shop15Mini));
            SubItems.Add(new ListViewSubItemBool(this.Shop15Standard));
            SubItems.Add(new ListViewSubItemBool(this.Shop15Adv));
            if (fullPresent)
                SubItems.Add(new ListViewSubItemBool(this.Shop15Full));
        }

        public string Shop15MiniTemplate { get; private set; }
        public string Shop15StandardTemplate  { get; private set; }
        public string Shop15AdvTemplate { get; private set; }
        public string Shop15FullTemplate { get; private set; }

        public bool Shop15Mini { get; set; }
        public bool Shop15Standard { get; set; }
        public bool Shop15Adv { get; set; }
        public bool Shop15Full { get; set; }
    }

    /// <summary>
    /// A sub-item that carries a flag in IsTrue; it sets no Text of its own.
    /// </summary>
    public class ListViewSubItemBool : ListViewItem.ListViewSubItem
    {
        private bool isTrue;

        public ListViewSubItemBool(bool isTrue)
        {
            this.isTrue = isTrue;
        }

        public bool IsTrue { get { return this.isTrue; } }
    }
}
